namespace DorraVex.Core.RuntimeEntitySchema
{
	using System;
	using System.IO;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: EntitySchemaRuntimeContentReader

	/// <summary>
	/// Reads the runtime content of an entity schema: the serialized metadata that the database holds for the schema
	/// and the schemas it is built on, merged as the schema manager merges them.
	/// </summary>
	internal class EntitySchemaRuntimeContentReader : IEntitySchemaRuntimeContentReader
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaRuntimeContentReader"/> class.
		/// </summary>
		/// <param name="userConnection">User connection whose workspace holds the schemas.</param>
		public EntitySchemaRuntimeContentReader(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public string Read(string schemaName) {
			ISchemaManagerItem<EntitySchema> item = _userConnection.EntitySchemaManager.FindItemByName(schemaName);
			return item == null ? null : Read(item.UId);
		}

		/// <inheritdoc />
		public string Read(Guid schemaUId) {
			EntitySchemaManager manager = _userConnection.EntitySchemaManager;
			// The item of a schema that others extend is the last extending one, whose own UId starts the hierarchy.
			Guid realUId = manager.FindItemByUId(schemaUId)?.RealUId ?? schemaUId;
			using (Stream metaData = manager.GetSchemaMetaData(realUId, _userConnection)) {
				if (metaData == null) {
					return null;
				}
				metaData.Position = 0;
				using (var reader = new StreamReader(metaData, Encoding.UTF8)) {
					return reader.ReadToEnd();
				}
			}
		}

		#endregion

	}

	#endregion

}
