namespace DorraVex.Core.Metadata
{

	/// <summary>
	/// Creates processors of schema metadata for different types of schemas.
	/// </summary>
	internal interface ISchemaMetadataProcessorFactory
	{

		#region Methods: Public

		/// <summary>
		/// Returns a processor of client unit schema metadata.
		/// </summary>
		ISchemaMetadataProcessor GetClientUnitSchemaMetadataProcessor();

		/// <summary>
		/// Returns a processor of source code schema metadata.
		/// </summary>
		ISchemaMetadataProcessor GetSourceCodeSchemaMetadataProcessor();

		#endregion

	}
}
