namespace DorraVex.Common
{
	using System;
	using System.Data;
	using System.Globalization;
	using System.Security.Cryptography;
	using System.Text;

	#region Class: AuthUtilities

	/// <summary>
	/// Methods that work with the authentication state of users.
	/// </summary>
	public static class AuthUtilities
	{

		#region Constants: Private

		private const char Separator = '|';
		private static readonly string[] _userStateColumnNames = {
			"Id", "Name", "UserPassword", "Active", "ForceChangePassword"
		};
		private const string PasswordExpireDateColumnName = "PasswordExpireDate";

		#endregion

		#region Methods: Private

		private static void AppendValue(StringBuilder builder, IDataRecord dataRecord, string columnName) {
			int ordinal = dataRecord.GetOrdinal(columnName);
			object value = dataRecord.IsDBNull(ordinal) ? null : dataRecord.GetValue(ordinal);
			if (value is DateTime dateTime) {
				builder.Append(dateTime.ToString("O", CultureInfo.InvariantCulture));
			} else {
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			builder.Append(Separator);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the hash of the state of the user in the current record: identifier, name, password,
		/// activity and the forced password change, and the password expiry date when
		/// <paramref name="passwordAgeModified"/> is set. Any change of these values changes the hash.
		/// </summary>
		public static string GetUserStateHash(IDataRecord dataRecord, bool passwordAgeModified) {
			ValidateUtilities.CheckArgumentNull(dataRecord, "dataRecord");
			var builder = new StringBuilder();
			foreach (string columnName in _userStateColumnNames) {
				AppendValue(builder, dataRecord, columnName);
			}
			if (passwordAgeModified) {
				AppendValue(builder, dataRecord, PasswordExpireDateColumnName);
			}
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()));
			return Convert.ToBase64String(hash);
		}

		#endregion

	}

	#endregion

}
