namespace DorraVex.Core.Metadata
{

	/// <summary>
	/// Saves schema metadata and schema content.
	/// </summary>
	internal interface ISchemaDataSaver
	{

		#region Methods: Public

		/// <summary>
		/// Updates existing metadata field.
		/// </summary>
		/// <param name="metadataConfig">Schema metadata field configurations.</param>
		void UpdateMetadata(SchemaMetadataConfig metadataConfig);

		/// <summary>
		/// Creates new content.
		/// </summary>
		/// <param name="contentConfig">Schema content configuration.</param>
		void CreateContent(SchemaContentConfig contentConfig);

		#endregion

	}
}
