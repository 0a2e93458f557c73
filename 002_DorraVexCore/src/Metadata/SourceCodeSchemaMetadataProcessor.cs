/*
 * Separates the source-code body from schema metadata text. For new metadata, a non-empty body is
 * cut out of the metadata and saved as SourceCode content under the config's schema id. For
 * existing metadata, the SourceCode content config is fetched and handed to the base processing
 * together with the body. Metadata without a body passes through unchanged.
 */
namespace DorraVex.Core.Metadata {
	#region Using Directives


	using DorraVex.Core;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;
	using DorraVex.Common;

	#endregion

	#region Class: SourceCodeSchemaMetadataProcessor

	internal class SourceCodeSchemaMetadataProcessor : SchemaMetadataProcessor
	{
		#region Constructors: Public

		public SourceCodeSchemaMetadataProcessor(IMetadataContentManager contentManager, ISchemaDataSaver configSaver)
			: base(contentManager, configSaver) {
		}
		#endregion

		#region Methods: Private

		private SchemaContentConfig ForceGetBodyContentItem() {
			const SchemaContentType contentType = SchemaContentType.SourceCode;
			return ForceGetContentConfig(MetadataConfig.SchemaId, contentType);
		}
		#endregion

		#region Methods: Protected

		protected override string GetSchemaMetadataWithoutContent(string metadata,
					SchemaContentType contentType) {
			// Only source-code content is stripped; any other content type returns the metadata
			// untouched.
			if (contentType == SchemaContentType.SourceCode) {
				return ContentManager.GetMetadataWithoutBody(metadata);
			}
			return metadata;
		}

		protected override string ProcessNewMetadataContent(string metadata) {
			string content = ContentManager.GetBody(metadata);
			// A null or empty body saves nothing and returns the metadata as given.
			if (StringUtilities.IsNotNullOrEmpty(content)) {
				metadata = GetSchemaMetadataWithoutContent(metadata, SchemaContentType.SourceCode);
				SaveNewSchemaContent(MetadataConfig.SchemaId, SchemaContentType.SourceCode, content);
			}
			return metadata;
		}

		protected override string ProcessExistingMetadataContent(string metadata) {
			string body = ContentManager.GetBody(metadata);
			if (StringUtilities.IsNotNullOrEmpty(body)) {
				SchemaContentConfig bodyItem = ForceGetBodyContentItem();
				metadata = GetProcessedMetadata(body, bodyItem, metadata);
			}
			return metadata;
		}
		#endregion
	}

	#endregion
}
