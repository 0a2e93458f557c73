namespace DorraVex.Core.DB
{
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	#region Class: DbMetaCommentCacheStore

	/// <summary>
	/// Кэширует информацию о комментариях в БД
	/// </summary>
	/// <seealso cref="DorraVex.Core.DB.DbMetaInfoCacheStore" />
	/// <seealso cref="DorraVex.Core.DB.IDbMetaCommentCacheStore" />
	internal class DbMetaCommentCacheStore : DbMetaInfoCacheStore, IDbMetaCommentCacheStore
	{

		#region Class: MetaComment
		/// <summary>
		/// Base record for one cached database comment; SchemaName is the table name read from
		/// RELNAME and Comment is the raw description text.
		/// </summary>
		private class MetaComment
		{
			public string SchemaName { get; set; }
			public string Comment { get; set; }
		}
		#endregion

		#region Class: TableMetaComment
		/// <summary>
		/// Table-level comment; SchemaUId and SchemaKind are parsed from the description, so only
		/// descriptions carrying a valid UId tag are stored.
		/// </summary>
		private class TableMetaComment : MetaComment
		{
			public Guid SchemaUId { get; set; }
			public EntitySchemaKind SchemaKind { get; set; }
		}
		#endregion

		#region Class: ColumnMetaComment
		/// <summary>
		/// Column-level comment, keyed by table name plus column name; the description is stored as
		/// read, without parsing or filtering.
		/// </summary>
		private class ColumnMetaComment : MetaComment
		{
			public string ColumnName { get; set; }
		}
		#endregion

		#region Fields: Private

		/// <summary>
		/// Both lists only grow until ClearCache; repeated loads of the same table append
		/// duplicates, and every lookup returns the first match.
		/// </summary>
		private readonly List<TableMetaComment> _tableComments = new List<TableMetaComment>();
		private readonly List<ColumnMetaComment> _columnComments = new List<ColumnMetaComment>();

		#endregion

		#region Methods: Private

		/// <summary>
		/// Rows with an empty description, or whose description has no parseable UId, are skipped
		/// without error.
		/// </summary>
		private void ReadTableCommentsFromDb(string sqlText) {
			QueryExecutor.ExecuteReader(sqlText, new QueryParameterCollection(), (dataReader) =>
			{
				while (dataReader.Read()) {
					var description = dataReader.GetColumnValue<string>("DESCRIPTION");
					if (description.IsNullOrEmpty()) {
						continue;
					}
					// Singleline lets ".*" span line breaks, so the UId and the Kind tag may sit
					// on different lines; the UId must be wrapped in braces.
					var regExp = new Regex(@"TS\.EntitySchema\.UId={(?<schemaUId>.+?)}.*TS\.EntitySchema\.Kind=(?<schemaKind>.+?);",
						RegexOptions.IgnoreCase | RegexOptions.Singleline);
					Match match = regExp.Match(description);
					if (match.Success && Guid.TryParse(match.Groups["schemaUId"].Value, out Guid tableSchemaUId)) {
						// The result is ignored: an unknown kind leaves tableKind at the enum
						// default, so such a row is only found by lookups that pass that default
						// kind.
						Enum.TryParse(match.Groups["schemaKind"].Value, true, out EntitySchemaKind tableKind);
						var comment = new TableMetaComment {
							SchemaName = dataReader.GetColumnValue<string>("RELNAME"),
							SchemaUId = tableSchemaUId,
							SchemaKind = tableKind,
							Comment = description
						};
						_tableComments.Add(comment);
					}
				}
			});
		}

		/// <summary>
		/// Splits the names into batches of at most MaxElementsInFilterCount, one query each; e.g.
		/// 250 names with a limit of 100 give batches of 100, 100 and 50. A limit of zero or less
		/// sends everything in one query.
		/// </summary>
		private void InitializeTableCommentsByNames(IEnumerable<string> tableNames) {
			IEnumerable<IEnumerable<string>> chunks;
			if (DBEngine.MaxElementsInFilterCount <= 0) {
				chunks = new List<IEnumerable<string>>{ tableNames };
			} else {
				chunks = tableNames.SplitOnChunks(DBEngine.MaxElementsInFilterCount);
			}
			foreach (IEnumerable<string> chunk in chunks) {
				// DBEngine must be a DbCommentEngine here, otherwise the "as" cast yields null and
				// this call throws.
				string sqlText = (DBEngine as DbCommentEngine).GetReadTableCommentsByNamesSqlText(chunk);
				ReadTableCommentsFromDb(sqlText);
			}
		}

		/// <summary>
		/// Unlike the name-based load, all UIds go into a single query without batching.
		/// </summary>
		private void InitializeTableCommentsByUIds(IEnumerable<Guid> tableUIds) {
			string sqlText = (DBEngine as DbCommentEngine).GetReadTableCommentsByUIdsSqlText(tableUIds);
			ReadTableCommentsFromDb(sqlText);
		}

		/// <summary>
		/// Same batching rule as the table comments; every row is cached, including those with an
		/// empty description.
		/// </summary>
		private void InitializeColumnComments(IEnumerable<string> tableNames) {
			IEnumerable<IEnumerable<string>> chunks;
			if (DBEngine.MaxElementsInFilterCount <= 0) {
				chunks = new List<IEnumerable<string>>{ tableNames };
			} else {
				chunks = tableNames.SplitOnChunks(DBEngine.MaxElementsInFilterCount);
			}
			foreach (IEnumerable<string> chunk in chunks) {
				string sqlText = (DBEngine as DbCommentEngine).GetReadColumnCommentsByNamesSqlText(chunk);
				QueryExecutor.ExecuteReader(sqlText, new QueryParameterCollection(), (dataReader) =>
				{
					// Column comments are stored unfiltered, so the lookups below rely on the tag
					// text inside Comment to tell indexes, constraints and columns apart.
					while (dataReader.Read()) {
						var comment = new ColumnMetaComment {
							SchemaName = dataReader.GetColumnValue<string>("RELNAME"),
							ColumnName = dataReader.GetColumnValue<string>("COLUMN_NAME"),
							Comment = dataReader.GetColumnValue<string>("DESCRIPTION")
						};
						_columnComments.Add(comment);
					}
				});
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Очищает кэш
		/// </summary>
		protected override void ClearCache() {
			_tableComments.Clear();
			_columnComments.Clear();
		}

		/// <summary>
		/// Загружает информацию о таблицах с известными именами
		/// </summary>
		/// <param name="schemaNames">Массив имен схем</param>
		protected override void InitializeCacheByTableNames(IEnumerable<string> schemaNames) {
			// Table comments are read before column comments; both use the same name list.
			InitializeTableCommentsByNames(schemaNames);
			InitializeColumnComments(schemaNames);
		}

		/// <summary>
		/// Загружает информацию о таблицах с известными идентификаторами
		/// </summary>
		/// <param name="schemaUIds">Массив UId идентификаторов схем</param>
		protected override void InitializeCacheByTableUIds(IEnumerable<Guid> schemaUIds) {
			// Column comments can only be loaded by table name, so the names are first recovered
			// from the table comments just read.
			InitializeTableCommentsByUIds(schemaUIds);
			var tableNames = new List<string>();
			foreach (Guid schemaUId in schemaUIds) {
				// Matches the UId as a hyphenated substring ("D" format, e.g. 1A2B...-...),
				// ignoring case, as the regex above does. This scans the
				// whole cache, including tables loaded earlier.
				tableNames.AddRange(_tableComments
					.Where(tableComment => tableComment.Comment.ContainsIgnoreCase(schemaUId.ToString("D")))
					.Select(tableComment => tableComment.SchemaName));
			}
			// Skips the column query when no table matched, so no query is built from an empty
			// name list.
			if (tableNames.Count() > 0) {
				InitializeColumnComments(tableNames);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает комментарий к таблице из кэша по UId схемы
		/// </summary>
		/// <param name="tableUId">UId схемы</param>
		/// <param name="kind">Тип схемы</param>
		/// <returns>Комментарий</returns>
		public string GetTableCommentByUId(Guid tableUId, EntitySchemaKind kind) {
			// Both UId and kind must match; the first cached entry wins.
			return _tableComments
				.Where(tableComment => tableComment.SchemaUId == tableUId && tableComment.SchemaKind == kind)
				.Select(tableComment => tableComment.Comment)
				.FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к таблице из кэша по имени схемы
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="entitySchemaKind">Тип схемы</param>
		/// <returns>Комментарий</returns>
		public string GetTableCommentByName(string tableName, EntitySchemaKind entitySchemaKind) {
			return _tableComments
				.Where(tableComment => tableComment.SchemaName == tableName && tableComment.SchemaKind == entitySchemaKind)
				.Select(tableComment => tableComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к колонке из кэша по UId колонки
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="columnUId">UId колонки</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetColumnCommentByUId(string tableName, Guid columnUId, ActionType actionType) {
			// Tags are matched as case-insensitive substrings: "=Column;" and the UId in "D"
			// format anywhere in the text, without braces.
			return _columnComments
				.Where(columnComment => columnComment.SchemaName == tableName
						&& columnComment.Comment.ContainsIgnoreCase($"={actionType};")
						&& columnComment.Comment.ContainsIgnoreCase($"{columnUId}"))
				.Select(columnComment => columnComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к колонке из кэша по имени схемы
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="columnName">Колонка</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetColumnCommentByName(string tableName, string columnName, ActionType actionType) {
			return _columnComments
				.Where(columnComment => columnComment.SchemaName == tableName
					&& columnComment.ColumnName == columnName
					&& columnComment.Comment.ContainsIgnoreCase($"={actionType};"))
				.Select(columnComment => columnComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к индексу из кэша по имени схемы
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="columnName">Колонка</param>
		/// <param name="indexUId">Индекс</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetColumnIndexCommentByUId(string tableName, string columnName, Guid indexUId, ActionType actionType) {
			// The index UId must appear as "={uid};" including braces, which is narrower than the
			// bare-UId check used for columns.
			return _columnComments
				.Where(columnComment => columnComment.SchemaName == tableName
					&& columnComment.ColumnName == columnName
					&& columnComment.Comment.ContainsIgnoreCase($"={actionType};")
					&& columnComment.Comment.ContainsIgnoreCase($"={{{indexUId}}};"))
				.Select(columnComment => columnComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к индексу из кэша по имени схемы
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="indexName">Индекс</param>
		/// <param name="columnName">Колонка</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetColumnIndexCommentByName(string tableName, string columnName, string indexName, ActionType actionType) {
			// Matches the name as "=name;", so a name that is a suffix of another tagged value can
			// also match.
			return _columnComments
				.Where(columnComment => columnComment.SchemaName == tableName
					&& columnComment.ColumnName == columnName
					&& columnComment.Comment.ContainsIgnoreCase($"={actionType};")
					&& columnComment.Comment.ContainsIgnoreCase($"={indexName};"))
				.Select(columnComment => columnComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к составному индексу из кэша по UId индекса
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="indexUId">Uid индекса</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetIndexCommentByUId(string tableName, Guid indexUId, ActionType actionType) {
			// Composite indexes are looked up among the table comments, not the column comments.
			return _tableComments
				.Where(tableComment => tableComment.SchemaName == tableName
					&& tableComment.Comment.ContainsIgnoreCase($"={actionType};")
					&& tableComment.Comment.ContainsIgnoreCase($"={{{indexUId}}};"))
				.Select(tableComment => tableComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к составному индексу из кэша по имени индекса
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="indexName">Имя индекса</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetIndexCommentByName(string tableName, string indexName, ActionType actionType) {
			return _tableComments
				.Where(tableComment => tableComment.SchemaName == tableName
					&& tableComment.Comment.ContainsIgnoreCase($"={actionType};")
					&& tableComment.Comment.ContainsIgnoreCase($"={indexName};"))
				.Select(tableComment => tableComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к ограничению из кэша по UId колонки
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="columnName">Колонка</param>
		/// <param name="columnUId">UId колонки</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetConstraintCommentByUId(string tableName, string columnName, Guid columnUId, ActionType actionType) {
			// Same shape as the index lookup; the column UId must appear braced as "={uid};".
			return _columnComments
				.Where(columnComment => columnComment.SchemaName == tableName
					&& columnComment.ColumnName == columnName
					&& columnComment.Comment.ContainsIgnoreCase($"={actionType};")
					&& columnComment.Comment.ContainsIgnoreCase($"={{{columnUId}}};"))
				.Select(columnComment => columnComment.Comment).FirstOrDefault();
		}

		/// <summary>
		/// Возвращает комментарий к ограничению из кэша по имени схемы
		/// </summary>
		/// <param name="tableName">Имя схемы</param>
		/// <param name="constraintName">Ограничение</param>
		/// <param name="columnName">Колонка</param>
		/// <param name="actionType">Тип действия</param>
		/// <returns>Комментарий</returns>
		public string GetConstraintCommentByName(string tableName, string columnName, string constraintName,
				ActionType actionType) {
			return _columnComments
				.Where(columnComment => columnComment.SchemaName == tableName
					&& columnComment.ColumnName == columnName
					&& columnComment.Comment.ContainsIgnoreCase($"={actionType};")
					&& columnComment.Comment.ContainsIgnoreCase($"={constraintName};"))
				.Select(columnComment => columnComment.Comment).FirstOrDefault();
		}

		#endregion

		#region Constructors: Public

		/// <exclude />
		public DbMetaCommentCacheStore() {
		}

		#endregion
	}

	#endregion

}
