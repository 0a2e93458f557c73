using System;
using System.Collections.Generic;
using System.Data;
using DorraVex.Common;

namespace DorraVex.Core.DB.DbStructureReader
{
	using System.Linq;
	
	
	/// <summary>
	/// Читает структуру таблиц в БД.
	/// </summary>
	internal class DbStructureReader : IDbStructureReader
	{
		#region Fields: Private

		/// <summary>
		/// The engine supplies the SQL text for every structure query, so the same reader works
		/// across database dialects.
		/// </summary>
		private readonly IDbStructureEngine _dbStructureEngine;

		/// <summary>
		/// Created lazily by QueryExecutor; do not read this field directly, it stays null until
		/// the property is first used.
		/// </summary>
		private IQueryExecutor _queryExecutor;

		#endregion

		#region Constructors: Public

		public DbStructureReader(UserConnection userConnection, IDbStructureEngine dbStructureEngine) {
			UserConnection = userConnection;
			_dbStructureEngine = dbStructureEngine;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		protected UserConnection UserConnection {
			get;
			set;
		}
		
		internal IQueryExecutor QueryExecutor
		{
			// Lazy creation on first use; not synchronized, so two threads racing here may each
			// build an executor.
			get => _queryExecutor ?? (_queryExecutor = new QueryExecutor(UserConnection));
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Проверяет является ли value пустой строкой.
		/// </summary>
		/// <param name="value"> значение для проверки. </param>
		/// <param name="name"> имя аргумента для проверки. </param>
		/// <exception cref="ArgumentNullOrEmptyException"></exception>
		protected void CheckIsArgumentNullOrEmpty(string value, string name) {
			if (string.IsNullOrEmpty(value)) {
				throw new ArgumentNullOrEmptyException(name);
			}
		}

		/// <summary>
		/// Выполняет запрос данных об индексе, ищет требуемый индекс через dataReader и
		/// обрабатывает данные через метод readAction.
		/// </summary>
		/// <param name="tableName"> имя таблицы. </param>
		/// <param name="indexName"> Имя индекса. </param>
		/// <param name="readAction"> метод для обработки данных полученных через dataReader. </param>
		protected void GetIndexDataReader(string tableName, string indexName, Action<IDataReader> readAction) {
			// Both names are required because the query filters by table and index together.
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			CheckIsArgumentNullOrEmpty(indexName, "indexName");
			CustomQuery query = new CustomQuery(UserConnection, _dbStructureEngine.GetIndexQuerySqlText())
				.InternalWithParameter("EntitySchemaName", tableName)
				.InternalWithParameter("IndexName", indexName);
			// The callback gets the reader unadvanced; it must call Read itself and sees at most
			// the rows it asks for.
			QueryExecutor.ExecuteReaderForCustomQuery(query, readAction);
		}

		/// <summary>
		/// Выполняет запрос данных об индексах, затем пробегает по всем записям через dataReader
		/// и обрабатывает данные через метод readAction.
		/// </summary>
		/// <param name="tableName"> имя таблицы. </param>
		/// <param name="readAction"> метод для обработки данных полученных через dataReader. </param>
		protected void ExecuteIndexesDataReader(string tableName, Action<IDataReader> readAction) {
			// Unlike the other helpers this one does not validate tableName itself; its public
			// caller does.
			CustomQuery query = new CustomQuery(UserConnection, _dbStructureEngine.GetIndexesQuerySqlText())
				.InternalWithParameter("EntitySchemaName", tableName);
			// Wraps the callback in a loop so readAction runs once per row and never calls Read.
			QueryExecutor.ExecuteReaderForCustomQuery(query, dataReader => {
				while (dataReader.Read()) {
					readAction.Invoke(dataReader);
				}
			});
		}

		/// <summary>
		/// Выполняет запрос данных об первичном ключе, затем ищет первичный ключ через dataReader
		/// и обрабатывает данные через метод readAction.
		/// </summary>
		/// <param name="tableName"> имя таблицы. </param>
		/// <param name="readAction"> метод для обработки данных полученных через dataReader. </param>
		protected void GetPrimaryKeyDataReader(string tableName, Action<IDataReader> readAction) {
			// No argument check here either; GetTablePrimaryKey validates before calling.
			CustomQuery query = new CustomQuery(UserConnection, _dbStructureEngine.GetPrimaryKeyQuerySqlText())
				.InternalWithParameter("EntitySchemaName", tableName);
			QueryExecutor.ExecuteReaderForCustomQuery(query, readAction);
		}

		/// <summary>
		/// Выполняет запрос данных об внешних ключах, затем пробегает по всем записям через dataReader
		/// и обрабатывает данные через метод readAction.
		/// </summary>
		/// <param name="tableName"> имя таблицы. </param>
		/// <param name="readAction"> метод для обработки данных полученных через dataReader. </param>
		protected void ExecuteForeignKeysDataReader(string tableName, Action<IDataReader> readAction) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			CustomQuery query = new CustomQuery(UserConnection, _dbStructureEngine.GetForeignKeysQuerySqlText())
				.InternalWithParameter("EntitySchemaName", tableName);
			QueryExecutor.ExecuteReaderForCustomQuery(query, dataReader => {
				while (dataReader.Read()) {
					readAction.Invoke(dataReader);
				}
			});
		}

		/// <summary>
		/// Выполняет запрос данных о столбцах, затем пробегает по всем записям через dataReader
		/// и обрабатывает данные через метод readAction.
		/// </summary>
		/// <param name="tableName"> имя таблицы. </param>
		/// <param name="needGetConstraintType"> требуется ли получать информацию о типе ограничиния (constraint). </param>
		/// <param name="readAction"> метод для обработки данных полученных через dataReader. </param>
		protected void ExecuteColumnsDataReader(string tableName, bool needGetConstraintType, Action<IDataReader> readAction) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			// The flag changes the SQL text itself, so constraint columns exist in the result only
			// when it is true.
			var columnsQuerySqlText = _dbStructureEngine.GetColumnsQuerySqlText(needGetConstraintType);
			CustomQuery query = new CustomQuery(UserConnection, columnsQuerySqlText)
				.InternalWithParameter("EntitySchemaName", tableName);
			QueryExecutor.ExecuteReaderForCustomQuery(query, (IDataReader dataReader) => {
				while (dataReader.Read()) {
					readAction.Invoke(dataReader);
				}
			});
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Проверяет наличие таблицы в БД.
		/// </summary>
		/// <param name="tableName"> Имя таблицы. </param>
		public bool IsTableExist(string tableName) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			var isEntitySchemaExistSqlText = _dbStructureEngine.GetIsEntitySchemaExistSqlText();
			CustomQuery query = new CustomQuery(UserConnection, isEntitySchemaExistSqlText)
				.InternalWithParameter("EntitySchemaName", tableName);
			bool isEntitySchemaExist = false;
			// Existence means the query returned at least one row; the row content is not
			// inspected.
			QueryExecutor.ExecuteReaderForCustomQuery(query, dataReader => isEntitySchemaExist = dataReader.Read());
			return isEntitySchemaExist;
		}

