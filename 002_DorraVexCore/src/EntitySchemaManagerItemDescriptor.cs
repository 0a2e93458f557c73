namespace DorraVex.Core
{
	using DorraVex.Common;

	#region Class: EntitySchemaManagerItemDescriptor

	/// <summary>
	/// Descriptor of an entity schema manager item.
	/// </summary>
	public class EntitySchemaManagerItemDescriptor : SchemaManagerItemDescriptor
	{

		#region Constants: Private

		/// <summary>
		/// Name of the property of the hash of the schema metadata.
		/// </summary>
		private const string MetaDataHashPropertyName = "MetaDataHash";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the hash of the schema metadata.
		/// </summary>
		public string MetaDataHash { get; set; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void ReadMetaData(DataReader reader) {
			base.ReadMetaData(reader);
			reader.Read();
			// Reads properties until an empty name ends the object. Unknown names are skipped.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				if (reader.CurrentName == MetaDataHashPropertyName) {
					MetaDataHash = reader.GetStringValue();
				}
				reader.Read();
			}
		}

		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(MetaDataHashPropertyName, MetaDataHash, string.Empty);
		}

		#endregion

	}

	#endregion

}
