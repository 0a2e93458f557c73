/*
 * Represents a flow element whose type is not supported, remembering that type's name as a string.
 * It reports no start type, uses the element name UE, and keeps the type name in metadata under
 * the UE1 key with an empty string as the default. Copies keep the type name.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaUnsupportedElement

	[MetaType("{B49A4CC3-E725-4EF2-9263-73C5A6C15059}")]
	[DesignModeClass(DefNamePrefix = "UnsupportedElement", DefCaptionPrefix = "")]
	[DesignModeProperty(
		Name = "UnsupportedType", UsageType = DesignModeUsageType.None, MetaPropertyName = "UE1")]
	public class ProcessSchemaUnsupportedElement : ProcessSchemaFlowNode
	{

		#region Constants: Private
		
		private const string UnsupportedTypePropertyName = "UE1";
		#endregion

		#region Constructors: Public

		public ProcessSchemaUnsupportedElement() {
			Initialize();
		}

		/// <summary>
		/// Initialize only sets the element name, so running it before copying the type name does
		/// not affect the copy.
		/// </summary>
		public ProcessSchemaUnsupportedElement(ProcessSchemaUnsupportedElement source) : base(source) {
			Initialize();
			UnsupportedType = source.UnsupportedType;
		}

		public ProcessSchemaUnsupportedElement(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}
		#endregion

		#region Properties: Internal

		/// <summary>
		/// Reports None for every instance.
		/// </summary>
		internal override ProcessStartType StartType {
			get {
				return ProcessStartType.None;
			}
		}
		#endregion

		#region Properties: Public
		
		[MetaTypeProperty("{D9927EE9-0A89-FACE-0FFF-5AC0F7F442AC}")]
		public string UnsupportedType {
			get;
			set;
		}
		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "UE";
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
			return new ProcessSchemaUnsupportedElement(this);
		}
		#endregion
	}

	#endregion

}
