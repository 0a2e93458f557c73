/*
 * Stores objects in the database table named by the storage name, each row found by a key and an
 * optional group key. Add writes a value through the tsp_AddPersistentStoreItem stored procedure
 * as the type's assembly-qualified name, a newline and the JSON text. Get reads it back by
 * resolving that first line to a type and deserializing the rest. Reads and deletes use queries
 * built lazily on first use; their parameters are filled on each call and run on a new executor
 * from the factory. On engines other than MSSQL, both column and parameter are wrapped in Upper,
 * so key matching ignores case.
 */
namespace DorraVex.Core
{

	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.Store;

	#endregion

	///<summary>
	///Implements methods for manage persitent store items. Stores values in database.
	///</summary>
	internal class PersistentStoreDBProvider: IPersistentStoreDBProvider
	{

		#region Constants: Private

		private const string TextTypeName = "Text";

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private readonly string _storageName;
		private readonly DBExecutorFactory _dbExecutorFactory;
		/// <summary>
		/// Set once at construction. It decides whether key comparisons are wrapped in Upper and
		/// whether Guid group keys are uppercased before deleting.
		/// </summary>
		private readonly bool _isMSSql;
		/// <summary>
		/// Each Lazy builds its query the first time a matching read or delete runs, then reuses it
		/// for every later call on this instance.
		/// </summary>
		private readonly Lazy<CachedQuery> _removeKeyDelete;
		private readonly Lazy<CachedQuery> _removeKeyAndGroupDelete;
		private readonly Lazy<CachedQuery> _removeGroupDelete;
		private readonly Lazy<CachedQuery> _getValueStreamSelect;
		private readonly Lazy<CachedQuery> _getValueStreamGroupKeySelect;

		#endregion

		#region Constructors: Internal

