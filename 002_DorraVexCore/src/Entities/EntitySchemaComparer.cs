/*
 * Decides whether an entity schema's in-memory definition matches its database table. A global
 * setting picks one of two paths. One path hands the schema to comparer services taken from the
 * container. The other reads the database's own metadata and checks columns, then foreign keys,
 * then indexes, returning false at the first mismatch. For record-right schemas both paths skip
 * the detailed checks: the direct path only checks that the table exists.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.DI;
	using DorraVex.Core.DB.DbComparer;

	internal class EntitySchemaComparer : IEntitySchemaComparer
	{

		#region Properties: Internal

		private IEntitySchemaDbComparer _entitySchemaDbComparer;
		/// <summary>
		/// Each of the four comparer properties asks the container on its first read and caches the
		/// result. A value given through the setter replaces the cached one, so the container is
		/// not asked again.
		/// </summary>
		internal IEntitySchemaDbComparer EntitySchemaDbComparer
		{
			get => _entitySchemaDbComparer ?? (_entitySchemaDbComparer = CoreApiContainer.Resolve<IEntitySchemaDbComparer>());
			set => _entitySchemaDbComparer = value;
		}

		private IEntitySchemaColumnDbComparer _entitySchemaColumnDbComparer;
		internal IEntitySchemaColumnDbComparer EntitySchemaColumnDbComparer
		{
			get => _entitySchemaColumnDbComparer ?? (_entitySchemaColumnDbComparer = CoreApiContainer.Resolve<IEntitySchemaColumnDbComparer>());
			set => _entitySchemaColumnDbComparer = value;
		}

		private IEntitySchemaForeignKeyDbComparer _entitySchemaForeignKeyDbComparer;
		internal IEntitySchemaForeignKeyDbComparer EntitySchemaForeignKeyDbComparer
		{
			get => _entitySchemaForeignKeyDbComparer ?? (_entitySchemaForeignKeyDbComparer = CoreApiContainer.Resolve<IEntitySchemaForeignKeyDbComparer>());
			set => _entitySchemaForeignKeyDbComparer = value;
		}

		private IEntitySchemaIndexDbComparer _entitySchemaIndexDbComparer;
		internal IEntitySchemaIndexDbComparer EntitySchemaIndexDbComparer
		{
			get => _entitySchemaIndexDbComparer ?? (_entitySchemaIndexDbComparer = CoreApiContainer.Resolve<IEntitySchemaIndexDbComparer>());
			set => _entitySchemaIndexDbComparer = value;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Runs the engine-specific existence query, bound to the entity name and the database
		/// schema name. The returned reader depends on the caller's executor, so the caller
		/// disposes both.
		/// </summary>
		private static IDataReader GetTableExistsDataReader(string entitySchemaName, DBExecutor dbExecutor, UserConnection userConnection) {
			DBEngine dbEngine = userConnection.DBEngine;
			var query = new CustomQuery(userConnection, dbEngine.GetIsEntitySchemaExistSqlText())
			.InternalWithParameter("EntitySchemaName", entitySchemaName);
			userConnection.DBMetaScript.AddDBSchemaNameParameter(query);
			return query.InternalExecuteReader(dbExecutor);
		}

		private static IDataReader GetColumnsDataReader(string entitySchemaName, DBExecutor dbExecutor, UserConnection userConnection) {
			DBEngine dbEngine = userConnection.DBEngine;
			var query = new CustomQuery(userConnection, dbEngine.GetColumnListQuerySqlText())
						.InternalWithParameter("EntitySchemaName", entitySchemaName);
			userConnection.DBMetaScript.AddDBSchemaNameParameter(query);
			return query.InternalExecuteReader(dbExecutor);
		}

		private static IDataReader GetIndexesDataReader(string entitySchemaName, DBExecutor dbExecutor, UserConnection userConnection) {
			DBEngine dbEngine = userConnection.DBEngine;
			var query = new CustomQuery(userConnection, dbEngine.GetIndexesQuerySqlText())
			.InternalWithParameter("EntitySchemaName", entitySchemaName);
			userConnection.DBMetaScript.AddDBSchemaNameParameter(query);
			return query.InternalExecuteReader(dbExecutor);
		}

		/// <summary>
		/// Builds a map from each referencing column name to its referenced table and cascade flag.
		/// It opens and disposes its own connection. The map holds one foreign key per column.
		/// </summary>
		private static Dictionary<string, Tuple<string, bool>> GetForeignKeysDbStructure(string schemaName, UserConnection userConnection) {
			Dictionary<string, Tuple<string, bool>> foreignKeys = new Dictionary<string, Tuple<string, bool>>();
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				DBMetaScript dbMetaScript = userConnection.DBMetaScript;
				using (IDataReader reader = dbMetaScript.GetForeignKeysDataReader(executor, schemaName)) {
					while (reader.Read()) {
						string columnName = DBUtilities.GetColumnValue<string>(reader, "PARENT_COLUMN_NAME");
						// A second foreign-key row for the same column cannot fit in the map, so
						// it is reported as an invalid state instead of one key silently replacing
						// the other.
						if (foreignKeys.ContainsKey(columnName)) {
							throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.ColumnHasSeveralForeignKeys"),
								columnName, schemaName));
						}
						string referencedTableName = DBUtilities.GetColumnValue<string>(reader, "REFERENCED_TABLE_NAME");
						bool isCascade = dbMetaScript.GetIsForeignKeyCascade(reader);
						foreignKeys.Add(columnName, new Tuple<string, bool>(referencedTableName, isCascade));
					}
				}
			}
			return foreignKeys;
		}

		/// <summary>
		/// Groups index metadata rows by index name. For example, rows (IX_A, ColA) and (IX_A,
		/// ColB) become IX_A mapped to [ColA, ColB]. The uniqueness flag comes from the first row
		/// seen for each index.
		/// </summary>
		private static Dictionary<string, Tuple<List<string>, bool>> GetIndexesDbStructure(string schemaName, UserConnection userConnection) {
			Dictionary<string, Tuple<List<string>, bool>> indexes = new Dictionary<string, Tuple<List<string>, bool>>();
			using (DBExecutor executor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = GetIndexesDataReader(schemaName, executor, userConnection)) {
					DBMetaScript dbMetaScript = userConnection.DBMetaScript;
					while (reader.Read()) {
						string indexName = DBUtilities.GetColumnValue<string>(reader, "INDEX_NAME");
						string columnName = DBUtilities.GetColumnValue<string>(reader, "COLUMN_NAME");
						bool isUnique = dbMetaScript.GetIsIndexUnique(reader);
						if (!indexes.ContainsKey(indexName)) {
							Tuple<List<string>, bool> index = new Tuple<List<string>, bool>(new List<string> { columnName }, isUnique);
							indexes.Add(indexName, index);
						} else {
							indexes[indexName].Item1.Add(columnName);
						}
					}
				}
			}
			return indexes;
		}

		/// <summary>
		/// The table counts as present when the existence query returns at least one row; the row's
		/// values are not read.
		/// </summary>
		internal static bool GetTableExists(string tableName, UserConnection userConnection) {
			using (var executor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = GetTableExistsDataReader(tableName, executor, userConnection)) {
					return reader.Read();
				}
			}
		}

		/// <summary>
		/// Maps each column name to its database data type and default expression. Dictionary.Add
		/// throws if the metadata lists the same column name twice.
		/// </summary>
		internal static Dictionary<string, Tuple<DataValueType, string>> GetColumnsDbStructure(string schemaName, UserConnection userConnection) {
			Dictionary<string, Tuple<DataValueType, string>> columns = new Dictionary<string, Tuple<DataValueType, string>>();
			using (var executor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = GetColumnsDataReader(schemaName, executor, userConnection)) {
					while (reader.Read()) {
						string columnName = DBUtilities.GetColumnValue<string>(reader, "COLUMN_NAME");
						DataValueType dataValueType = userConnection.DBMetaScript.CreateDBDataValueType(reader);
						string defValue = DBUtilities.GetColumnValue<string>(reader, "DATA_DEFAULT");
						if (defValue != null) {
							// Trailing whitespace is trimmed so padded default text in the
							// metadata can still match in the default-value check below.
							defValue = defValue.TrimEnd();
						}
						columns.Add(columnName, new Tuple<DataValueType, string>(dataValueType, defValue));
					}
				}
			}
			return columns;
		}

		/// <summary>
		/// Fails fast on a column count difference; for example, five schema columns against six
		/// table columns returns false before any column is examined. Then each schema column must
		/// exist by its value name and have an equal data type. Finally the table's primary column
		/// must match the schema's.
		/// </summary>
		private static bool GetAreColumnsEqualToDbStructure(EntitySchema schema) {
			UserConnection userConnection = schema.SystemUserConnection;
			Dictionary<string, Tuple<DataValueType, string>> dbStructureColumns = GetColumnsDbStructure(schema.Name, userConnection);
			EntitySchemaColumnCollection columns = schema.Columns;
			if ((dbStructureColumns.Count != columns.Count)) {
				return false;
			}
			foreach (EntitySchemaColumn currentColumn in columns) {
				if (!dbStructureColumns.ContainsKey(currentColumn.ColumnValueName)) {
					return false;
				}
				Tuple<DataValueType, string> dbStructureColumn = dbStructureColumns[currentColumn.ColumnValueName];
				if (dbStructureColumn == null) {
					return false;
				}
				DataValueType dbStructureDataValueType = dbStructureColumn.Item1;
				DataValueType currentColumnDataValueType = currentColumn.DataValueType;
				if (!userConnection.DBMetaScript.GetIsDataValueTypeEquals(currentColumnDataValueType, dbStructureDataValueType)) {
					return false;
				}
				// Default values are compared only for columns that declare a default source. A
				// database default on a column without one is ignored.
				if (currentColumn.DefValue.Source != EntitySchemaColumnDefSource.None) {
					string dbStructureDefValue = dbStructureColumn.Item2;
					// GetColumnDefValue receives the database default as well as the column, and
					// its result must equal that default ignoring case.
					if (!string.Equals(userConnection.DBEngine.GetColumnDefValue(currentColumn, dbStructureDefValue), dbStructureDefValue, StringComparison.OrdinalIgnoreCase)) {
						return false;
					}
				}
			}
			string primaryColumnName = userConnection.DBMetaScript.GetPrimaryColumnName(schema.Name);
			if ((schema.PrimaryColumn.Name != primaryColumnName)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only lookup columns that are not weak references need a foreign key. Foreign keys in the
		/// database with no matching schema column are not checked here.
		/// </summary>
		private static bool GetAreForeignKeysEqualToDbStructure(EntitySchema schema) {
			UserConnection userConnection = schema.SystemUserConnection;
			Dictionary<string, Tuple<string, bool>> dbForeignKeys = GetForeignKeysDbStructure(schema.Name, userConnection);
			foreach (EntitySchemaColumn column in schema.Columns) {
				if (column.DataValueType.IsLookup && !column.IsWeakReference) {
					if (!dbForeignKeys.ContainsKey(column.ColumnValueName)) {
						return false;
					}
					Tuple<string, bool> dbForeignKey = dbForeignKeys[column.ColumnValueName];
					string referencedTableName = dbForeignKey.Item1;
					if (column.ReferenceSchema.Name != referencedTableName) {
						return false;
					}
					bool isCascade = dbForeignKey.Item2;
					if (column.IsCascade != isCascade) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Works in two passes over the same index metadata. The first pass covers columns flagged
		/// as indexed. The second covers the schema's declared indexes, matched by name. Database
		/// indexes that neither pass needs are ignored.
		/// </summary>
		private static bool GetAreIndexesEqualToDbStructure(EntitySchema schema) {
			UserConnection userConnection = schema.SystemUserConnection;
			Dictionary<string, Tuple<List<string>, bool>> dbIndexes = GetIndexesDbStructure(schema.Name, userConnection);
			foreach (EntitySchemaColumn column in schema.Columns) {
				if (!column.IsIndexed) {
					continue;
				}
				// An indexed column is satisfied by any single-column index on it, whatever that
				// index is named. A composite index that includes the column does not count.
				if (!dbIndexes.Any(index => index.Value.Item1.Count == 1 && index.Value.Item1.Contains(column.ColumnValueName))) {
					return false;
				}
			}
			foreach (EntitySchemaIndex index in schema.Indexes) {
				if (!dbIndexes.ContainsKey(index.Name)) {
					return false;
				}
				Tuple<List<string>, bool> dbIndex = dbIndexes[index.Name];
				bool isUnique = dbIndex.Item2;
				if (index.IsUnique != isUnique) {
					return false;
				}
				List<string> dbIndexColumns = dbIndex.Item1;
				// Equal counts plus the membership test below mean both sides hold the same
				// columns, assuming no duplicates. The column order inside the index is not
				// compared.
				if (index.Columns.Count != dbIndexColumns.Count) {
					return false;
				}
				foreach (EntitySchemaIndexColumn indexColumn in index.Columns) {
					if (!dbIndexColumns.Contains(indexColumn.Column.ColumnValueName)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Used when the global setting is on. Record-right schemas go to the whole-schema comparer
		/// only. Other schemas go through the column, foreign-key and index comparers in that
		/// order, and the first failure ends the check.
		/// </summary>
		private bool EqualsToDbStructure(EntitySchema schema) {
			if (schema.Kind == EntitySchemaKind.RecordRight) {
				return EntitySchemaDbComparer.EqualsToDbStructure(schema);
			}

			if (!EntitySchemaColumnDbComparer.EqualsToDbStructure(schema)) {
				return false;
			}

			if (!EntitySchemaForeignKeyDbComparer.EqualsToDbStructure(schema)) {
				return false;
			}

			if (!EntitySchemaIndexDbComparer.EqualsToDbStructure(schema)) {
				return false;
			}

			return true;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// The global setting is read on every call, so changing it affects the next comparison.
		/// </summary>
		public bool IsEqualToDbStructure(EntitySchema schema) {
			if (GlobalAppSettings.UseDbStructureReaderInComparer) {
				return EqualsToDbStructure(schema);
			}

			// Record-right schemas are compared only by table existence; their columns, keys and
			// indexes are not inspected.
			if (schema.Kind == EntitySchemaKind.RecordRight) {
				return GetTableExists(schema.Name, schema.SystemUserConnection);
			}

			// Each check below opens its own connection, so one call can open up to three.
			if (!GetAreColumnsEqualToDbStructure(schema)) {
				return false;
			}

			if (!GetAreForeignKeysEqualToDbStructure(schema)) {
				return false;
			}

			if (!GetAreIndexesEqualToDbStructure(schema)) {
				return false;
			}

			return true;
		}

		#endregion

	}
}
