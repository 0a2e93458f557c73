/*
 * Represents an unsupported terminate event as a plain flow node that keeps the type name as a
 * string. It shares the element name TE with ProcessSchemaTerminateEvent, reports no start type,
 * and stores the type name in metadata under the UTE1 key, with an empty string as the default. As
 * a flow node rather than a throw event, it has no ThrowToBase flag.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaUnsupportedTerminateEvent

	[MetaType("{25FBA723-099F-4B91-A491-641FD0741F08}")]
	[DesignModeClass(DefNamePrefix = "UnsupportedTerminateEvent", DefCaptionPrefix = "")]
	[DesignModeProperty(
		Name = "UnsupportedType", UsageType = DesignModeUsageType.None, MetaPropertyName = "UTE1")]
	public class ProcessSchemaUnsupportedTerminateEvent : ProcessSchemaFlowNode
	{

		#region Constants: Private

		private const string UnsupportedTypePropertyName = "UTE1";

		#endregion

		#region Constructors: Public

		public ProcessSchemaUnsupportedTerminateEvent() {
			Initialize();
		}

		public ProcessSchemaUnsupportedTerminateEvent(ProcessSchemaUnsupportedTerminateEvent source)
			: base(source) {
			Initialize();
			UnsupportedType = source.UnsupportedType;
		}

		public ProcessSchemaUnsupportedTerminateEvent(ProcessSchema processSchema)
			: base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// None for every instance.
		/// </summary>
		internal override ProcessStartType StartType {
			get {
				return ProcessStartType.None;
			}
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{E813ABEC-ACFE-4359-9633-29D53781C5D0}")]
		public string UnsupportedType {
			get;
			set;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The same element name that ProcessSchemaTerminateEvent sets.
		/// </summary>
		private void Initialize() {
			BpmnElementName = "TE";
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == UnsupportedTypePropertyName) {
				UnsupportedType = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(UnsupportedTypePropertyName, UnsupportedType, String.Empty);
		}

		public override object Clone() {
			return new ProcessSchemaUnsupportedTerminateEvent(this);
		}

		#endregion

	}

	#endregion


}
