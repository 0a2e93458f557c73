namespace DorraVex.DB.PostgreSql
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using Npgsql;
	using NpgsqlTypes;
	using CommonParameterDirection = DorraVex.Common.ParameterDirection;

	#region Class: PostgreSqlExecutor

	/// <summary>
	/// Runs queries on PostgreSQL through Npgsql.
	/// </summary>
	public class PostgreSqlExecutor : DBExecutor
	{

		#region Constants: Private

		private const string ValidateBatchesSavepointName = "validate_batches";

		private const string SearchPathSettingName = "search_path";

		#endregion

		#region Fields: Private

		private static readonly Regex BatchSeparatorRegex = new Regex(@"^\s*GO\s*;?\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the executor of the user connection.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public PostgreSqlExecutor(UserConnection userConnection) : base(userConnection) {
		}

		/// <summary>
		/// Creates the executor of the user connection for the query kind.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="queryKind">Query kind.</param>
		public PostgreSqlExecutor(UserConnection userConnection, QueryKind queryKind)
			: base(userConnection, queryKind) {
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// PostgreSQL pages with OFFSET and FETCH.
		/// </summary>
		protected internal override bool IsOffsetPagingFeatureEnabled => true;

		#endregion

		#region Methods: Private

		private static ParameterDirection GetDbParameterDirection(CommonParameterDirection direction) {
			switch (direction) {
				case CommonParameterDirection.Output:
					return ParameterDirection.Output;
				case CommonParameterDirection.InputOutput:
					return ParameterDirection.InputOutput;
				case CommonParameterDirection.Return:
					return ParameterDirection.ReturnValue;
				default:
					return ParameterDirection.Input;
			}
		}

		private static bool GetIsOutDirection(CommonParameterDirection direction) {
			return direction == CommonParameterDirection.Output || direction == CommonParameterDirection.InputOutput
				|| direction == CommonParameterDirection.Return;
		}

		private static NpgsqlDbType? GetNpgsqlDbType(Type valueType) {
			if (valueType == null) {
				return null;
			}
			valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
			if (valueType == typeof(Guid)) {
				return NpgsqlDbType.Uuid;
			}
			if (valueType == typeof(string)) {
				return NpgsqlDbType.Text;
			}
			if (valueType == typeof(int) || valueType.IsEnum) {
				return NpgsqlDbType.Integer;
			}
			if (valueType == typeof(long)) {
				return NpgsqlDbType.Bigint;
			}
			if (valueType == typeof(decimal)) {
				return NpgsqlDbType.Numeric;
			}
			if (valueType == typeof(double)) {
				return NpgsqlDbType.Double;
			}
			if (valueType == typeof(bool)) {
				return NpgsqlDbType.Boolean;
			}
			if (valueType == typeof(DateTime)) {
				return NpgsqlDbType.Timestamp;
			}
			if (valueType == typeof(TimeSpan)) {
				return NpgsqlDbType.Time;
			}
			if (valueType == typeof(byte[]) || typeof(Stream).IsAssignableFrom(valueType)) {
				return NpgsqlDbType.Bytea;
			}
			return null;
		}

		private static object GetDbValue(object value) {
			switch (value) {
				case null:
					return DBNull.Value;
				case Stream stream:
					using (var memoryStream = new MemoryStream()) {
						if (stream.CanSeek) {
							stream.Position = 0;
						}
						stream.CopyTo(memoryStream);
						return memoryStream.ToArray();
					}
				case Enum enumValue:
					return Convert.ToInt32(enumValue);
				case DateTime dateTime when dateTime.Kind != DateTimeKind.Unspecified:
					return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
				default:
					return value;
			}
		}

		private NpgsqlParameter CreateDbParameter(QueryParameter queryParameter) {
			object value = queryParameter.Value;
			DataValueType dataValueType = queryParameter.ValueType ?? (string.IsNullOrEmpty(queryParameter.ValueTypeName)
				? null : UserConnection.DataValueTypeManager.GetInstanceByName(queryParameter.ValueTypeName));
			Type declaredType = dataValueType?.ValueType;
			if (dataValueType != null) {
				// A typed value (its type given or named) is stored as its data value type saves it (a HashText value
				// as its hash).
				value = dataValueType.GetValueForSave(UserConnection, value);
			}
			if (declaredType == typeof(Guid) && value is string text && Guid.TryParse(text, out Guid guid)) {
				value = guid;
			}
			var dbParameter = new NpgsqlParameter {
				ParameterName = queryParameter.Name,
				Direction = GetDbParameterDirection(queryParameter.Direction),
				Value = GetDbValue(value)
			};
			Type valueType = value == null || value is DBNull ? declaredType : value.GetType();
			NpgsqlDbType? npgsqlDbType = GetNpgsqlDbType(valueType);
			if (npgsqlDbType.HasValue) {
				dbParameter.NpgsqlDbType = npgsqlDbType.Value;
			}
			return dbParameter;
		}

		/// <summary>
		/// Npgsql reads date and time columns as DateOnly and TimeOnly; the data value types take them
		/// as DateTime and TimeSpan.
		/// </summary>
		private static void ConvertDateAndTimeColumns(DataTable table) {
			foreach (DataColumn column in table.Columns.Cast<DataColumn>().ToList()) {
				Type dataType = column.DataType == typeof(DateOnly) ? typeof(DateTime)
					: column.DataType == typeof(TimeOnly) ? typeof(TimeSpan) : null;
				if (dataType == null) {
					continue;
				}
				var convertedColumn = new DataColumn(null, dataType);
				table.Columns.Add(convertedColumn);
				foreach (DataRow row in table.Rows) {
					object value = row[column];
					row[convertedColumn] = value is DateOnly date ? date.ToDateTime(TimeOnly.MinValue)
						: value is TimeOnly time ? time.ToTimeSpan() : value;
				}
				int ordinal = column.Ordinal;
				string columnName = column.ColumnName;
				table.Columns.Remove(column);
				convertedColumn.ColumnName = columnName;
				convertedColumn.SetOrdinal(ordinal);
			}
		}

		private static IDataReader CreateBufferedDataReader(IDataReader dataReader) {
			var dataSet = new DataSet {
				EnforceConstraints = false
			};
			bool hasResult = true;
			while (hasResult && !dataReader.IsClosed) {
				if (dataReader.FieldCount == 0) {
					hasResult = dataReader.NextResult();
					continue;
				}
				var table = new DataTable();
				dataSet.Tables.Add(table);
				table.Load(dataReader);
				ConvertDateAndTimeColumns(table);
			}
			if (dataSet.Tables.Count == 0) {
				dataSet.Tables.Add(new DataTable());
			}
			return dataSet.CreateDataReader();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Reads the whole result before returning it: a PostgreSQL connection runs one command at a
		/// time, and the callers run further queries while they read.
		/// </summary>
		protected override IDataReader FailoverExecuteReader(DbCommand command, Func<IDataReader> func) {
			using (IDataReader dataReader = base.FailoverExecuteReader(command, func)) {
				return CreateBufferedDataReader(dataReader);
			}
		}

		/// <summary>
		/// Reads the whole result before returning it, as the synchronous form does.
		/// </summary>
		protected override async Task<IDataReader> FailoverExecuteReaderAsync(DbCommand command,
				Func<Task<IDataReader>> func) {
			using (IDataReader dataReader = await base.FailoverExecuteReaderAsync(command, func).ConfigureAwait(false)) {
				return CreateBufferedDataReader(dataReader);
			}
		}

		/// <summary>
		/// Creates a new connection.
		/// </summary>
		protected override DbConnection NewConnection() {
			return new NpgsqlConnection();
		}

		/// <summary>
		/// Creates a new command.
		/// </summary>
		protected override DbCommand NewCommand() {
			return new NpgsqlCommand();
		}

		/// <summary>
		/// Builds the connection string of the configured one with the given user name and password.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password.</param>
		protected override string BuildConnectionString(string userName, string password) {
			var builder = new NpgsqlConnectionStringBuilder(ConnectionString) {
				Username = userName,
				Password = password
			};
			return builder.ConnectionString;
		}

		/// <summary>
		/// Copies query parameters to the command parameters.
		/// </summary>
		protected override void QueryParametersToDBParameters(QueryParameterCollection queryParameters,
				DbParameterCollection dbParameters) {
			if (queryParameters == null) {
				return;
			}
			foreach (QueryParameter queryParameter in queryParameters) {
				dbParameters.Add(CreateDbParameter(queryParameter));
			}
		}

		/// <summary>
		/// Sets the search path to the current schema and applies the configured session settings to
		/// the opened connection.
		/// </summary>
		protected override void InitilizeConnectionAfterOpen(DbConnection dbConnection) {
			var settings = new List<KeyValuePair<string, string>>();
			if (!string.IsNullOrEmpty(CurrentSchemaName)) {
				settings.Add(new KeyValuePair<string, string>(SearchPathSettingName,
					"\"" + CurrentSchemaName.Replace("\"", "\"\"") + "\""));
			}
			DBSectionCollection sessionSettings = DBSessionSettings;
			if (sessionSettings != null) {
				foreach (DBConfigurationElement setting in sessionSettings) {
					settings.Add(new KeyValuePair<string, string>(setting.Key, setting.Value ?? string.Empty));
				}
			}
			if (settings.Count == 0) {
				return;
			}
			using (var command = new NpgsqlCommand("SELECT set_config(@Name, @Value, false)",
					(NpgsqlConnection)dbConnection)) {
				NpgsqlParameter nameParameter = command.Parameters.Add("Name", NpgsqlDbType.Text);
				NpgsqlParameter valueParameter = command.Parameters.Add("Value", NpgsqlDbType.Text);
				foreach (KeyValuePair<string, string> setting in settings) {
					nameParameter.Value = setting.Key;
					valueParameter.Value = setting.Value;
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Copies the values of output parameters back to the query parameters.
		/// </summary>
		protected override void DBParametersToQueryParameters(DbParameterCollection dbParameters,
				QueryParameterCollection queryParameters) {
			if (queryParameters == null) {
				return;
			}
			foreach (QueryParameter queryParameter in queryParameters) {
				if (!GetIsOutDirection(queryParameter.Direction) || !dbParameters.Contains(queryParameter.Name)) {
					continue;
				}
				object value = dbParameters[queryParameter.Name].Value;
				queryParameter.Value = value is DBNull ? null : value;
			}
		}

		/// <summary>
		/// Splits the script into batches at the lines that hold only "GO".
		/// </summary>
		/// <param name="sqlText">Script text.</param>
		protected override IEnumerable<string> SplitBatches(string sqlText) {
			if (string.IsNullOrEmpty(sqlText)) {
				return Array.Empty<string>();
			}
			return BatchSeparatorRegex.Split(sqlText);
		}

		/// <summary>
		/// Validates the script by running its batches in a transaction (or savepoint) that is
		/// rolled back.
		/// </summary>
		/// <param name="command">Command bound to the connection.</param>
		/// <param name="sqlText">Script text.</param>
		/// <param name="message">Error message when the script is not valid.</param>
		protected override bool ValidateBatches(DbCommand command, string sqlText, out string message) {
			message = string.Empty;
			DbTransaction outerTransaction = command.Transaction;
			DbTransaction transaction = outerTransaction ?? command.Connection.BeginTransaction();
			command.Transaction = transaction;
			if (outerTransaction != null) {
				outerTransaction.Save(ValidateBatchesSavepointName);
			}
			try {
				foreach (string batch in SplitBatches(sqlText)) {
					if (string.IsNullOrWhiteSpace(batch)) {
						continue;
					}
					command.CommandText = batch;
					command.ExecuteNonQuery();
				}
				return true;
			} catch (DbException exception) {
				message = exception.Message;
				return false;
			} finally {
				if (outerTransaction != null) {
					outerTransaction.Rollback(ValidateBatchesSavepointName);
				} else {
					transaction.Rollback();
					transaction.Dispose();
					command.Transaction = null;
				}
			}
		}

		#endregion

	}

	#endregion

}