		internal PersistentStoreDBProvider(UserConnection connection, string storageName, DBExecutorFactory dbExecutorFactory) {
			_userConnection = connection;
			_dbExecutorFactory = dbExecutorFactory;
			_storageName = storageName;
			_isMSSql = _userConnection.DBEngine.DBEngineType == DBEngineType.MSSql;
			_removeKeyDelete = new Lazy<CachedQuery>(InitRemoveKeyDelete);
			_removeKeyAndGroupDelete = new Lazy<CachedQuery>(InitRemoveKeyAndGroupDelete);
			_removeGroupDelete = new Lazy<CachedQuery>(InitRemoveGroupDelete);
			_getValueStreamSelect = new Lazy<CachedQuery>(InitValueStreamSelect);
			_getValueStreamGroupKeySelect = new Lazy<CachedQuery>(InitValueStreamGroupKeySelect);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Takes the executor factory from the container; the internal constructor accepts one
		/// directly.
		/// </summary>
		public PersistentStoreDBProvider(UserConnection connection, string storageName) : this(connection, storageName, CoreApiContainer.Resolve<DBExecutorFactory>()) {}

		#endregion

		#region Methods: Private

		private IQueryColumnExpressionConvertible ConvertQueryParametersToUpper(QueryColumnExpression parameter) {
			// The expression is left unchanged on MSSQL. Elsewhere it is wrapped in Upper, and
			// because every query applies this to both sides, 'abc' and 'ABC' match.
			return _isMSSql
				? parameter
				: Func.Upper(parameter);
		}

		private IQueryColumnExpressionConvertible ConvertQueryParametersToUpper(QueryParameter parameter) {
			return ConvertQueryParametersToUpper(new QueryColumnExpression(parameter));
		}

		/// <summary>
		/// The string overload names a table column and the parameter overload a bound value; both
		/// end in the same Upper choice.
		/// </summary>
		private IQueryColumnExpressionConvertible ConvertQueryParametersToUpper(string parameter) {
			return ConvertQueryParametersToUpper(new QueryColumnExpression(parameter));
		}

		private CachedQuery InitRemoveKeyDelete() {
			var keyParameter = new QueryParameter("Key", null, TextTypeName);
			return new Core.DB.Delete(_userConnection)
				.From(_storageName)
				.WithHints(Hints.RowLock)
				.Where(ConvertQueryParametersToUpper("Key")).IsEqual(ConvertQueryParametersToUpper(keyParameter))
				.AsCached();
		}

		private CachedQuery InitRemoveKeyAndGroupDelete() {
			var keyParameter = new QueryParameter("Key", null, TextTypeName);
			var groupParameter = new QueryParameter("GroupKey", null, TextTypeName);
			return new Core.DB.Delete(_userConnection)
				.From(_storageName)
				.WithHints(Hints.RowLock)
				.Where(ConvertQueryParametersToUpper("Key")).IsEqual(ConvertQueryParametersToUpper(keyParameter))
				.And(ConvertQueryParametersToUpper("GroupKey")).IsEqual(ConvertQueryParametersToUpper(groupParameter))
				.AsCached();
		}

		private CachedQuery InitRemoveGroupDelete() {
			var groupParameter = new QueryParameter("GroupKey", null, TextTypeName);
			return new Core.DB.Delete(_userConnection)
				.From(_storageName)
				.WithHints(Hints.RowLock)
				.Where(ConvertQueryParametersToUpper("GroupKey")).IsEqual(ConvertQueryParametersToUpper(groupParameter))
				.AsCached();
		}

		/// <summary>
		/// When several rows share a key, Top(1) with descending CreatedOn returns only the newest
		/// one.
		/// </summary>
		private CachedQuery InitValueStreamSelect() {
			var keyParameter = new QueryParameter("Key", null, TextTypeName);
			return new Core.DB.Select(_userConnection)
				.Top(1)
				.Column("Key")
				.Column("Value")
				.From(_storageName)
				.WithHints(Hints.NoLock)
				.Where(ConvertQueryParametersToUpper("Key")).IsEqual(ConvertQueryParametersToUpper(keyParameter))
				.OrderByDesc("CreatedOn")
				.AsCached();
		}

		private CachedQuery InitValueStreamGroupKeySelect() {
			var keyParameter = new QueryParameter("Key", null, TextTypeName);
			var groupKeyParameter = new QueryParameter("GroupKey", null, TextTypeName);
			return new Core.DB.Select(_userConnection)
				.Top(1)
				.Column("Key")
				.Column("Value")
				.From(_storageName)
				.WithHints(Hints.NoLock)
				.Where(ConvertQueryParametersToUpper("Key")).IsEqual(ConvertQueryParametersToUpper(keyParameter))
				.And(ConvertQueryParametersToUpper("GroupKey")).IsEqual(
					ConvertQueryParametersToUpper(groupKeyParameter))
				.OrderByDesc("CreatedOn")
				.AsCached();
		}

		/// <summary>
		/// Only the column goes through Upper here. The IN values are plain parameters, so the
		/// caller must uppercase them itself on non-MSSQL engines.
		/// </summary>
		private Delete GetGroupKeysDelete(IEnumerable<string> groupKeys) {
			return new Core.DB.Delete(_userConnection)
				.From(_storageName)
				.WithHints(Hints.RowLock)
				.Where(ConvertQueryParametersToUpper("GroupKey"))
				.In(Column.Parameters(groupKeys)) as Delete;
		}

		private Stream GetValueStream(string key, string groupKey) {
			CachedQuery queryToExecute;
			QueryParameterCollection parameters;
			// A null or empty group key selects the key-only query, which matches the newest row
			// with that key in any group.
			if (StringUtilities.IsNotNullOrEmpty(groupKey)) {
				queryToExecute = _getValueStreamGroupKeySelect.Value;
				parameters = queryToExecute.GetParameters();
				parameters.GetByName("Key").Value = key;
				parameters.GetByName("GroupKey").Value = groupKey;
			} else {
				queryToExecute = _getValueStreamSelect.Value;
				parameters = queryToExecute.GetParameters();
				parameters.GetByName("Key").Value = key;
			}
			Stream streamValue = null;
			using (var dbExecutor = _dbExecutorFactory()) {
				queryToExecute.ExecuteReader(dbExecutor, parameters, reader => {
					// This runs only when a row is found, so a missing key leaves the stream null,
					// which Get then returns as null.
					streamValue = reader.GetStreamValue("Value");
				});
			}
			return streamValue;
		}

		/// <summary>
		/// Writes the value as its type name and its JSON text on the next line (BinaryFormatter, which stored the
		/// values before, throws on this runtime).
		/// </summary>
		private static void SerializeValue(Stream stream, object value) {
			// The value must be non-null, because GetType is called on it. The stream is rewound
			// after writing so the stored procedure reads it from the start.
			string text = value.GetType().AssemblyQualifiedName + "\n" + Newtonsoft.Json.JsonConvert.SerializeObject(value);
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
			stream.Seek(0, SeekOrigin.Begin);
		}

		private object DeserializeStream(Stream stream) {
			// A missing row or an empty stream reads back as null.
			if (stream == null || stream.Length == 0) {
				return null;
			}
			stream.Seek(0, SeekOrigin.Begin);
			// leaveOpen is true, so the stream stays open for Get to dispose. The first line must
			// name a type that can be loaded, or Type.GetType throws.
			using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true)) {
				Type type = Type.GetType(reader.ReadLine(), true);
				return Newtonsoft.Json.JsonConvert.DeserializeObject(reader.ReadToEnd(), type);
			}
		}

