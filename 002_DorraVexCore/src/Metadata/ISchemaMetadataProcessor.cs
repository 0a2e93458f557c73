namespace DorraVex.Core.Metadata
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Moves the content of schema metadata into separate schema content and checks that they agree.
	/// </summary>
	internal interface ISchemaMetadataProcessor
	{

		#region Events: Public

		/// <summary>
		/// Occurs when content from package file is different from metadata in database.
		/// </summary>
		event EventHandler<DifferentSchemaContentEventArgs> DifferentSchemaContent;

		#endregion

		#region Methods: Public

		/// <summary>
		/// Extracts the content of the metadata into schema content.
		/// </summary>
		/// <param name="metadataConfig">Schema metadata configurations.</param>
		/// <param name="contentConfigs">Schema content configurations.</param>
		bool ExtractMetadataContent(SchemaMetadataConfig metadataConfig, IEnumerable<SchemaContentConfig> contentConfigs);

		/// <summary>
		/// Verifies that the metadata agrees with the schema content.
		/// </summary>
		/// <param name="metadataConfig">Schema metadata configurations.</param>
		/// <param name="contentConfigs">Schema content configurations.</param>
		bool VerifyMetadataContent(SchemaMetadataConfig metadataConfig, IEnumerable<SchemaContentConfig> contentConfigs);

		#endregion

	}
}
