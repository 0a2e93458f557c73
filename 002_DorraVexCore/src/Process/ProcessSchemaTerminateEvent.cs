/*
 * Describes the terminate end event as a throw event with a fixed element name, manager item,
 * image and colours. Every constructor runs Initialize, so each instance, copies included, gets
 * the element name TE and the terminate event manager item UId. WriteUIData writes stroke colour,
 * fill colour and a thick border together, and WriteUIPropertyData writes the same values one
 * property at a time, so the two must be changed together.
 */
using System;
using System.Drawing;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaTerminateEvent

	/// <summary>
	/// The ThrowToBase property inherited from the throw event gets usage None for this class.
	/// </summary>
	[DesignModeClass(DefNamePrefix = "Terminate", DefCaptionPrefix = "")]
	[DesignModeProperty(
		Name = "ThrowToBase", UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaTerminateEvent : ProcessSchemaThrowEvent
	{
		#region Constructors: Public

		public ProcessSchemaTerminateEvent() {
			Initialize();
		}

		public ProcessSchemaTerminateEvent(ProcessSchemaTerminateEvent source) : base(source) {
			Initialize();
		}

		public ProcessSchemaTerminateEvent(ProcessSchema processSchema): base(processSchema) {
			Initialize();
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "TE";
			ManagerItemUId = ProcessSchemaElementManager.TerminateEventUId;
		}

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageList = "DorraVex.Core";
			ImageName = "terminateevent-img-main.png";
		}

		#endregion

		#region Methods: Public

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);			
			writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(247, 148, 30), Color.Empty);
			writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(255, 230, 203), Color.Empty);
			writer.WriteValue("ShapeBorderType", ProcessSchemaEditShapeBorderType.Thick.ToString(), String.Empty);
		}

		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			// Property names other than these three get only the base output.
			switch (propertyName) {
					case "StrokeColor":
						writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(247, 148, 30), Color.Empty);
						break;
					case "FillColor":
						writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(255, 230, 203), Color.Empty);
						break;
					case "ShapeBorderType":
						writer.WriteValue("ShapeBorderType", ProcessSchemaEditShapeBorderType.Thick.ToString(), String.Empty);
						break;
			}
		}

		public override object Clone() {
			return new ProcessSchemaTerminateEvent(this);
		}

		#endregion

	}

	#endregion
}
