/*
 * Checks schema content embedded in metadata against the content rows already stored for the
 * schema, and extracts it. ExtractMetadataContent and VerifyMetadataContent store the given
 * configs, reset a success flag and hand the metadata to subclass hooks. Those hooks call
 * GetProcessedMetadata, which compares each piece, raises DifferentSchemaContent on a mismatch and
 * clears the flag. Extract saves the rewritten metadata only when nothing mismatched and the text
 * changed; Verify never saves. The per-call state lives in fields, so each call on an instance
 * overwrites the previous one's configs and flag.
 */
namespace DorraVex.Core.Metadata
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DesignMode;

	/// <summary>
	/// Represents schema metadata processor.
	/// </summary>
	internal abstract class SchemaMetadataProcessor : ISchemaMetadataProcessor
	{
		/// <summary>
		/// Set true at the start of each public call and only ever cleared within it; one
		/// mismatched content makes the whole call report failure.
		/// </summary>
		private bool _isSuccess;
		private readonly IMetadataContentManager _contentManager;
		private readonly ISchemaDataSaver _configSaver;

		private SchemaMetadataConfig _metadataConfig;
		/// <summary>
		/// Set only by the public entry points; ForceGetContentConfig and the hooks read it, so
		/// they must run inside one of those calls.
		/// </summary>
		private IEnumerable<SchemaContentConfig> _contentConfigs;

		#region Events: Public

		/// <summary>
		/// Occurs when content from package file is different from metadata in database.
		/// </summary>
		public event EventHandler<DifferentSchemaContentEventArgs> DifferentSchemaContent;

		private void OnDifferentContent(Guid schemaId, string schemaName, SchemaContentType? schemaContentType = null) {
			var eventArgs = new DifferentSchemaContentEventArgs(schemaId, schemaName, schemaContentType);
			// With no subscribers the mismatch still clears the success flag, but no one is told
			// which schema differed.
			DifferentSchemaContent?.Invoke(this, eventArgs);
		}

		#endregion

		#region Constructors: Protected

		protected SchemaMetadataProcessor(IMetadataContentManager contentManager, ISchemaDataSaver configSaver) {
			ValidateUtilities.CheckArgumentNull(contentManager, "contentManager");
			ValidateUtilities.CheckArgumentNull(configSaver, "configSaver");
			_contentManager = contentManager;
			_configSaver = configSaver;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Gets utilities for working with metadata.
		/// </summary>
		protected IMetadataContentManager ContentManager => _contentManager;

		/// <summary>
		/// Gets configuration saver.
		/// </summary>
		protected ISchemaDataSaver ConfigSaver => _configSaver;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets schema metadata configuration.
		/// </summary>
		public SchemaMetadataConfig MetadataConfig => _metadataConfig;

		/// <summary>
		/// Gets schema content configuration.
		/// </summary>
		public IEnumerable<SchemaContentConfig> ContentConfigs => _contentConfigs;

		#endregion

		#region Methods: Protected

		private bool GetAreContentsEqual(SchemaContentConfig contentItem, string metadataContent) {
			string dbMetadataValue = contentItem.Content;
			// The metadata value goes first and the stored row second; differences in line breaks
			// alone are not a mismatch.
			if (!_contentManager.GetAreContentsEqual(metadataContent, dbMetadataValue)) {
				_isSuccess = false;
				OnDifferentContent(MetadataConfig.SchemaId, MetadataConfig.SchemaName, contentItem.ContentType);
				return false;
			}
			return true;
		}

		protected string GetProcessedMetadata(string metadataContent, SchemaContentConfig contentItem, string metadata) {
			// On a mismatch the metadata comes back untouched, and because the flag is now
			// cleared, Extract will not save it.
			if (!GetAreContentsEqual(contentItem, metadataContent)) {
				return metadata;
			}
			return GetSchemaMetadataWithoutContent(metadata, contentItem.ContentType);
		}

		/// <summary>
		/// Force get schema content config.
		/// </summary>
		/// <param name="id">Schema identified.</param>
		/// <param name="contentType">Content type.</param>
		protected SchemaContentConfig ForceGetContentConfig(Guid id, SchemaContentType contentType) {
			// Matches on content type only; id only fills in a missing item, which is built in
			// memory with null Content and is not saved.
			SchemaContentConfig contentItem = ContentConfigs.FirstOrDefault(item => item.ContentType == contentType);
			if (contentItem == null) {
				contentItem = new SchemaContentConfig();
				contentItem.SchemaId = id;
				contentItem.ContentType = contentType;
			}
			return contentItem;
		}

		/// <summary>
		/// Saves new schema content.
		/// </summary>
		/// <param name="schemaId">Schema identifier.</param>
		/// <param name="contentType">Content type.</param>
		/// <param name="content">Content itself.</param>
		protected void SaveNewSchemaContent(Guid schemaId, SchemaContentType contentType, string content) {
			var contentItem = new SchemaContentConfig {
				SchemaId = schemaId,
				ContentType = contentType,
				Content = content							
			};
			_configSaver.CreateContent(contentItem);
		}

		/// <summary>
		/// Saves schema metdata.
		/// </summary>
		/// <param name="schemaId">Schema identifier.</param>
		/// <param name="metadata">Metadata itself.</param>
		protected void SaveSchemaMetadata(Guid schemaId, string metadata) {
			var schemaMetadata = new SchemaMetadataConfig {
				SchemaId = schemaId,
				Metadata = metadata
			};
			_configSaver.UpdateMetadata(schemaMetadata);
		}

		protected abstract string GetSchemaMetadataWithoutContent(string metadata, SchemaContentType contentType);
		protected abstract string ProcessNewMetadataContent(string metadata);
		protected abstract string ProcessExistingMetadataContent(string metadata);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Extracts source code metadata.
		/// </summary>
		/// <param name="metadataConfig">Schema metadata configurations.</param>
		/// <param name="contentConfigs">Schema content configurations.</param>
		public bool ExtractMetadataContent(SchemaMetadataConfig metadataConfig, IEnumerable<SchemaContentConfig> contentConfigs) {
			ValidateUtilities.CheckArgumentNull(metadataConfig, "metadataConfig");
			ValidateUtilities.CheckArgumentNull(contentConfigs, "contentConfigs");
			_metadataConfig = metadataConfig;
			_contentConfigs = contentConfigs;
			_isSuccess = true;
			string metadata = MetadataConfig.Metadata;
			// An empty set of stored contents sends the metadata to the new-content hook;
			// otherwise the stored contents are compared.
			metadata = (ContentConfigs.IsNullOrEmpty())
				? ProcessNewMetadataContent(metadata)
				: ProcessExistingMetadataContent(metadata);
			// If one of two contents differs, nothing is written even though the other was
			// stripped from the text; if all match but the text is unchanged, the save is skipped
			// too.
			if (_isSuccess && !MetadataConfig.Metadata.Equals(metadata)) {
				SaveSchemaMetadata(MetadataConfig.SchemaId, metadata);
			}
			return _isSuccess;
		}

		/// <summary>
		/// Verifies metadata.
		/// </summary>
		/// <param name="metadataConfig">Schema metadata configurations.</param>
		/// <param name="contentConfigs">Schema content configurations.</param>
		public bool VerifyMetadataContent(SchemaMetadataConfig metadataConfig, IEnumerable<SchemaContentConfig> contentConfigs) {
			ValidateUtilities.CheckArgumentNull(metadataConfig, "metadataConfig");
			ValidateUtilities.CheckArgumentNull(contentConfigs, "contentConfigs");
			_metadataConfig = metadataConfig;
			_contentConfigs = contentConfigs;
			_isSuccess = true;
			if (ContentConfigs.IsNullOrEmpty()) {
				// With no stored contents, any non-empty body left in the metadata counts as a
				// difference, raised without a content type.
				var body = ContentManager.GetBody(metadataConfig.Metadata);
				if (!string.IsNullOrEmpty(body)) {
					_isSuccess = false;
					OnDifferentContent(MetadataConfig.SchemaId, MetadataConfig.SchemaName);
				}
			} else {
				// The rewritten metadata is dropped; only the flag the hook leaves behind matters
				// here.
				ProcessExistingMetadataContent(MetadataConfig.Metadata);
			}
			return _isSuccess;
		}

		#endregion
	}
}
