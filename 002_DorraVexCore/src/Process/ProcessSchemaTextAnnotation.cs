/*
 * Represents a text annotation artifact whose only data of its own is an integer width. The width
 * is kept twice, in metadata under the EC1 key and in UI data under the plain name Width, and can
 * be read back from either, with 0 passed as the default when writing. WriteUIPropertyData writes
 * it again when just that property is requested.
 */
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaTextAnnotation

	[DesignModeClass(DefNamePrefix = "TextAnnotation")]
	[DesignModeProperty(
		Name = "Caption", OverrideResources = true, ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(
		Name = "Width", UsageType = DesignModeUsageType.None, MetaPropertyName = "EC1")]
	public class ProcessSchemaTextAnnotation : ProcessSchemaArtifact
	{

		#region Constants: Private

		private const string WidthPropertyName = "EC1";

		#endregion

		#region Constructors: Public

		public ProcessSchemaTextAnnotation() {
		}

		public ProcessSchemaTextAnnotation(ProcessSchema processSchema) : base(processSchema) {
		}

		public ProcessSchemaTextAnnotation(ProcessSchemaTextAnnotation source) : base(source) {
			Width = source.Width;
		}
		#endregion

		#region Properties: Public
		public int Width {
			get;
			set;
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Both UI data and metadata set Width, so whichever is applied last wins.
		/// </summary>
		protected override void ApplyUIDataValue(DataReader reader) {
			base.ApplyUIDataValue(reader);
			if (reader.CurrentName == "Width") {
				Width = reader.GetIntValue();
			}
		}

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == WidthPropertyName) {
				Width = reader.GetIntValue();
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(WidthPropertyName, Width, 0);
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("Width", Width, 0);
		}

		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			if (propertyName == "Width") {
				writer.WriteValue("Width", Width, 0);
			}
		}

		public override object Clone() {
			return new ProcessSchemaTextAnnotation(this);
		}
		#endregion

	}

	#endregion
}
