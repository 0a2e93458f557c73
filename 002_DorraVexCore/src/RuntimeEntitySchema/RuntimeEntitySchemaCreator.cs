namespace DorraVex.Core.RuntimeEntitySchema
{
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: RuntimeEntitySchemaCreator

	/// <summary>
	/// Creates a runtime entity schema from its serialized metadata with the metadata serializer of the entity schema
	/// manager.
	/// </summary>
	internal class RuntimeEntitySchemaCreator : IRuntimeEntitySchemaCreator
	{

		#region Methods: Public

		/// <inheritdoc />
		public EntitySchema Create(Stream stream, EntitySchemaManager entitySchemaManager) {
			ValidateUtilities.CheckArgumentNull(stream, nameof(stream));
			ValidateUtilities.CheckArgumentNull(entitySchemaManager, nameof(entitySchemaManager));
			using (var serializer = (MetaDataSerializer)entitySchemaManager.GetMetaDataSerializer(
					entitySchemaManager.SystemUserConnectionInject)) {
				// The items are read lazily: the first one is read while the serializer and the stream are open.
				ISchemaManagerItem item = serializer.DeserializeRuntimeManagerItems(stream).FirstOrDefault();
				var schema = item?.Instance as EntitySchema;
				if (schema != null) {
					// As a schema created from its metadata, it reads its captions from the resources of its name.
					var resourceManager = entitySchemaManager.SchemaManagerProvider.Workspace.ResourceStorage?
						.GetManager(schema.Name) as SchemaResourceManager;
					resourceManager?.ReInitializeResourceSets(schema.Name);
					schema.ReInitializeLocalizableValues(schema.Name);
				}
				return schema;
			}
		}

		#endregion

	}

	#endregion

}
