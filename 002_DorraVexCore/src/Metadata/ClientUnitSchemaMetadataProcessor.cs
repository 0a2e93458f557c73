/*
 * Moves the JavaScript body and the LESS part of a client unit schema's metadata string into
 * separate schema content. For new metadata, each non-empty part is stripped from the metadata and
 * saved as new content. For existing metadata, each non-empty part is passed with its forced
 * content config to GetProcessedMetadata. The body goes first, and the metadata each step returns
 * feeds the next step.
 */
namespace DorraVex.Core.Metadata
{
	using DorraVex.Common;
	using DorraVex.Core.DesignMode;

	#region Class: ClientUnitSchemaMetadataProcessor

	/// <summary>
	/// Processor of client unit schema metadata: its body goes to the JavaScript content and its less to the
	/// LESS content.
	/// </summary>
	internal class ClientUnitSchemaMetadataProcessor : SchemaMetadataProcessor
	{

		#region Constructors: Public

		public ClientUnitSchemaMetadataProcessor(IMetadataContentManager contentManager, ISchemaDataSaver configSaver)
			: base(contentManager, configSaver) {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// A null or empty part leaves the metadata unchanged and saves nothing; otherwise the part
		/// is removed from the metadata before its content is saved.
		/// </summary>
		private string ProcessNewContent(string metadata, string content, SchemaContentType contentType) {
			if (StringUtilities.IsNotNullOrEmpty(content)) {
				metadata = GetSchemaMetadataWithoutContent(metadata, contentType);
				SaveNewSchemaContent(MetadataConfig.SchemaId, contentType, content);
			}
			return metadata;
		}

		private string ProcessExistingContent(string metadata, string content, SchemaContentType contentType) {
			if (StringUtilities.IsNotNullOrEmpty(content)) {
				SchemaContentConfig contentItem = ForceGetContentConfig(MetadataConfig.SchemaId, contentType);
				metadata = GetProcessedMetadata(content, contentItem, metadata);
			}
			return metadata;
		}

		#endregion

		#region Methods: Protected

		protected override string GetSchemaMetadataWithoutContent(string metadata, SchemaContentType contentType) {
			switch (contentType) {
				case SchemaContentType.Js:
					return ContentManager.GetMetadataWithoutBody(metadata);
				case SchemaContentType.Less:
					return ContentManager.GetMetadataWithoutLess(metadata);
				// Other content types leave the metadata as it is.
				default:
					return metadata;
			}
		}

		protected override string ProcessNewMetadataContent(string metadata) {
			// Both parts are read from the unchanged metadata, so stripping the body first cannot
			// affect the less that was already read.
			string body = ContentManager.GetBody(metadata);
			string less = ContentManager.GetLess(metadata);
			metadata = ProcessNewContent(metadata, body, SchemaContentType.Js);
			return ProcessNewContent(metadata, less, SchemaContentType.Less);
		}

		protected override string ProcessExistingMetadataContent(string metadata) {
			string body = ContentManager.GetBody(metadata);
			string less = ContentManager.GetLess(metadata);
			metadata = ProcessExistingContent(metadata, body, SchemaContentType.Js);
			return ProcessExistingContent(metadata, less, SchemaContentType.Less);
		}

		#endregion

	}

	#endregion

}