		/// <summary>
		/// Проверяет наличие индекса в БД.
		/// </summary>
		/// <param name="tableName"> имя таблицы. </param>
		/// <param name="indexName"> Имя индекса. </param>
		public bool IsIndexExist(string tableName, string indexName) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			CheckIsArgumentNullOrEmpty(indexName, "indexName");
			bool isIndexExist = false;
			GetIndexDataReader(tableName, indexName, dataReader => {
				// No row means no such index, and the result stays false.
				if (!dataReader.Read()) {
					return;
				}
				var dbRecordReader = new DbIndexDataReader(dataReader, _dbStructureEngine);
				string readIndexName = dbRecordReader.GetIndexName();
				// Compared ignoring case because databases may report the name in a different case
				// than requested, e.g. "IX_A" matches "ix_a".
				isIndexExist = string.Equals(indexName, readIndexName, StringComparison.OrdinalIgnoreCase);
			});
			return isIndexExist;
		}

		/// <summary>
		/// Возвращает список Dto индексов таблицы в БД.
		/// </summary>
		/// <param name="tableName"> Имя таблицы. </param>
		public IList<DbIndexDto> GetTableIndexes(string tableName) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			List<DbIndexDto> indexDtos = new List<DbIndexDto>();
			// The query yields one row per indexed column, so rows of one index are grouped into a
			// single DTO by name.
			ExecuteIndexesDataReader(tableName, dataReader => {
				
				var dbRecordReader = new DbIndexDataReader(dataReader, _dbStructureEngine);
				string indexName = dbRecordReader.GetIndexName();
				// Linear search per row; the grouping relies on exact, case-sensitive name
				// equality.
				DbIndexDto indexDto = indexDtos.FirstOrDefault(x => x.IndexName == indexName);
				if (indexDto == null) {
					// Clustered and unique flags are taken from the first row of each index only.
					indexDto = new DbIndexDto {
						IndexName = indexName,
						IsClustered = dbRecordReader.GetIsClustered(UserConnection.DBTypeConverter.DBValueToBool),
						IsUnique = dbRecordReader.GetIsUnique(UserConnection.DBTypeConverter.DBValueToBool)
					};
					indexDtos.Add(indexDto);
				}
				// Columns are appended in row order, so the DTO keeps the order the query returns.
				indexDto.Columns.Add(new DbColumnDto {
					ColumnName = dbRecordReader.GetColumnName(),
					IsDescending = dbRecordReader.GetIsDescending(UserConnection.DBTypeConverter.DBValueToBool)
				});
			});
			return indexDtos;
		}

		/// <summary>
		/// Возвращает Dto первичного ключа для таблицы в БД.
		/// </summary>
		/// <param name="tableName"> Имя таблицы. </param>
		public DbPrimaryKeyDto GetTablePrimaryKey(string tableName) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			// Stays null when the table has no primary key; callers must handle a null result.
			DbPrimaryKeyDto primaryKeyDto = null;
			GetPrimaryKeyDataReader(tableName, dataReader => {
				// Only the first row is read, so only one key column is captured even for a
				// composite key.
				if (!dataReader.Read()) {
					return;
				}
				var dbRecordReader = new DbPrimaryKeyDataReader(dataReader, _dbStructureEngine);
				primaryKeyDto = new DbPrimaryKeyDto {
					ColumnName = dbRecordReader.GetColumnName(),
					ConstraintName = dbRecordReader.GetConstraintName(),
				};
			});
			return primaryKeyDto;
		}

		/// <summary>
		/// Возвращает Dto внешних ключей таблицы в БД.
		/// </summary>
		/// <param name="tableName"> Имя таблицы. </param>
		public IList<DbForeignKeyDto> GetTableForeignKeys(string tableName) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			var foreignKeyDtos = new List<DbForeignKeyDto>();
			ExecuteForeignKeysDataReader(tableName, dataReader => {
				var dbRecordReader = new DbForeignKeyDataReader(dataReader, _dbStructureEngine);
				var foreignKeyDto = new DbForeignKeyDto {
					ParentColumnName = dbRecordReader.GetParentColumnName(),
					ReferencedTableName = dbRecordReader.GetReferencedTableName(),
					IsCascade = dbRecordReader.GetIsCascade(UserConnection.DBTypeConverter.DBValueToBool)
				};
				foreignKeyDtos.Add(foreignKeyDto);
			});
			return foreignKeyDtos;
		}

		/// <summary>
		/// Возвращает Dto столбцов таблицы в БД.
		/// </summary>
		/// <param name="tableName"> Имя таблицы. </param>
		public IList<DbColumnDto> GetTableColumns(string tableName) {
			// Constraint details are skipped by default to use the lighter query.
			return GetTableColumns(tableName, false);
		}

		/// <summary>
		/// Возвращает Dto столбцов таблицы в БД.
		/// </summary>
		/// <param name="tableName"> Имя таблицы. </param>
		/// <param name="needGetConstraintType"> требуется ли получать информацию о типе ограничиния (constraint). </param>
		public virtual IList<DbColumnDto> GetTableColumns(string tableName, bool needGetConstraintType) {
			CheckIsArgumentNullOrEmpty(tableName, "tableName");
			var columnDtos = new List<DbColumnDto>();
			// Resolved once outside the loop instead of per row.
			Func<object, bool> converterToBoolFunc = UserConnection.DBTypeConverter.DBValueToBool;
			ExecuteColumnsDataReader(tableName, needGetConstraintType, dataReader => {
				var columnDataReader = new DbColumnDataReader(dataReader, _dbStructureEngine);
				var columnDto = new DbColumnDto {
					ColumnName = columnDataReader.GetColumnName(),
					DataDefaultValue = columnDataReader.GetDataDefaultValue(),
					DataTypeName = columnDataReader.GetDataTypeName(),
					CharactersMaxLength = columnDataReader.GetCharactersMaximumLength(),
					NumericPrecision = columnDataReader.GetNumericPrecision(),
					NumericScale = columnDataReader.GetNumericScale(),
					IsNullable = columnDataReader.GetIsNullableColumn(converterToBoolFunc),
					IsCharLengthSemantics = columnDataReader.GetIsCharLengthSemantics(converterToBoolFunc)
				};
				if (needGetConstraintType) {
					// Constraint columns are read only when requested, since the lighter query
					// does not return them.
					columnDto.ConstraintType = columnDataReader.GetConstraintType();
					// Clustering is meaningful only for a column that has a constraint, so it is
					// left unset otherwise.
					if (columnDto.ConstraintType != null) {
						columnDto.IsConstraintClustered = columnDataReader.GetIsConstraintClustered(converterToBoolFunc);
					}
				}
				columnDtos.Add(columnDto);
			});
			return columnDtos;
		}

		#endregion
	}
}
