/*
 * Runs one operation over every schema metadata config of a workspace. Configs and their content
 * configs come from the data provider, each config's SchemaManagerName picks a processor from the
 * builder, and the operation returns a success flag. ProcessMetadata combines the flags without
 * short-circuiting: every config is processed, and the result is false if any one returned false.
 * GetContentIsNotDifferent uses it to verify content. ExtractContent runs extraction inside one
 * database transaction, commits only when everything succeeded, and on an exception raises
 * ProcessBreak before rethrowing.
 */
namespace DorraVex.Core.Metadata
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	/// <summary>
	/// Utilities for schema metadata management.
	/// </summary>
	internal class SchemaMetadataUtilities
	{

		#region Fields

		/// <summary>
		/// Schema configuration data provider.
		/// </summary>
		private readonly ISchemaDataProvider _configProvider;

		/// <summary>
		/// Metadata processors builder.
		/// </summary>
		private readonly ISchemaMetadataProcessorBuilder _processorBuilder;

		/// <summary>
		/// A shared empty list handed to processors for schemas that have no content configs, so
		/// they always get a non-null list. The same instance is reused for every such schema.
		/// </summary>
		private readonly List<SchemaContentConfig> _emptyContentConfigList;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initialize a new instance of the <see cref="SchemaMetadataUtilities"/> class.
		/// </summary>
		/// <param name="configProvider">Schema configuration data saver.</param>
		/// <param name="processorBuilder">Metadata processors builder.</param>
		public SchemaMetadataUtilities(
				ISchemaDataProvider configProvider, ISchemaMetadataProcessorBuilder processorBuilder) {
			ValidateUtilities.CheckArgumentNull(configProvider, nameof(configProvider));
			ValidateUtilities.CheckArgumentNull(processorBuilder, nameof(processorBuilder));

			_configProvider = configProvider;
			_processorBuilder = processorBuilder;
			_emptyContentConfigList = new List<SchemaContentConfig>();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Process break event handler.
		/// </summary>
		public event EventHandler<string> ProcessBreak;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Copying the delegate to a local before the null check keeps a concurrent unsubscribe
		/// from nulling it between the check and the call.
		/// </summary>
		private void OnProcessBreak(string exceptionMessage) {
			EventHandler<string> handler = ProcessBreak;
			if (handler != null) {
				handler(this, exceptionMessage);
			}
		}

		/// <summary>
		/// A null dictionary and a missing schema id both yield the shared empty list.
		/// </summary>
		private IList<SchemaContentConfig> GetContentConfigs(Guid schemaId,
				IDictionary<Guid, IList<SchemaContentConfig>> schemaContentConfigs) {
			if (schemaContentConfigs != null && schemaContentConfigs.ContainsKey(schemaId)) {
				return schemaContentConfigs[schemaId];
			} else {
				return _emptyContentConfigList;
			}
		}

		private bool ProcessMetadata(Guid workspaceId,
				Func<ISchemaMetadataProcessor, SchemaMetadataConfig, IList<SchemaContentConfig>, bool> execute) {
			var metadataConfigs = _configProvider.GetMetadataConfigs(workspaceId);
			// A workspace with no configs counts as success, so both verification and extraction
			// return true.
			if (metadataConfigs.IsNullOrEmpty()) {
				return true;
			}
			bool result = true;
			// Content configs are loaded once per workspace and then looked up per schema id.
			var schemaContentConfigs = _configProvider.GetContentConfigs(workspaceId);
			foreach (var metadataConfig in metadataConfigs) {
				var schemaManagerName = metadataConfig.SchemaManagerName;
				var metadataProcessor = _processorBuilder.GetSchemaMetadataProcessor(schemaManagerName);
				// Configs whose manager name the builder does not know are skipped and do not
				// affect the result.
				if (metadataProcessor != null) {
					var schemaId = metadataConfig.SchemaId;
					var contentConfigs = GetContentConfigs(schemaId, schemaContentConfigs);
					var operationResult = execute.Invoke(metadataProcessor, metadataConfig, contentConfigs);
					// A failure is recorded but the loop goes on, so later processors still run;
					// for example, results true, false, true combine to false.
					if (operationResult == false) {
						result = false;
					}
				}
			}
			return result;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Check metadata content differences.
		/// </summary>
		/// <param name="workspaceId">Workspace identifier.</param>
		public bool GetContentIsNotDifferent(Guid workspaceId) {
			// An empty Guid throws before any configs are read.
			ValidateUtilities.CheckArgumentEmpty(workspaceId, nameof(workspaceId));
			return ProcessMetadata(workspaceId,
				(metadataProcessor, metadataConfig, schemaContentConfigs) => {
					return metadataProcessor.VerifyMetadataContent(metadataConfig, schemaContentConfigs);
				});
		}

		/// <summary>
		/// Extract schema metadata content.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="workspaceId">Workspace identifier.</param>
		public bool ExtractContent(UserConnection userConnection, Guid workspaceId) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentEmpty(workspaceId, nameof(workspaceId));
			var result = false;
			// A false result rolls back the transaction opened here instead of committing it.
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					result = ProcessMetadata(workspaceId,
						(schemaMetadataProcessor, metadataConfig, schemaContentConfigs) => {
							return schemaMetadataProcessor.ExtractMetadataContent(metadataConfig, schemaContentConfigs);
						});
					if (result) {
						dbExecutor.CommitTransaction();
					} else {
						dbExecutor.RollbackTransaction();
					}
				} catch (Exception e) {
					// The exception message is published through ProcessBreak before the rollback,
					// and the original exception then propagates unchanged.
					OnProcessBreak(e.Message);
					dbExecutor.RollbackTransaction();
					throw;
				}
			}
			return result;
		}

		#endregion

	}

}
