/*
 * Caches extended metadata properties of tables, columns, indexes and constraints, and answers
 * lookups by UId or by name from memory. Initialize in the base class clears the four lists and
 * then calls InitializeCacheByTableNames. That method runs one query for tables and one per
 * element kind, each built by DBEngine for the given table names. Each reader callback folds
 * consecutive rows that share a table (and element) into one entry holding all of its property
 * name/value pairs, and picks out the UId and, for tables, the schema kind. Lookups return the
 * first matching entry's properties or a new empty collection.
 */
namespace DorraVex.Core.DB
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DorraVex.Common;
    using DorraVex.Core.Entities;

    #region Class: DbMetaPropertyCacheStore

    /// <summary>
    /// Кэш метаданных базы данных по комментариям разных данных.
    /// </summary>
    internal class DbMetaPropertyCacheStore : DbMetaInfoCacheStore, IDbMetaPropertyCacheStore
    {
        #region Constansts: Private

        /// <summary>
        /// Properties whose values are parsed while reading: UId values become Guids and the kind
        /// value becomes an EntitySchemaKind.
        /// </summary>
        private const string SchemaUIdMetaPropertyName = "TS.EntitySchema.UId";
        private const string SchemaKindMetaPropertyName = "TS.EntitySchema.Kind";
        private const string ColumnUIdMetaPropertyName = "TS.EntitySchemaColumn.UId";
        private const string IndexUIdMetaPropertyName = "TS.EntitySchemaIndex.UId";

        #endregion

        #region Fields: Private

        /// <summary>
        /// Each list holds one entry per run of rows read; they are filled only during
        /// initialization and emptied by ClearCache.
        /// </summary>
        private readonly List<DbTableMetaInfo> _tablesInfo = new List<DbTableMetaInfo>();
        private readonly List<DbTableElementMetaInfo> _columnsInfo = new List<DbTableElementMetaInfo>();
        private readonly List<DbTableElementMetaInfo> _indexesInfo = new List<DbTableElementMetaInfo>();
        private readonly List<DbTableElementMetaInfo> _constraintsInfo = new List<DbTableElementMetaInfo>();


        #endregion

        #region Nested classes

        /// <summary>
        /// Cached metadata for one database object: the table it belongs to, the UId taken from its
        /// UId property (Guid.Empty when that property is absent), and all of its properties.
        /// </summary>
        private class DbMetaInfo
        {
            #region Properties: Public

            public string SchemaName { get; set; }

            public Guid UId { get; set; }

            public readonly DBMetaPropertyCollection MetaProperties = new DBMetaPropertyCollection();

            #endregion
        }

        private class DbTableMetaInfo : DbMetaInfo
        {
            #region Properties: Public

            /// <summary>
            /// Parsed from the kind property; it stays at the enum default when the table has none,
            /// and that value decides which kind lookups match it.
            /// </summary>
            public EntitySchemaKind Kind { get; set; }

            #endregion
        }

        private class DbTableElementMetaInfo : DbMetaInfo
        {
            #region Properties: Public

            public string ElementName { get; set; }

            #endregion
        }

        #endregion

        #region Methods: Private

        private void InitializeTableMetaProperties(IEnumerable<string> tableNames) {
            var sqlText = DBEngine.GetReadTableMetaPropertiesSqlText(tableNames);
            QueryExecutor.ExecuteReader(sqlText, new QueryParameterCollection(), dataReader => {
                var tableMetaInfo = new DbTableMetaInfo();
                while (dataReader.Read()) {
                    var tableName = dataReader.GetColumnValue<string>("TableName");
                    // Rows are grouped only while they are consecutive, so the query must return
                    // rows ordered by table; a table that appears in two separate runs yields two
                    // entries, and lookups see only the first.
                    if (tableMetaInfo.SchemaName != tableName) {
                        _tablesInfo.Add(tableMetaInfo);
                        tableMetaInfo = new DbTableMetaInfo {
							SchemaName = tableName
						};
                    }
                    var metaPropertyName = dataReader.GetColumnValue<string>("ExtendedPropertyName");
                    var metaPropertyValue = dataReader.GetColumnValue<string>("ExtendedPropertyValue");
                    tableMetaInfo.MetaProperties.Add(metaPropertyName, metaPropertyValue);

                    // The name match ignores case; a value that is not a valid Guid string makes
                    // the Guid constructor throw and aborts the read.
                    if (string.Equals(metaPropertyName, SchemaUIdMetaPropertyName, StringComparison.OrdinalIgnoreCase)) {
                        tableMetaInfo.UId = new Guid(metaPropertyValue);
                    }
                    if (string.Equals(metaPropertyName, SchemaKindMetaPropertyName, StringComparison.OrdinalIgnoreCase)) {
                        // Enum.Parse is case-sensitive here and throws on a value that names no
                        // EntitySchemaKind member.
                        tableMetaInfo.Kind = (EntitySchemaKind)Enum.Parse(typeof(EntitySchemaKind), metaPropertyValue);
                    }
                }
                // Adds the last group, which has no following row with a different name to close
                // it.
                _tablesInfo.Add(tableMetaInfo);
            });
        }

        /// <summary>
        /// Shared reader for columns, indexes and constraints. Rows are grouped by the pair of
        /// TableName and ElementName, and uidPropertyName chooses which property supplies the
        /// entry's UId.
        /// </summary>
        private void ReadElementMetaProperties(string sqlText, string uidPropertyName,
            List<DbTableElementMetaInfo> elements) {
            QueryExecutor.ExecuteReader(sqlText, new QueryParameterCollection(), dataReader => {
                var tableElementMetaInfo = new DbTableElementMetaInfo();
                while (dataReader.Read()) {
                    var tableName = dataReader.GetColumnValue<string>("TableName");
                    var elementName = dataReader.GetColumnValue<string>("ElementName");
                    // A change in either name starts a new entry, so rows must be ordered by both;
                    // for example, T/A, T/A, T/B gives one entry for A and one for B.
                    if (tableElementMetaInfo.SchemaName != tableName || tableElementMetaInfo.ElementName != elementName) {
                        elements.Add(tableElementMetaInfo);
                        tableElementMetaInfo = new DbTableElementMetaInfo {
							SchemaName = tableName,
							ElementName = elementName
						};
                    }
                    var metaPropertyName = dataReader.GetColumnValue<string>("ExtendedPropertyName");
                    var metaPropertyValue = dataReader.GetColumnValue<string>("ExtendedPropertyValue");
                    tableElementMetaInfo.MetaProperties.Add(metaPropertyName, metaPropertyValue);

                    if (string.Equals(metaPropertyName, uidPropertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        tableElementMetaInfo.UId = new Guid(metaPropertyValue);
                    }
                }
                // Flushes the final element group after the reader is exhausted.
                elements.Add(tableElementMetaInfo);
            });
        }

        #endregion

        #region Methods: Protected

        protected override void ClearCache() {
            _tablesInfo.Clear();
            _columnsInfo.Clear();
            _indexesInfo.Clear();
            _constraintsInfo.Clear();
        }

        /// <summary>
        /// The same table names drive all four queries, so tables and their elements are cached for
        /// the same set.
        /// </summary>
        protected override void InitializeCacheByTableNames(IEnumerable<string> schemaNames) {
            InitializeTableMetaProperties(schemaNames);
            ReadElementMetaProperties(DBEngine.GetReadColumnMetaPropertiesSqlText(schemaNames),
                ColumnUIdMetaPropertyName, _columnsInfo);
            ReadElementMetaProperties(DBEngine.GetReadIndexMetaPropertiesSqlText(schemaNames),
                IndexUIdMetaPropertyName, _indexesInfo);
            // Constraints take their UId from the column UId property, which is why constraint
            // lookups match on a column UId.
            ReadElementMetaProperties(DBEngine.GetReadConstraintMetaPropertiesSqlText(schemaNames), ColumnUIdMetaPropertyName, _constraintsInfo);
        }

        /// <summary>
        /// Calling Initialize with schema UIds on this store therefore throws after the base class
        /// has already cleared the cache.
        /// </summary>
        protected override void InitializeCacheByTableUIds(IEnumerable<Guid> schemaUIds) {
            throw new NotSupportedException();
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Both UId and kind must match. A hit returns the cached collection itself, while a miss
        /// returns a fresh empty one.
        /// </summary>
        public DBMetaPropertyCollection GetTableMetaPropertiesByUId(Guid tableUId, EntitySchemaKind kind) {
            return _tablesInfo.Where(tableInfo => tableInfo.UId == tableUId && tableInfo.Kind == kind).Select(tableComment => tableComment.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        /// <summary>
        /// The table name comparison here is ordinal and case-sensitive, unlike the property-name
        /// checks used while reading.
        /// </summary>
        public DBMetaPropertyCollection GetTableMetaPropertiesByName(string tableName, EntitySchemaKind kind) {
            return _tablesInfo.Where(tableInfo => tableInfo.SchemaName == tableName && tableInfo.Kind == kind).Select(tableInfo => tableInfo.MetaProperties)
                    .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        public DBMetaPropertyCollection GetColumnMetaPropertiesByUId(string tableName, Guid columnUId) {
            return _columnsInfo.Where(columnInfo => columnInfo.SchemaName == tableName && columnInfo.UId == columnUId).Select(columnInfo => columnInfo.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        public DBMetaPropertyCollection GetColumnMetaPropertiesByName(string tableName, string columnName) {
            return _columnsInfo.Where(columnInfo => columnInfo.SchemaName == tableName && columnInfo.ElementName == columnName).Select(columnInfo => columnInfo.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        public DBMetaPropertyCollection GetIndexMetaPropertiesByUId(string tableName, Guid indexUId) {
            return _indexesInfo.Where(indexInfo => indexInfo.SchemaName == tableName && indexInfo.UId == indexUId).Select(indexInfo => indexInfo.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        public DBMetaPropertyCollection GetIndexMetaPropertiesByName(string tableName, string indexName) {
            return _indexesInfo.Where(indexInfo => indexInfo.SchemaName == tableName && indexInfo.ElementName == indexName).Select(indexInfo => indexInfo.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        /// <summary>
        /// An entry matches when its table is equal, its element name starts with constraintPrefix
        /// ignoring case, and its UId equals the column UId; for example, prefix PK matches an
        /// element named PK_Contact for that column.
        /// </summary>
        public DBMetaPropertyCollection GetConstraintMetaPropertiesByUId(string tableName, string constraintPrefix, Guid columnUId)
        {
            return _constraintsInfo.Where(constraintInfo => constraintInfo.SchemaName == tableName
                && constraintInfo.ElementName.StartsWith(constraintPrefix, StringComparison.OrdinalIgnoreCase) && constraintInfo.UId == columnUId).Select(constraintInfo => constraintInfo.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        /// <summary>
        /// Requires an exact, case-sensitive match on both the table name and the constraint name;
        /// the first match wins.
        /// </summary>
        public DBMetaPropertyCollection GetConstraintMetaPropertiesByName(string tableName, string constraintName)
        {
            return _constraintsInfo.Where(constraintInfo => constraintInfo.SchemaName == tableName && constraintInfo.ElementName == constraintName).Select(constraintInfo => constraintInfo.MetaProperties)
                .FirstOrDefault() ?? new DBMetaPropertyCollection();
        }

        #endregion
    }

    #endregion
}
