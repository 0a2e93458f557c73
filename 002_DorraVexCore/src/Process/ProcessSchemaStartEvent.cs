/*
 * Defines a start event of a process schema that always reports a manual start and stores an
 * IsInterrupting flag under the key "ED1". For the designer it writes a fixed green stroke and
 * fill, a circle shape, and a dashed border for non-interrupting events.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Drawing;
	using DorraVex.Common;

	#endregion

	#region Class: ProcessSchemaStartEvent

	/// <exclude/>
	[DesignModeClass(DefNamePrefix = "Start", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "IsInterrupting", UsageType = DesignModeUsageType.None, MetaPropertyName = IsInterruptingPropertyName)]
	public class ProcessSchemaStartEvent: ProcessSchemaCatchEvent
	{

		#region Constants: Private

		private const string IsInterruptingPropertyName = "ED1";

		#endregion

		#region Constructors: Public

		public ProcessSchemaStartEvent() {
			Initialize();
		}

		public ProcessSchemaStartEvent(ProcessSchemaStartEvent source) : base(source) {
			// Initialize resets IsInterrupting to false, so it must run before the copy. Reversing
			// these two lines would lose the source's value.
			Initialize();
			IsInterrupting = source.IsInterrupting;
		}

		public ProcessSchemaStartEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Internal

		internal override ProcessStartType StartType {
			// The start type is fixed as Manual whatever the event's other settings are.
			get { return ProcessStartType.Manual; }
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{ED564F4B-8CEC-498F-AF1F-656E29722BC8}")]
		public bool IsInterrupting { get; set; }

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "SE";
			IsInterrupting = false;
			// Links the event to the start event entry of the element manager.
			ManagerItemUId = ProcessSchemaElementManager.StartEventUId;
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string propertyName = reader.CurrentName;
			// Only "ED1" is read here; all other keys are handled by the base class.
			if (propertyName == IsInterruptingPropertyName) {
				IsInterrupting = reader.GetBoolValue();
			}
		}

		#endregion

		#region Methods: Public

		/// <exclude/>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// False is the omit-default, matching new events, so only a true value is
			// written.
			writer.WriteValue(IsInterruptingPropertyName, IsInterrupting, false);
		}

		/// <exclude/>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// The colours are fixed for every start event rather than taken from stored
			// properties.
			writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(107, 159, 59), Color.Empty);
			writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(223, 238, 212), Color.Empty);
		}

		/// <exclude/>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName) {
				case "ShapeType":
					writer.WriteValue("ShapeType", ProcessSchemaEditShapeType.Circle.ToString(), string.Empty);
					break;
				case "StrokeColor":
					writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(107, 159, 59), Color.Empty);
					break;
				case "FillColor":
					writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(223, 238, 212), Color.Empty);
					break;
				case "ShapeBorderStrokeType":
					// Only non-interrupting events write a dashed border. For an interrupting
					// event this key writes nothing here.
					if (!IsInterrupting) {
						writer.WriteValue("ShapeBorderStrokeType", ProcessSchemaEditShapeBorderStrokeType.Dashed.ToString(),
							ProcessSchemaEditShapeBorderStrokeType.Solid.ToString());
					}
					break;
			}
		}

		#region Methods: Obsolete

		/// <exclude/>
		public override object Clone() {
			return new ProcessSchemaStartEvent(this);
		}

		#endregion

		#endregion

	}

	#endregion

}
