namespace DorraVex.DB.PostgreSql
{
	using System;
	using DorraVex.Core.DB;

	#region Class: PostgreSqlTypeConverter

	/// <summary>
	/// Converts values between .NET and PostgreSQL.
	/// </summary>
	public class PostgreSqlTypeConverter : DBTypeConverter
	{

		#region Methods: Public

		/// <summary>
		/// Converts a value to the value stored in the database: null becomes <see cref="DBNull"/>,
		/// the rest is stored as is (Npgsql maps Guid to uuid and bool to boolean).
		/// </summary>
		/// <param name="value">Value.</param>
		/// <returns>Database value.</returns>
		public override object ValueToDBValue(object value) {
			return value ?? DBNull.Value;
		}

		/// <summary>
		/// Converts a database value to <see cref="Guid"/>; null and <see cref="DBNull"/> give
		/// <see cref="Guid.Empty"/>.
		/// </summary>
		/// <param name="value">Database value.</param>
		/// <returns>Guid value.</returns>
		public override Guid DBValueToGuid(object value) {
			if (value == null || value is DBNull) {
				return Guid.Empty;
			}
			if (value is Guid guid) {
				return guid;
			}
			if (value is byte[] bytes) {
				return new Guid(bytes);
			}
			string text = value.ToString();
			return string.IsNullOrEmpty(text) ? Guid.Empty : new Guid(text);
		}

		#endregion

	}

	#endregion

}
