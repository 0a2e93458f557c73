/*
 * Reads and rewrites the SysPackageHierarchy rows of the user connection's current workspace, and
 * loads that workspace's packages and package dependencies. GetSysPackageHierarchies turns
 * existing rows into DTOs. SaveDiffSysPackageHierarchiesInDb applies a precomputed difference: it
 * first deletes the given rows by Id, then inserts the given rows, both in size-limited batches
 * sent through the injected query executor. The save opens a transaction on a DB executor it
 * creates from the connection, and it rolls back and rethrows on any exception.
 */
namespace DorraVex.Core.PackageHierarchy
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.PackageHierarchy.Dtos;
	using DorraVex.Core.Entities;
	internal class PackageHierarchyDbProvider : IPackageHierarchyDbProvider
	{
		#region Constructors: Public

		public PackageHierarchyDbProvider(UserConnection userConnection, DorraVex.Core.DB.IQueryExecutor executor)
		{
			ValidateUtilities.EnsureDependencyNotNull(userConnection, nameof(userConnection));
			ValidateUtilities.EnsureDependencyNotNull(executor, nameof(executor));

			UserConnection = userConnection;
			Executor = executor;
		}

		#endregion

		#region Properties: Private

		private UserConnection UserConnection { get; }
		private IQueryExecutor Executor { get; }

		#endregion

		#region Methods: Private

		private bool IsRowsExceedInPackageHierarchy(Insert insert) {
			// Once the pending insert's ColumnValuesCollection holds MaxBulkInsertSize entries,
			// the caller executes it and starts a new one.
			return insert.ColumnValuesCollection.Count >= MaxBulkInsertSize;
		}

		private void BulkDeleteSysPackageHierarchy(IEnumerable<QueryParameter> parameters) {
			// Removes every row whose Id is among the given parameters in one statement, and
			// callers keep each call below MaxBulkDeleteSize ids.
			Delete deleteScript = new Delete(UserConnection)
				.From("SysPackageHierarchy")
				.Where("Id").In(parameters) as Delete;

			Executor.Execute(deleteScript);
		}

		private void InsertSysPackageHierarchy(HashSet<SysPackageHierarchyDto> sysPackageHierarchyToInsert) {
			if (sysPackageHierarchyToInsert.Count <= 0) {
				return;
			}

			Insert insert = new Insert(UserConnection).Into("SysPackageHierarchy");
			// Records go into one multi-row insert that is executed and replaced whenever it
			// reaches the limit. Id is not set, and every row gets the current workspace id.
			sysPackageHierarchyToInsert.ForEach(record => {
				if (IsRowsExceedInPackageHierarchy(insert)) {
					Executor.Execute(insert);
					insert = new Insert(UserConnection).Into("SysPackageHierarchy");
				}
				insert.Values()
					.Set("BaseSysPackageId", Column.Parameter(record.BaseSysPackageId))
					.Set("DependOnPackageId", Column.Parameter(record.DependOnPackageId))
					.Set("Level", Column.Parameter(record.Level))
					.Set("SysWorkspaceId", Column.Parameter(UserConnection.Workspace.Id));
				}
			);

			if (insert.ColumnValuesCollection.Count != 0) {
				Executor.Execute(insert);
			}
		}

		private int DeleteSysPackageHierarchies(IEnumerable<SysPackageHierarchyDto> sysPackageHierarchyToDelete) {
			int countDiffRecords = 0;
			var bulkDeleteParameters = new HashSet<QueryParameter>();
			int currentBulkDeleteRecordCount = 0;

			sysPackageHierarchyToDelete.ForEach(package => {
				// The check counts the incoming id, so a batch is sent at MaxBulkDeleteSize - 1
				// ids. For example, 2500 ids go out as 999, 999 and 502, and 2500 is returned.
				if (currentBulkDeleteRecordCount + 1 >= MaxBulkDeleteSize
					&& bulkDeleteParameters.Count != 0
				) {
					BulkDeleteSysPackageHierarchy(bulkDeleteParameters);
					bulkDeleteParameters.Clear();
					currentBulkDeleteRecordCount = 0;
				}

				var idParam = new QueryParameter(package.Id);
				bulkDeleteParameters.Add(idParam);
				currentBulkDeleteRecordCount++;
				countDiffRecords++;
			});

			if (bulkDeleteParameters.Count > 0) {
				BulkDeleteSysPackageHierarchy(bulkDeleteParameters);
			}

			return countDiffRecords;
		}

		/// <summary>
		/// Returns null for a database NULL, and otherwise the Guid read from the column.
		/// </summary>
		private Guid? GetNullableColumnValue(IDataReader dataReader, string columnName) {
			Guid? value = null;
			var nullableValueOrdinal = dataReader.GetOrdinal(columnName);
			if (!dataReader.IsDBNull(nullableValueOrdinal)) {
				value = dataReader.GetColumnValue<Guid>(columnName);
			}
			return value;
		}

		#endregion

		#region Methods: Public

		public EntityCollection GetSysPackages()
		{
			// Only packages of the current workspace are loaded, with the primary key column
			// always selected and UseAdminRights off.
			var esq = new EntitySchemaQuery(UserConnection.SystemEntitySchemaManager, "SysPackage") {
				UseAdminRights = false
			};
			esq.PrimaryQueryColumn.IsAlwaysSelect = true;
			esq.Filters.Add(esq.CreateFilterWithParameters(
				FilterComparisonType.Equal,
				"SysWorkspace", UserConnection.Workspace.Id));
			return esq.GetEntityCollection(UserConnection);
		}

		public EntityCollection GetSysPackageDependencies()
		{
			var esq = new EntitySchemaQuery(UserConnection.SystemEntitySchemaManager, "SysPackageDependency") {
				UseAdminRights = false
			};
			esq.PrimaryQueryColumn.IsAlwaysSelect = true;
			esq.AddColumn("SysPackage");
			esq.AddColumn("DependOnPackage");
			// The workspace is reached through the SysWorkspace lookup of the dependent package,
			// because the filter path starts from SysPackage.
			IEntitySchemaQueryFilterItem workspaceFilter = esq.CreateFilterWithParameters(
				FilterComparisonType.Equal,
				"SysPackage.SysWorkspace.Id", UserConnection.Workspace.Id);
			esq.Filters.Add(workspaceFilter);
			return esq.GetEntityCollection(UserConnection);
		}

		public HashSet<SysPackageHierarchyDto> GetSysPackageHierarchies() {
			var packageHierarchies = new HashSet<SysPackageHierarchyDto>();
			var query = new Select(UserConnection)
					.Column("Id")
					.Column("DependOnPackageId")
					.Column("BaseSysPackageId")
					.Column("Level")
					.From("SysPackageHierarchy")
					.Where("SysWorkspaceId").IsEqual(Column.Parameter(UserConnection.Workspace.Id)) as Select;

			// The callback runs once per row, and the nullable DependOnPackageId is read
			// separately. The DTO keeps default reference equality, so the set never merges rows.
			query.ExecuteReader(dataReader => {
				var dependOnPackageId = GetNullableColumnValue(dataReader, "DependOnPackageId");

				var packageHierarchy = new SysPackageHierarchyDto {
					Id = dataReader.GetColumnValue<Guid>("Id"),
					DependOnPackageId = dependOnPackageId,
					BaseSysPackageId = dataReader.GetColumnValue<Guid>("BaseSysPackageId"),
					Level = dataReader.GetColumnValue<int>("Level")
				};
				packageHierarchies.Add(packageHierarchy);
			});

			return packageHierarchies;
		}

		public int SaveDiffSysPackageHierarchiesInDb(
			IEnumerable<SysPackageHierarchyDto> deletePackageHierarchies,
			IEnumerable<SysPackageHierarchyDto> insertPackageHierarchies
		) {
			int diffRecordsCount = 0;
			var bulkInsertRecords = new HashSet<SysPackageHierarchyDto>();
			int currentBulkInsertRecordCount = 0;

			// The returned count is the number of deleted records plus the number of inserted
			// records, as they are enumerated.
			using (DBExecutor dbExecutor = UserConnection.CreateDbExecutor()) {
				dbExecutor.StartTransaction();
				try {
					diffRecordsCount += DeleteSysPackageHierarchies(deletePackageHierarchies);

					insertPackageHierarchies.ForEach(package => {
						// Batching works as it does for deletes: a batch goes to
						// InsertSysPackageHierarchy at MaxBulkInsertSize - 1 records, so 250
						// inserts go in batches of 99, 99 and 52.
						if (currentBulkInsertRecordCount + 1 >= MaxBulkInsertSize
							&& bulkInsertRecords.Count != 0
						) {
							InsertSysPackageHierarchy(bulkInsertRecords);
							bulkInsertRecords.Clear();
							currentBulkInsertRecordCount = 0;
						}

						bulkInsertRecords.Add(package);
						currentBulkInsertRecordCount++;
						diffRecordsCount++;
					});

					if (bulkInsertRecords.Count > 0) {
						InsertSysPackageHierarchy(bulkInsertRecords);
					}
					dbExecutor.CommitTransaction();
				} catch {
					dbExecutor.RollbackTransaction();
					throw;
				}
			}

			return diffRecordsCount;
		}

		public void DeleteOldSysPackageHierarchies() {
			// Removes only this workspace's rows whose SysPackageId is set, and rows with a NULL
			// SysPackageId stay.
			var actualizeScript = new Delete(UserConnection)
				.From("SysPackageHierarchy")
				.Where("SysPackageId").Not().IsNull().And("SysWorkspaceId").IsEqual(Column.Parameter(UserConnection.Workspace.Id)) as Delete;

			Executor.Execute(actualizeScript);
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// These limits are shared by both batch loops, and each batch ends one short of its limit
		/// because of the + 1 in the checks.
		/// </summary>
		internal static int MaxBulkInsertSize { get; } = 100;
		internal static int MaxBulkDeleteSize { get; } = 1000;

		#endregion
	}
}