		#endregion

		#region Methods: Public

		public virtual object Get(string key, string groupKey = null) {
			using (var storedStream = GetValueStream(key, groupKey)) {
				return DeserializeStream(storedStream);
			}
		}

		public void Add(string key, object value, string groupKey) {
			// A null value keeps Stream.Null, so an empty stream is sent as Value; the finally
			// block disposes whichever stream was used.
			Stream stream = Stream.Null;
			try {
				if (value != null) {
					stream = new MemoryStream();
					SerializeValue(stream, value);
				}
				var command = new StoredProcedure(_userConnection, "tsp_AddPersistentStoreItem")
					.WithParameter("Key", key)
					.WithParameter("Value", stream)
					.WithParameter("StorageName", _storageName);
				// GroupKey is passed only when it is non-empty; otherwise the procedure receives
				// no such parameter.
				if (!StringUtilities.IsNullOrEmpty(groupKey)) {
					command.WithParameter("GroupKey", groupKey);
				}
				command.PackageName = _userConnection.DBEngine.SystemPackageName;
				using (var dbExecutor = _dbExecutorFactory()) {
					command.Execute(dbExecutor);
				}
			} finally {
				stream.Dispose();
			}
		}

		public void Remove(string key, string groupKey = null) {
			CachedQuery queryToExecute;
			QueryParameterCollection parameters;
			// Without a group key, every row with this key is deleted, whatever its group.
			if (StringUtilities.IsNullOrEmpty(groupKey)) {
				queryToExecute = _removeKeyDelete.Value;
				parameters = queryToExecute.GetParameters();
				parameters.GetByName("Key").Value = key;
			} else {
				queryToExecute = _removeKeyAndGroupDelete.Value;
				parameters = queryToExecute.GetParameters();
				parameters.GetByName("Key").Value = key;
				parameters.GetByName("GroupKey").Value = groupKey;
			}
			using (var dbExecutor = _dbExecutorFactory()) {
				queryToExecute.Execute(dbExecutor, parameters);
			}
		}

		/// <summary>
		/// Deletes all rows of the group, matching case-insensitively on engines other than MSSQL.
		/// </summary>
		public void RemoveGroup(string groupKey) {
			CachedQuery queryToExecute = _removeGroupDelete.Value;
			QueryParameterCollection parameters = queryToExecute.GetParameters();
			parameters.GetByName("GroupKey").Value = groupKey;
			using (var dbExecutor = _dbExecutorFactory()) {
				queryToExecute.Execute(dbExecutor, parameters);
			}
		}

		public void Remove(ICollection<Guid> groupKeys) {
			// Null or empty input deletes nothing and opens no executor.
			if (groupKeys.IsNullOrEmpty()) {
				return;
			}
			// Keys are split into chunks of at most 100 so each IN list stays bounded. For
			// example, 250 keys run three deletes of 100, 100 and 50, each on its own executor.
			IEnumerable<IEnumerable<Guid>> chunks = groupKeys.SplitOnChunks(100);
			foreach (var chunk in chunks) {
				// Guid.ToString gives lowercase hex, so on non-MSSQL engines the keys are
				// uppercased to match the Upper-wrapped column.
				var stringKeys = chunk.Select(id => _isMSSql ? id.ToString() : id.ToString().ToUpperInvariant());
				var delete = GetGroupKeysDelete(stringKeys);
				using (var executor = _dbExecutorFactory()) {
					delete.Execute(executor);
				}
			}
		}

		#endregion
	}

}
