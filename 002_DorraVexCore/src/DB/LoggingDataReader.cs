namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Diagnostics;
	using System.Threading;

	#region Class: LoggingDataReader

	/// <summary>
	/// Объект чтения данных, который считает прочитанные строки и сообщает о себе при закрытии
	/// и по запросу журнала.
	/// </summary>
	internal class LoggingDataReader : IDataReader
	{

		#region Fields: Private

		private readonly IDataReader _dataReader;
		private readonly DbCommand _dbCommand;
		private readonly StackTrace _stackTrace;
		private readonly int _createdInThread;
		private readonly List<int> _rowsAffected = new List<int> { 0 };
		private bool _isDestroyed;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создаёт объект чтения с журналированием.
		/// </summary>
		/// <param name="dataReader">Исходный объект чтения.</param>
		/// <param name="dbCommand">Команда, открывшая объект чтения.</param>
		public LoggingDataReader(IDataReader dataReader, DbCommand dbCommand) {
			_dataReader = dataReader;
			_dbCommand = dbCommand;
			_stackTrace = new StackTrace(1, false);
			_createdInThread = Thread.CurrentThread.ManagedThreadId;
		}

		#endregion

		#region Events: Public

		/// <summary>
		/// Возникает один раз при закрытии или освобождении объекта чтения.
		/// </summary>
		public event EventHandler<LoggingDataReaderEventArgs> Destroyed;

		/// <summary>
		/// Возникает, когда объект чтения просит записать себя в журнал.
		/// </summary>
		public event EventHandler<LoggingDataReaderEventArgs> RequestLogging;

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public int Depth => _dataReader.Depth;

		/// <inheritdoc />
		public bool IsClosed => _dataReader.IsClosed;

		/// <inheritdoc />
		public int RecordsAffected => _dataReader.RecordsAffected;

		/// <inheritdoc />
		public int FieldCount => _dataReader.FieldCount;

		/// <inheritdoc />
		public object this[int i] => _dataReader[i];

		/// <inheritdoc />
		public object this[string name] => _dataReader[name];

		#endregion

		#region Methods: Private

		private LoggingDataReaderEventArgs CreateEventArgs(string message) {
			return new LoggingDataReaderEventArgs(_dbCommand, new List<int>(_rowsAffected), _stackTrace,
				_createdInThread, message);
		}

		private void OnDestroyed() {
			if (_isDestroyed) {
				return;
			}
			_isDestroyed = true;
			Destroyed?.Invoke(this, CreateEventArgs(null));
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Просит записать объект чтения в журнал, когда транзакция не смогла начаться, пока он открыт.
		/// </summary>
		internal void OnTransactionStartError(object sender, DBExecutor.TransactionErrorEventArgs args) {
			RequestLogging?.Invoke(this, CreateEventArgs(args.Exception?.Message));
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool Read() {
			bool hasRow = _dataReader.Read();
			if (hasRow) {
				_rowsAffected[_rowsAffected.Count - 1]++;
			}
			return hasRow;
		}

		/// <inheritdoc />
		public bool NextResult() {
			bool hasResult = _dataReader.NextResult();
			if (hasResult) {
				_rowsAffected.Add(0);
			}
			return hasResult;
		}

		/// <inheritdoc />
		public void Close() {
			_dataReader.Close();
			OnDestroyed();
		}

		/// <inheritdoc />
		public void Dispose() {
			_dataReader.Dispose();
			OnDestroyed();
		}

		/// <inheritdoc />
		public DataTable GetSchemaTable() => _dataReader.GetSchemaTable();

		/// <inheritdoc />
		public bool GetBoolean(int i) => _dataReader.GetBoolean(i);

		/// <inheritdoc />
		public byte GetByte(int i) => _dataReader.GetByte(i);

		/// <inheritdoc />
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) =>
			_dataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);

		/// <inheritdoc />
		public char GetChar(int i) => _dataReader.GetChar(i);

		/// <inheritdoc />
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) =>
			_dataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);

		/// <inheritdoc />
		public IDataReader GetData(int i) => _dataReader.GetData(i);

		/// <inheritdoc />
		public string GetDataTypeName(int i) => _dataReader.GetDataTypeName(i);

		/// <inheritdoc />
		public DateTime GetDateTime(int i) => _dataReader.GetDateTime(i);

		/// <inheritdoc />
		public decimal GetDecimal(int i) => _dataReader.GetDecimal(i);

		/// <inheritdoc />
		public double GetDouble(int i) => _dataReader.GetDouble(i);

		/// <inheritdoc />
		public Type GetFieldType(int i) => _dataReader.GetFieldType(i);

		/// <inheritdoc />
		public float GetFloat(int i) => _dataReader.GetFloat(i);

		/// <inheritdoc />
		public Guid GetGuid(int i) => _dataReader.GetGuid(i);

		/// <inheritdoc />
		public short GetInt16(int i) => _dataReader.GetInt16(i);

		/// <inheritdoc />
		public int GetInt32(int i) => _dataReader.GetInt32(i);

		/// <inheritdoc />
		public long GetInt64(int i) => _dataReader.GetInt64(i);

		/// <inheritdoc />
		public string GetName(int i) => _dataReader.GetName(i);

		/// <inheritdoc />
		public int GetOrdinal(string name) => _dataReader.GetOrdinal(name);

		/// <inheritdoc />
		public string GetString(int i) => _dataReader.GetString(i);

		/// <inheritdoc />
		public object GetValue(int i) => _dataReader.GetValue(i);

		/// <inheritdoc />
		public int GetValues(object[] values) => _dataReader.GetValues(values);

		/// <inheritdoc />
		public bool IsDBNull(int i) => _dataReader.IsDBNull(i);

		#endregion

	}

	#endregion

}
