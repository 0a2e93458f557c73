/*
 * Stores serialized list items for processes in the SysPrcCollectionStore table, one row per item,
 * keyed by process, parameter path, context and index, with the item held as JSON in a binary
 * column. The four parameterized queries are built on first use and then reused. Each public
 * method fetches a query's parameters, fills them by name, runs the query on a new executor from
 * the factory and disposes that executor afterwards. Items are written singly or in batches of
 * ChunkSize rows, read back singly or ordered by index, and removed for a whole process at once.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Store;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;

	/// <summary>
	/// Провайдер доступа к хранилищу списка объектов.
	/// </summary>
	internal class CollectionStoreDBProvider : ICollectionStoreDBProvider
	{
		/// <summary>
		/// Размер элемента вставляемой в коллекцию, в БД.
		/// </summary>
		private int ChunkSize { get; } = 400;

		/// <summary>
		/// Название хранилища.
		/// </summary>
		private const string StorageName = "SysPrcCollectionStore";

		/// <summary>
		/// Название колонки со значением.
		/// </summary>
		private const string ValueColumnName = "Value";

		/// <summary>
		/// Название колонки с Id процесса.
		/// </summary>
		private const string ProcessIdColumnName = "ProcessId";

		/// <summary>
		/// Название колонки с путем к полю.
		/// </summary>
		private const string ParameterPathColumnName = "ParameterPath";

		/// <summary>
		/// Название колонки с контекстом.
		/// </summary>
		private const string ContextIdColumnName = "ContextId";

		/// <summary>
		/// Название колонки с индексом.
		/// </summary>
		private const string IndexColumnName = "Index";

		/// <summary>
		/// Type names given to each QueryParameter when a query is built.
		/// </summary>
		private const string TextTypeName = "Text";
		private const string GuidTypeName = "Guid";
		private const string IntegerTypeName = "Integer";
		private const string BinaryTypeName = "Binary";

		private readonly SystemUserConnection _systemUserConnection;
		private readonly DBExecutorFactory _dbExecutorFactory;
		/// <summary>
		/// Each query is built by the first call that needs it rather than in the constructor, and
		/// later calls reuse the same cached query.
		/// </summary>
		private readonly Lazy<CachedQuery> _getCollectionItemQuery;
		private readonly Lazy<CachedQuery> _getCollectionQuery;
		private readonly Lazy<CachedQuery> _addCollectionItemQuery;
		private readonly Lazy<CachedQuery> _deleteCollectionQuery;

		internal CollectionStoreDBProvider(SystemUserConnection systemUserConnection
				, DBExecutorFactory dbExecutorFactory)
		{
			_systemUserConnection = systemUserConnection;
			_dbExecutorFactory = dbExecutorFactory;
			_getCollectionItemQuery = new Lazy<CachedQuery>(InitGetCollectionItemQuery);
			_getCollectionQuery = new Lazy<CachedQuery>(InitGetCollectionQuery);
			_addCollectionItemQuery = new Lazy<CachedQuery>(InitAddCollectionItemQuery);
			_deleteCollectionQuery = new Lazy<CachedQuery>(InitDeleteCollectionQuery);
		}


		/// <summary>
		/// Возвращает базовый запрос на чтение коллекции из хранилища.
		/// </summary>
		private static Select GetCollectionBaseSelectQuery(UserConnection userConnection)
		{
			// The parameters start with null values, and callers set them by these same names
			// before executing, so the names here and in the public methods have to stay equal.
			var processIdParameter = new QueryParameter(ProcessIdColumnName, null, GuidTypeName);
			var parameterPathParameter = new QueryParameter(ParameterPathColumnName, null, TextTypeName);
			var contextIdParameter = new QueryParameter(ContextIdColumnName, null, GuidTypeName);
			// The NoLock hint lets the read proceed without taking shared locks on the table.
			return (Select)new Select(userConnection)
					.Column(ValueColumnName)
					.From(StorageName)
					.WithHints(Hints.NoLock)
					.Where(ProcessIdColumnName)
					.IsEqual(processIdParameter)
					.And(ParameterPathColumnName)
					.IsEqual(parameterPathParameter)
					.And(ContextIdColumnName)
					.IsEqual(contextIdParameter);
		}

		/// <summary>
		/// Установить значение параметру запроса.
		/// </summary>
		/// <typeparam name="T">Тип значения.</typeparam>
		/// <param name="parameters">Параметры запроса.</param>
		/// <param name="name">Название параметра.</param>
		/// <param name="value">Значение.</param>
		/// <exception cref="KeyNotFoundException">Не найден параметр по имени.</exception>
		private static void SetParameterValue<T>(QueryParameterCollection parameters, string name, T value)
		{
			parameters.GetByName(name).Value = value;
		}

		/// <summary>
		/// Создает безопасное имя для параметра запроса.
		/// </summary>
		/// <param name="columnName">Название колонки.</param>
		/// <remarks>
		/// Имя колонки может пересекаться с существующим параметром запроса.<br />
		/// В таком случае созданный запрос будет невалиден.<br />
		/// Для минимизации вероятности использования такого имени, создадим более безопасное т.к. оно не совпадает с названием колонки.
		/// </remarks>
		/// <returns>Название параметра.</returns>
		private static string CreateSafeParameterName(string columnName)
		{
			return columnName + "Param";
		}

		private CachedQuery InitGetCollectionItemQuery()
		{
			var query = GetCollectionBaseSelectQuery(_systemUserConnection);
			// Top(1) together with the index condition returns at most the single item stored at
			// that position for the given process, path and context.
			query.Top(1);
			// The index parameter is named through CreateSafeParameterName, so ReadCollectionItem
			// and AddCollectionItem have to set it under that derived name and not under
			// IndexColumnName.
			var indexParameter = new QueryParameter(CreateSafeParameterName(IndexColumnName), null, IntegerTypeName);
			query.AddCondition(IndexColumnName, LogicalOperation.And).IsEqual(indexParameter);

			return query.AsCached();
		}

		private CachedQuery InitGetCollectionQuery()
		{
			var query = GetCollectionBaseSelectQuery(_systemUserConnection);
			// Ordering by index returns the items in their stored positions, and ReadCollection
			// rebuilds the list in that order.
			query.OrderByAsc(IndexColumnName);

			return query.AsCached();
		}

		private CachedQuery InitAddCollectionItemQuery()
		{
			var processIdParameter = new QueryParameter(ProcessIdColumnName, null, GuidTypeName);
			var parameterPathParameter = new QueryParameter(ParameterPathColumnName, null, TextTypeName);
			var contextIdParameter = new QueryParameter(ContextIdColumnName, null, GuidTypeName);
			var indexParameter = new QueryParameter(CreateSafeParameterName(IndexColumnName), null, IntegerTypeName);
			var valueParameter = new QueryParameter(ValueColumnName, null, BinaryTypeName);

			// Inserts a single row whose index is supplied by the caller through a parameter.
			var insertQuery = new Insert(_systemUserConnection)
					.Into(StorageName)
					.Set(ProcessIdColumnName, processIdParameter)
					.Set(ParameterPathColumnName, parameterPathParameter)
					.Set(ContextIdColumnName, contextIdParameter)
					.Set(IndexColumnName, indexParameter)
					.Set(ValueColumnName, valueParameter);

			return insertQuery.AsCached();
		}

		private CachedQuery InitDeleteCollectionQuery()
		{
			var processIdParameter = new QueryParameter(ProcessIdColumnName, null, GuidTypeName);
			// Filters by process id only, so every row of the process is removed, whatever its
			// parameter path or context.
			Delete query = (Delete)new Delete(_systemUserConnection)
					.From(StorageName)
					.Where(ProcessIdColumnName)
					.IsEqual(processIdParameter);

			return query.AsCached();
		}

		/// <inheritdoc />
		public ICompositeObject ReadCollectionItem(Guid processId, string parameterPath, Guid contextId, int index)
		{
			var query = _getCollectionItemQuery.Value;
			var parameters = query.GetParameters();

			SetParameterValue(parameters, ProcessIdColumnName, processId);
			SetParameterValue(parameters, ParameterPathColumnName, parameterPath);
			SetParameterValue(parameters, ContextIdColumnName, contextId);
			SetParameterValue(parameters, CreateSafeParameterName(IndexColumnName), index);

			// If no row matches, the reader callback never runs and result stays null, so the
			// method returns null; a deserialized object that is not an ICompositeObject also
			// gives null through the as cast.
			ISerializableObject result = null;

			using (var dbExecutor = _dbExecutorFactory.Invoke())
			query.ExecuteReader(dbExecutor, parameters,
					reader =>
					{
						// The Value column is read as a stream and deserialized from JSON, and
						// that stream is disposed once this row has been handled.
						using (var stream = reader.GetStreamValue(ValueColumnName))
						{
							result = BaseSerializableObjectUtilities.DeserializeFromJson(stream);
						}
					});

			return result as ICompositeObject;
		}

		/// <inheritdoc />
		public ICompositeObjectList<ICompositeObject> ReadCollection(Guid processId, string parameterPath, Guid contextId)
		{
			var query = _getCollectionQuery.Value;
			var parameters = query.GetParameters();

			SetParameterValue(parameters, ProcessIdColumnName, processId);
			SetParameterValue(parameters, ParameterPathColumnName, parameterPath);
			SetParameterValue(parameters, ContextIdColumnName, contextId);

			// Rows arrive ordered by index, so each item is appended in stored order; if no rows
			// match, an empty list is returned.
			var collection = new CompositeObjectList<CompositeObject>();

			using (var dbExecutor = _dbExecutorFactory.Invoke())
			query.ExecuteReader(dbExecutor, parameters,
					reader =>
					{
						using (var stream = reader.GetStreamValue(ValueColumnName))
						{
							var item = BaseSerializableObjectUtilities.DeserializeFromJson(stream);
							collection.Add(item as CompositeObject);
						}
					});

			return collection;
		}

		/// <inheritdoc />
		public void AddCollectionItem(Guid processId, string parameterPath, Guid contextId, int index, ISerializableObject item)
		{
			var query = _addCollectionItemQuery.Value;
			var parameters = query.GetParameters();

			SetParameterValue(parameters, ProcessIdColumnName, processId);
			SetParameterValue(parameters, ParameterPathColumnName, parameterPath);
			SetParameterValue(parameters, ContextIdColumnName, contextId);
			SetParameterValue(parameters, CreateSafeParameterName(IndexColumnName), index);

			// The stream is passed as the value parameter and has to stay open until the insert
			// has run, so it is disposed in the finally block after Execute.
			MemoryStream stream = new MemoryStream();
			BaseSerializableObjectUtilities.SerializeToJson(item, stream);

			SetParameterValue(parameters, ValueColumnName, stream);

			try
			{
				using (var dbExecutor = _dbExecutorFactory.Invoke())
				{
					query.Execute(dbExecutor, parameters);
				}
			}
			finally
			{
				stream.Dispose();
			}
		}

		/// <inheritdoc />
		public void RemoveCollections(Guid processId)
		{
			var query = _deleteCollectionQuery.Value;
			var parameters = query.GetParameters();

			SetParameterValue(parameters, ProcessIdColumnName, processId);

			using (var dbExecutor = _dbExecutorFactory.Invoke())
			{
				query.Execute(dbExecutor, parameters);
			}
		}

		/// <summary>
		/// Writes the whole collection as rows indexed from 0 upward, split into chunks of
		/// ChunkSize items, and sends each chunk as its own multi-row insert on a new executor.
		/// </summary>
		public void AddCollectionItems(Guid processId, string parameterPath, Guid contextId, IReadOnlyCollection<ICompositeObject> collection)
		{
			// используется для создания уникального идентификатора записи (массив/элемент)
			// позволяет избежать неуникального индекса записи
			var itemIndex = 0;

			IEnumerable<IEnumerable<ICompositeObject>> collectionParts = collection.SplitOnChunks(ChunkSize);

			// These three parameters already carry their values and are shared by every row of
			// every chunk; only the index constant and the value stream differ per row.
			var processIdParameter = new QueryParameter(ProcessIdColumnName, processId, GuidTypeName);
			var parameterPathParameter = new QueryParameter(ParameterPathColumnName, parameterPath, TextTypeName);
			var contextIdParameter = new QueryParameter(ContextIdColumnName, contextId, GuidTypeName);

			foreach (IEnumerable<ICompositeObject> currentCollectionPart in collectionParts)
			{
				DBExecutor executor = _dbExecutorFactory.Invoke();
				var insert = new Insert(_systemUserConnection)
					.Into(StorageName);

				// Each row's JSON stream is kept in this list because the insert reads the streams
				// only when it executes; the finally block disposes them and the executor even if
				// serialization or the insert throws.
				var streams = new List<Stream>();
				try
				{
					foreach (ICompositeObject item in currentCollectionPart)
					{
						var stream = new MemoryStream();
						streams.Add(stream);

						BaseSerializableObjectUtilities.SerializeToJson(item as ISerializableObject, stream);

						insert
							.Values()
							.Set(ProcessIdColumnName, processIdParameter)
							.Set(ParameterPathColumnName, parameterPathParameter)
							.Set(ContextIdColumnName, contextIdParameter)
							.Set(IndexColumnName, Column.Const(itemIndex))
							.Set(ValueColumnName, Column.Parameter(stream));

						// The index keeps counting across chunks, so with 900 items the second
						// chunk starts at 400 and the third at 800, and no two rows written by one
						// call share an index.
						itemIndex++;
					}

					insert.Execute(executor);
				}
				finally
				{
					executor.Dispose();
					foreach (Stream stream in streams)
					{
						stream.Dispose();
					}
				}
			}
		}
	}
}
