/*
 * Recomputes the stored record rights that come from default rules, record authors and record
 * owners for every record of an entity schema administered by records. Actualize checks the
 * caller's administration right, reads the record ids and splits them into chunks. It then runs
 * the chunks in parallel, each through a new private worker that shares the caller's
 * UserConnection and schema. For each chunk the worker deletes rights from those three sources and
 * then inserts fresh rows built by insert-select queries. The rows are written into the schema's
 * rights table.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	public class ObjectRecordRightsActualizer
	{
		/// <summary>
		/// Maximum number of record ids handed to one worker; each chunk is one Parallel.For
		/// iteration.
		/// </summary>
		public int ChunkSize { get; set; } = 1000;
		public int MaxDegreeOfParallelism { get; set; } = 10;
		/// <summary>
		/// Milliseconds each parallel iteration sleeps before it starts its chunk, which spaces out
		/// the load on the database.
		/// </summary>
		public int ChunkProcessingDelay { get; set; } = 100;

		public ObjectRecordRightsActualizer(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		private UserConnection UserConnection { get; set; }

		/// <summary>
		/// Chunks from the latest Actualize call; each call replaces the list, and the parallel
		/// loop reads it by index.
		/// </summary>
		private List<IEnumerable<Guid>> Parts { get; set; }

		#region select filters

		/// <summary>
		/// When set, only records whose Id is returned by this subquery are actualized, because it
		/// is placed in an "Id IN (...)" condition, so it must return a single Id column.
		/// </summary>
		public Select EntityRecordIdSelectFilter { get; set; }

		#endregion

		#region private method

		/// <summary>
		/// Reads every matching Id of the entity table into memory in one pass, before any chunking
		/// happens.
		/// </summary>
		private List<Guid> GetAllEntityRecordIds(string entityName) {
			var result = new List<Guid>();
			var entityById = new Select(UserConnection).Column("Id").From(entityName);
			if (EntityRecordIdSelectFilter != null) {
				entityById.Where("Id").In(EntityRecordIdSelectFilter);
			}
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using (var reader = entityById.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						result.Add(reader.GetColumnValue<Guid>("Id"));
					}
				}
			}
			return result;
		}
		
		#endregion
		
		#region public method

		public void Actualize(Guid schemaUId) {
			ValidateUtilities.CheckArgumentEmpty(schemaUId, "schemaUId");
			// Only users allowed the CanManageAdministration operation may rebuild rights; others
			// get a plain Exception before any query runs.
			if (!UserConnection.DBSecurityEngine.GetCanExecuteOperation("CanManageAdministration")) {
				throw new Exception("You don't have permission");
			}
			var schema = UserConnection.EntitySchemaManager.GetInstanceByUId(schemaUId);
			// Schemas not administered by records have no per-record rights table to fill, so they
			// are rejected.
			if (!schema.AdministratedByRecords) {
				throw new Exception("Object not administrated by records");
			}
			var entitiesId = GetAllEntityRecordIds(schema.Name);
			Parts = new List<IEnumerable<Guid>>(entitiesId.SplitOnChunks(ChunkSize));
			// Iterations run at most MaxDegreeOfParallelism at a time; each makes its own worker,
			// and all of them share the same UserConnection and schema.
			Parallel.For(0, Parts.Count, new ParallelOptions() {
				MaxDegreeOfParallelism = MaxDegreeOfParallelism
			}, (i) => {
				Thread.Sleep(ChunkProcessingDelay);
				var worker = new ObjectRecordRightsActualizerWorker(UserConnection, schema);
				worker.ActualizeAdministratedObjectBatch(Parts[i]);
			});
		}

		#endregion

		/// <summary>
		/// Rebuilds rights for one chunk of record ids inside a database transaction opened on the
		/// connection it is given.
		/// </summary>
		private class ObjectRecordRightsActualizerWorker
		{

			public ObjectRecordRightsActualizerWorker(UserConnection userConnection, EntitySchema schema) {
				UserConnection = userConnection;
				Schema = schema;
			}

			private UserConnection UserConnection { get; set; }

			private EntitySchema Schema { get; set; }

			#region private method

			/// <summary>
			/// Builds the query for rights that come from the schema's default rules. It pairs each
			/// default-rule row for this schema with each record in the batch. The record's creator
			/// is joined to its SysAdminUnit through ContactId, and a pair is kept only when that
			/// unit belongs to the rule's AuthorSysAdminUnitId role. Returns null when the schema
			/// has no creator column, so no default rights are inserted.
			/// </summary>
			private Select GetDefaultRightsSelect(IEnumerable<Guid> batch) {
				string author = Schema.CreatedByColumn?.ColumnValueName;
				if (string.IsNullOrEmpty(author)) {
					return null;
				}
				Guid sourceId = UserConnection.DBSecurityEngine.RecordRightSource.Def;
				var parameters = batch.Select((item) => new QueryParameter(item));
				return new Select(UserConnection)
					.Column("SubjectSchema", "Id").As("RecordId")
					.Column("DefRights", "GranteeSysAdminUnitId")
					.Column("DefRights", "Operation")
					.Column("DefRights", "RightLevel")
					.Column("DefRights", "Position")
					.Column(Column.Parameter(sourceId)).As("SourceId")
					.Column("SubjectSchema", author).As("CreatedById")
					.Column("SubjectSchema", author).As("ModifiedById")
					.From("SysEntitySchemaRecordDefRight").As("DefRights")
					.CrossJoin(Schema.Name).As("SubjectSchema")
					.InnerJoin("SysAdminUnit").As("SysAdminUnit")
					.On("SysAdminUnit", "ContactId").IsEqual("SubjectSchema", author)
					.Where("DefRights", "SubjectSchemaUId")
					.IsEqual(Column.Parameter(Schema.UId))
					.And()
					.Exists(new Select(UserConnection)
						.Column(Column.Const(1))
						.From("SysAdminUnitInRole")
						.Where("SysAdminUnitInRole", "SysAdminUnitId")
						.IsEqual("SysAdminUnit", "Id")
						.And("SysAdminUnitInRole", "SysAdminUnitRoleId")
						.IsEqual("DefRights", "AuthorSysAdminUnitId"))
					.And("SubjectSchema", "Id").In(parameters) as Select;
			}

			/// <summary>
			/// Builds the Author rights: for each record in the batch, the SysAdminUnit whose
			/// ContactId equals the record's creator gets Read, Edit and Delete at AllowAndGrant
			/// level with Position 0. The three unioned selects over SysOneRecord act as a small
			/// table of operation values that is cross-joined with the records. Records whose
			/// creator has no SysAdminUnit produce no rows because of the inner join.
			/// </summary>
			private Select GetRecordAuthorRightsSelect(IEnumerable<Guid> batch) {
				string author = Schema.CreatedByColumn?.ColumnValueName;
				if (string.IsNullOrEmpty(author)) {
					return null;
				}
				Guid sourceId = UserConnection.DBSecurityEngine.RecordRightSource.Author;
				var parameters = batch.Select(item => new QueryParameter(item));
				return new Select(UserConnection)
					.Column("SubjectSchema", "Id").As("RecordId")
					.Column("SysAdminUnit", "Id").As("SysAdminUnitId")
					.Column("DefRights", "Operation")
					.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
					.Column(Column.Parameter(0)).As("Position")
					.Column(Column.Parameter(sourceId)).As("SourceId")
					.Column("SubjectSchema", author).As("CreatedById")
					.Column("SubjectSchema", author).As("ModifiedById")
					.From(new Select(UserConnection)
						.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightOperation.Read)).As("Operation")
						.From("SysOneRecord")
						.Union(new Select(UserConnection)
							.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightOperation.Edit))
							.As("Operation")
							.From("SysOneRecord"))
						.Union(new Select(UserConnection)
							.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightOperation.Delete))
							.As("Operation")
							.From("SysOneRecord"))).As("DefRights")
					.CrossJoin(Schema.Name).As("SubjectSchema")
					.InnerJoin("SysAdminUnit").As("SysAdminUnit")
					.On("SysAdminUnit", "ContactId").IsEqual("SubjectSchema", author)
					.Where("SubjectSchema", "Id").In(parameters) as Select;
			}

			/// <summary>
			/// Same shape as the author query but keyed on the owner column, with the Owner source
			/// and Position -1; returns null when the schema has no owner column.
			/// </summary>
			private Select GetRecordOwnerRightsSelect(IEnumerable<Guid> batch) {
				string author = Schema.OwnerColumn?.ColumnValueName;
				if (string.IsNullOrEmpty(author)) {
					return null;
				}
				Guid sourceId = UserConnection.DBSecurityEngine.RecordRightSource.Owner;
				var parameters = batch.Select(item => new QueryParameter(item));
				return new Select(UserConnection)
					.Column("SubjectSchema", "Id").As("RecordId")
					.Column("SysAdminUnit", "Id").As("SysAdminUnitId")
					.Column("DefRights", "Operation")
					.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightLevel.AllowAndGrant)).As("RightLevel")
					.Column(Column.Parameter(-1)).As("Position")
					.Column(Column.Parameter(sourceId)).As("SourceId")
					.Column("SubjectSchema", author).As("CreatedById")
					.Column("SubjectSchema", author).As("ModifiedById")
					.From(new Select(UserConnection)
						.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightOperation.Read)).As("Operation")
						.From("SysOneRecord")
						.Union(new Select(UserConnection)
							.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightOperation.Edit))
							.As("Operation")
							.From("SysOneRecord"))
						.Union(new Select(UserConnection)
							.Column(Column.Parameter((int)Configuration.EntitySchemaRecordRightOperation.Delete))
							.As("Operation")
							.From("SysOneRecord"))).As("DefRights")
					.CrossJoin(Schema.Name).As("SubjectSchema")
					.InnerJoin("SysAdminUnit").As("SysAdminUnit")
					.On("SysAdminUnit", "ContactId").IsEqual("SubjectSchema", author)
					.Where("SubjectSchema", "Id").In(parameters) as Select;
			}

			/// <summary>
			/// Removes only rows whose SourceId is one of the Def, Author or Owner sources for the
			/// batch records, so rights from any other source are kept.
			/// </summary>
			private void ClearSchemaDefaultRecordRights(IEnumerable<Guid> batch) {
				string schemaRightsName = GetRecordRightsSchemaName();
				var sourceIds = new List<Guid>() {
					UserConnection.DBSecurityEngine.RecordRightSource.Def,
					UserConnection.DBSecurityEngine.RecordRightSource.Author,
					UserConnection.DBSecurityEngine.RecordRightSource.Owner
				};
				var idBatchParameters = batch.Select(item => new QueryParameter(item));
				new Delete(UserConnection)
					.From(schemaRightsName)
					.Where("SourceId").In(Column.Parameters(sourceIds))
					.And("RecordId").In(idBatchParameters)
					.Execute();
			}

			/// <summary>
			/// Uses the schema's own RightSchemaName when set; otherwise derives it, e.g. "Contact"
			/// gives "SysContactRight" and "SysImage" gives "SysImageRight", since a leading "Sys"
			/// is not doubled.
			/// </summary>
			private string GetRecordRightsSchemaName() {
				if (Schema.RightSchemaName.IsNotNullOrEmpty()) {
					return Schema.RightSchemaName;
				}
				var schemaName = Schema.Name;
				return !schemaName.StartsWith("Sys")
					? "Sys" + schemaName + "Right"
					: schemaName + "Right";
			}

			/// <summary>
			/// A null select means the schema lacks the needed creator or owner column, so that
			/// source is skipped; the Set column order must match the select's column order, where
			/// the default query's GranteeSysAdminUnitId fills SysAdminUnitId.
			/// </summary>
			private void ExecuteRightsInsertSelect(DBExecutor dbExecutor, Select select) {
				string schemaName = GetRecordRightsSchemaName();
				if (select == null || string.IsNullOrEmpty(schemaName)) {
					return;
				}
				new InsertSelect(UserConnection)
					.Into(schemaName)
					.Set("RecordId", "SysAdminUnitId", "Operation", "RightLevel", "Position", "SourceId", "CreatedById", "ModifiedById")
					.FromSelect(select)
					.Execute(dbExecutor);
			}
			
			#endregion
			
			#region public method

			/// <summary>
			/// Clearing runs before the inserts, so repeating the call for the same batch does not
			/// leave duplicate rows from these three sources. ToList makes the batch be enumerated
			/// once, and the three queries reuse the same list of ids. The inserts go through
			/// dbExecutor and are committed together at the end.
			/// </summary>
			public void ActualizeAdministratedObjectBatch(IEnumerable<Guid> batch) {
				using (var dbExecutor = UserConnection.EnsureDBConnection()) {
					dbExecutor.StartTransaction();
					var batchList = batch.ToList();
					ClearSchemaDefaultRecordRights(batchList);
					Select defaultRightsSelect = GetDefaultRightsSelect(batchList);
					ExecuteRightsInsertSelect(dbExecutor, defaultRightsSelect);
					Select authorRightsSelect = GetRecordAuthorRightsSelect(batchList);
					ExecuteRightsInsertSelect(dbExecutor, authorRightsSelect);
					Select ownerRightsSelect = GetRecordOwnerRightsSelect(batchList);
					ExecuteRightsInsertSelect(dbExecutor, ownerRightsSelect);
					dbExecutor.CommitTransaction();
				}
			}
			
			#endregion
			
		}

	}
}
