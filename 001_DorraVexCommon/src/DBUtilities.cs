namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	#region Class: DBUtilities

	/// <summary>
	/// Утилиты работы с данными БД.
	/// </summary>
	public static class DBUtilities
	{

		#region Constants: Private

		/// <summary>
		/// The shortest identifier limit among the supported engines.
		/// </summary>
		private const int MaxDBObjectNameLength = 30;

		private const int DBObjectNameHashLength = 16;

		private const string HashAlphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUV";

		#endregion

		#region Methods: Private

		private static object ConvertValue(object value, Type type) {
			Type targetType = Nullable.GetUnderlyingType(type) ?? type;
			if (targetType.IsInstanceOfType(value)) {
				return value;
			}
			if (targetType == typeof(Guid)) {
				var bytes = value as byte[];
				return bytes != null ? new Guid(bytes) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			if (targetType.IsEnum) {
				return value is string
					? Enum.Parse(targetType, (string)value)
					: Enum.ToObject(targetType, Convert.ChangeType(value, Enum.GetUnderlyingType(targetType),
						CultureInfo.InvariantCulture));
			}
			if (targetType == typeof(string)) {
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			if (targetType == typeof(TimeSpan) && value is DateTime) {
				return ((DateTime)value).TimeOfDay;
			}
			return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
		}

		private static string GetHashString(byte[] data, int length) {
			byte[] hash;
			using (SHA256 sha256 = SHA256.Create()) {
				hash = sha256.ComputeHash(data);
			}
			var sb = new StringBuilder(length);
			for (int i = 0; i < length; i++) {
				sb.Append(HashAlphabet[hash[i] % HashAlphabet.Length]);
			}
			return sb.ToString();
		}

		private static string BuildUniqueDBObjectName(string prefix, string suffix, params Guid[] uIds) {
			prefix = prefix ?? string.Empty;
			suffix = suffix ?? string.Empty;
			var data = new List<byte>();
			foreach (Guid uId in uIds) {
				data.AddRange(uId.ToByteArray());
			}
			data.AddRange(Encoding.UTF8.GetBytes(prefix + "|" + suffix));
			string hash = GetHashString(data.ToArray(), DBObjectNameHashLength);
			int prefixLength = Math.Max(0, MaxDBObjectNameLength - hash.Length - suffix.Length);
			if (prefix.Length > prefixLength) {
				prefix = prefix.Substring(0, prefixLength);
			}
			return prefix + hash + suffix;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает значение колонки текущей строки или null для DBNull.
		/// </summary>
		/// <param name="dataReader">Объект чтения данных.</param>
		/// <param name="columnName">Имя колонки.</param>
		/// <returns>Значение колонки.</returns>
		public static object GetColumnValue(this IDataReader dataReader, string columnName) {
			object value = dataReader[columnName];
			return value is DBNull ? null : value;
		}

		/// <summary>
		/// Возвращает значение колонки текущей строки, приведённое к типу <typeparamref name="T"/>.
		/// Для DBNull возвращается значение по умолчанию.
		/// </summary>
		/// <typeparam name="T">Тип значения.</typeparam>
		/// <param name="dataReader">Объект чтения данных.</param>
		/// <param name="columnName">Имя колонки.</param>
		/// <returns>Значение колонки.</returns>
		public static T GetColumnValue<T>(this IDataReader dataReader, string columnName) {
			object value = dataReader[columnName];
			if (value == null || value is DBNull) {
				return default(T);
			}
			return (T)ConvertValue(value, typeof(T));
		}

		/// <summary>
		/// Читает все оставшиеся строки и возвращает значения колонки.
		/// </summary>
		/// <typeparam name="T">Тип значения.</typeparam>
		/// <param name="dataReader">Объект чтения данных.</param>
		/// <param name="columnName">Имя колонки.</param>
		/// <returns>Значения колонки.</returns>
		public static IEnumerable<T> GetAllColumnValues<T>(this IDataReader dataReader, string columnName) {
			var values = new List<T>();
			while (dataReader.Read()) {
				values.Add(GetColumnValue<T>(dataReader, columnName));
			}
			return values;
		}

		/// <summary>
		/// Возвращает двоичное значение колонки в виде потока или null для DBNull.
		/// </summary>
		/// <param name="dataReader">Объект чтения данных.</param>
		/// <param name="columnName">Имя колонки.</param>
		/// <returns>Поток со значением колонки.</returns>
		public static Stream GetStreamValue(this IDataReader dataReader, string columnName) {
			object value = dataReader[columnName];
			if (value == null || value is DBNull) {
				return null;
			}
			var stream = value as Stream;
			if (stream != null) {
				return stream;
			}
			var bytes = value as byte[];
			if (bytes == null) {
				bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			return new MemoryStream(bytes);
		}

		/// <summary>
		/// Читает все оставшиеся записи в таблицу с заданным именем.
		/// </summary>
		/// <param name="dataReader">Объект чтения данных.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <returns>Таблица с записями.</returns>
		public static DataTable ReadToDataTable(this IDataReader dataReader, string tableName) {
			var dataTable = new DataTable(tableName);
			dataTable.Load(dataReader);
			// The reader's schema may mark every column read-only; the rows read are the caller's to change.
			foreach (DataColumn column in dataTable.Columns) {
				column.ReadOnly = false;
			}
			return dataTable;
		}

		/// <summary>
		/// Возвращает имя объекта БД, постоянное для заданных префикса и идентификатора.
		/// </summary>
		/// <param name="prefix">Префикс имени.</param>
		/// <param name="uId">Идентификатор объекта.</param>
		/// <returns>Имя объекта БД.</returns>
		public static string GetUniqueDBObjectName(string prefix, Guid uId) {
			return BuildUniqueDBObjectName(prefix, null, uId);
		}

		/// <summary>
		/// Возвращает имя объекта БД, постоянное для заданных префикса, идентификатора и суффикса.
		/// </summary>
		/// <param name="prefix">Префикс имени.</param>
		/// <param name="uId">Идентификатор объекта.</param>
		/// <param name="suffix">Суффикс имени.</param>
		/// <returns>Имя объекта БД.</returns>
		public static string GetUniqueDBObjectName(string prefix, Guid uId, string suffix) {
			return BuildUniqueDBObjectName(prefix, suffix, uId);
		}

		/// <summary>
		/// Возвращает имя объекта БД, постоянное для заданных префикса и двух идентификаторов.
		/// </summary>
		/// <param name="prefix">Префикс имени.</param>
		/// <param name="uId">Идентификатор объекта.</param>
		/// <param name="innerUId">Идентификатор вложенного объекта.</param>
		/// <returns>Имя объекта БД.</returns>
		public static string GetUniqueDBObjectName(string prefix, Guid uId, Guid innerUId) {
			return BuildUniqueDBObjectName(prefix, null, uId, innerUId);
		}

		/// <summary>
		/// Возвращает имя объекта БД, постоянное для заданных префикса, двух идентификаторов и суффикса.
		/// </summary>
		/// <param name="prefix">Префикс имени.</param>
		/// <param name="uId">Идентификатор объекта.</param>
		/// <param name="innerUId">Идентификатор вложенного объекта.</param>
		/// <param name="suffix">Суффикс имени.</param>
		/// <returns>Имя объекта БД.</returns>
		public static string GetUniqueDBObjectName(string prefix, Guid uId, Guid innerUId, string suffix) {
			return BuildUniqueDBObjectName(prefix, suffix, uId, innerUId);
		}

		#endregion

	}

	#endregion

}
