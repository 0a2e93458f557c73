/*
 * Keeps one binary flow schema row per process schema, using the schema id itself as the row Id.
 * It also keeps the parameter path rows of a schema in step with a given set of paths. Each query
 * is built on UserConnection and run through the Execute and Read methods of the base class.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	#region Class: FlowSchemaStorage

	/// <summary>
	/// Stores the flow schemas of the process schemas (SysPrcFlowSchema) and the paths of their parameters
	/// (SysPrcParameterPath).
	/// </summary>
	internal class FlowSchemaStorage : ProcessDBStorage, IFlowSchemaStorage
	{

		#region Constructors: Public

		/// <summary>
		/// Creates the storage that builds its queries with the connection and runs them on the executors of the
		/// factory.
		/// </summary>
		public FlowSchemaStorage(UserConnection userConnection, DBExecutorFactory dbExecutorFactory)
			: base(userConnection, dbExecutorFactory) {
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void SaveFlowSchema(Guid schemaId, Guid contactId, byte[] bytes) {
			// Deleting first and then inserting lets a save work whether or not a row exists. It
			// also keeps at most one row per schema id.
			RemoveFlowSchema(schemaId);
			// One timestamp is used for both CreatedOn and ModifiedOn, so a fresh save shows them
			// equal.
			DateTime now = DateTime.UtcNow;
			Execute(new Insert(UserConnection).Into(SysPrcFlowSchemaSchema.SchemaName)
				.Set("Id", Column.Parameter(schemaId))
				.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", Column.Parameter(contactId))
				.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", Column.Parameter(contactId))
				.Set("Data", Column.Parameter(bytes, "Binary")));
		}

		/// <inheritdoc />
		public byte[] FindFlowSchema(Guid schemaId) {
			Select select = new Select(UserConnection).Column("Data").From(SysPrcFlowSchemaSchema.SchemaName)
				.Where("Id").IsEqual(Column.Parameter(schemaId)) as Select;
			byte[] data = null;
			// The callback assigns on each row read, so the result stays null when the schema has
			// no stored flow schema.
			Read(select, reader => data = ReadBytes(reader, "Data"));
			return data;
		}

		/// <inheritdoc />
		public void RemoveFlowSchema(Guid schemaId) {
			Execute(new Delete(UserConnection).From(SysPrcFlowSchemaSchema.SchemaName)
				.Where("Id").IsEqual(Column.Parameter(schemaId)));
		}

		/// <inheritdoc />
		public void SaveParameterPaths(Guid schemaId, ISet<string> parameterPaths) {
			// The paths are synced by difference. With saved {a, b} and given {b, c}, the row of a
			// is deleted, c is inserted, and b's row keeps its Id. When nothing was removed, no
			// delete is run at all.
			IDictionary<Guid, string> savedPaths = GetParameterPaths(schemaId);
			List<Guid> removedIds = savedPaths.Where(item => !parameterPaths.Contains(item.Value))
				.Select(item => item.Key).ToList();
			if (removedIds.Count > 0) {
				Execute(new Delete(UserConnection).From(SysPrcParameterPathSchema.SchemaName)
					.Where("Id").In(Column.Parameters(removedIds)));
			}
			// Only the path texts matter for inserts, so the saved paths are put in a set to make
			// each lookup cheap.
			var saved = new HashSet<string>(savedPaths.Values);
			foreach (string path in parameterPaths.Where(path => !saved.Contains(path))) {
				Execute(new Insert(UserConnection).Into(SysPrcParameterPathSchema.SchemaName)
					.Set("Id", Column.Parameter(Guid.NewGuid()))
					.Set("SchemaId", Column.Parameter(schemaId))
					.Set("Path", Column.Parameter(path)));
			}
		}

		/// <inheritdoc />
		public IDictionary<Guid, string> GetParameterPaths(Guid schemaId) {
			var paths = new Dictionary<Guid, string>();
			Select select = new Select(UserConnection).Column("Id").Column("Path")
				.From(SysPrcParameterPathSchema.SchemaName)
				.Where("SchemaId").IsEqual(Column.Parameter(schemaId)) as Select;
			// The indexer assignment means a repeated Id overwrites its earlier entry and does not
			// throw.
			Read(select, reader => paths[reader.GetColumnValue<Guid>("Id")] = reader.GetColumnValue<string>("Path"));
			return paths;
		}

		#endregion

	}

	#endregion

}
