/*
 * Removes cached schema resources from the injected resource storage, then asks the schema manager
 * provider to refresh each manager it lists. Invalidation keys are schema names, or for a single
 * schema both its identifier and its name.
 */
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.DB;

namespace DorraVex.Core.SchemaResource
{
	internal class ConfigurationResourceInvalidator : ISchemaResourceInvalidator
	{
		private readonly IResourceStorage _resourceStorage;

		private readonly ISchemaManagerProvider _schemaManagerProvider;
		private readonly AppConnection _appConnection;

		internal ConfigurationResourceInvalidator(IResourceStorage resourceStorage, ISchemaManagerProvider schemaManagerProvider, AppConnection appConnection) {
			ValidateUtilities.CheckArgumentNull(resourceStorage, "resourceStorage");
			ValidateUtilities.CheckArgumentNull(schemaManagerProvider, "schemaManagerProvider");
			ValidateUtilities.CheckArgumentNull(appConnection, "appConnection");
			_resourceStorage = resourceStorage;
			_schemaManagerProvider = schemaManagerProvider;
			_appConnection = appConnection;
		}
		
		/// <summary>
		/// An empty sequence returns early, so managers are refreshed only when at least one name
		/// was invalidated. The refresh covers every listed manager, not just the ones tied to the
		/// given schemas.
		/// </summary>
		public void Invalidate(IEnumerable<string> schemaNames) {
			ValidateUtilities.CheckArgumentNull(schemaNames, "schemaNames");
			if (!schemaNames.Any()) {
				return;
			}
			CollectionUtilities.ForEach(schemaNames, _resourceStorage.Invalidate);
			CollectionUtilities.ForEach(_schemaManagerProvider.ManagerNames, _schemaManagerProvider.RefreshManager);
			
		}

		/// <inheritdoc />
		public void InvalidateSchemaResources(Schema schema) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			// The "N" format gives 32 hex digits with no hyphens. Both this key and the name are
			// dropped because resources may be stored under either one.
			_resourceStorage.Invalidate(schema.UId.ToString("N"));
			_resourceStorage.Invalidate(schema.Name);
		}

	}

}
