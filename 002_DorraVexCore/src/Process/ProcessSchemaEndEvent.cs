/*
 * Models an end event as a throw event that every constructor tags with the BPMN short name "TE",
 * and that supplies fixed designer styling. WriteUIData emits the stroke color, fill color and
 * thick border after the base data. WriteUIPropertyData writes only the one requested property, so
 * the values in the two methods must be kept in step.
 */
namespace DorraVex.Core.Process
{
	using System.Drawing;
	using Common;

	#region Class: ProcessSchemaEndEvent

	[DesignModeClass(DefNamePrefix = "End", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "ThrowToBase", UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaEndEvent: ProcessSchemaThrowEvent
	{
		
		#region Constructors: Public
		public ProcessSchemaEndEvent() {
			Initialize();
		}

		public ProcessSchemaEndEvent(ProcessSchemaEndEvent source) : base(source) {
			Initialize();
		}

		public ProcessSchemaEndEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}
		
		#endregion

		#region Methods: Private
		/// <summary>
		/// Called from each constructor after the base constructor runs, so copies and new
		/// instances alike get the BPMN name.
		/// </summary>
		private void Initialize() {
			BpmnElementName = "TE";
		}
		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(247, 148, 30), Color.Empty);
			writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(255, 230, 203), Color.Empty);
			writer.WriteValue("ShapeBorderType", ProcessSchemaEditShapeBorderType.Thick.ToString(), string.Empty);
		}

		/// <inheritdoc />
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			// Base output is written first; any property name other than these three adds nothing
			// here.
			switch (propertyName) {
				case "StrokeColor":
					writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(247, 148, 30), Color.Empty);
					return;
				case "FillColor":
					writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(255, 230, 203), Color.Empty);
					return;
				case "ShapeBorderType":
					writer.WriteValue("ShapeBorderType", ProcessSchemaEditShapeBorderType.Thick.ToString(), string.Empty);
					return;
				default:
					break;
			}
		}

		/// <inheritdoc />
		public override object Clone() => new ProcessSchemaEndEvent(this);

		#endregion

	}
	#endregion
}
