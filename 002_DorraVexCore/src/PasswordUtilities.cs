/*
 * Checks new passwords against system-setting rules: minimum length, counts of lowercase,
 * uppercase, numeric and special characters, and reuse of recent passwords. Every rule runs, and
 * all failures are gathered into one SecurityException. UpdatePassword validates the password and
 * copies the user's current stored password into SysLastUserPassword. It trims that history to the
 * configured size and then writes the new password to SysAdminUnit, which may set an expiry date.
 * Expiry and forced-change checks are delegated to an IUserPasswordValidator resolved from the
 * container on first use.
 */
using DorraVex.Core;

namespace DorraVex.Core
{
	using System;
	using System.Data;
	using System.Security;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Collections.Immutable;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;

	public static class PasswordUtilities
	{

		#region Fields: Private

		/// <summary>
		/// Letters are counted in both the Latin and Cyrillic ranges; for example "Ab1!" has one
		/// lowercase, one uppercase, one numeric and one special character.
		/// </summary>
		private static readonly Regex _regexLowercaseChars = new Regex("[a-zа-я]");
		private static readonly Regex _regexUppercaseChars = new Regex("[A-ZА-Я]");
		private static readonly Regex _regexNumericChars = new Regex(@"\d");
		/// <summary>
		/// Anything that is not a Latin or Cyrillic letter or a digit counts as special, so letters
		/// outside these ranges, such as "é", are counted as special characters.
		/// </summary>
		private static readonly Regex _regexSpecialChars = new Regex(@"[^a-zа-яA-ZА-Я\d]");

		private static IUserPasswordValidator _userPasswordValidator;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Resolved from CoreApiContainer on first read unless a validator was assigned earlier
		/// through the setter.
		/// </summary>
		internal static IUserPasswordValidator UserPasswordValidator {
			get => _userPasswordValidator
				?? (_userPasswordValidator = CoreApiContainer.Resolve<IUserPasswordValidator>());
			set => _userPasswordValidator = value;
		}

		#endregion

		#region Properties: Public

		public static ImmutableArray<string> InternalPasswordProvidersNames {
			get {
				return ImmutableArray.Create("InternalUserPassword", "SSPUserPassword");
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Finds the user's SysAdminUnit Id by name regardless of case, taking only the first
		/// match.
		/// </summary>
		private static Select GetUserIdByNameSelect(UserConnection userConnection, string userName) {
			return new Select(userConnection).Top(1).Column("Id").From("SysAdminUnit")
				.Where(Func.Upper("Name")).IsEqual(Func.Upper(Column.Parameter(userName)))
			as Select;
		}

		/// <summary>
		/// Returns the Ids of the user's most recent history entries, newest first by CreatedOn,
		/// limited to the given count.
		/// </summary>
		private static Select GetLastUserPasswordsSelect(UserConnection userConnection,
				int passwordHistoryRecordCount, Select userIdSelect) =>
		new Select(userConnection).Top(passwordHistoryRecordCount)
			.Column("Id").From("SysLastUserPassword")
			.Where("SysAdminUnitId").IsEqual(userIdSelect)
			.OrderByDesc("CreatedOn") as Select;

		/// <summary>
		/// Copies the user's current stored password into the history table, then trims the history
		/// to the configured size.
		/// </summary>
		private static void SaveCurrentUserPreviousPassword(UserConnection userConnection, string userName) {
			new InsertSelect(userConnection)
				.Into("SysLastUserPassword").Set("SysAdminUnitId", "Password")
				.FromSelect(new Select(userConnection)
					.Column("Id").Column("UserPassword")
					.From("SysAdminUnit").Where(Func.Upper("Name")).IsEqual(Func.Upper(Column.Parameter(userName))))
				.Execute();
			DeleteOldUserPasswords(userConnection, userName);
		}

		/// <summary>
		/// Deletes every history entry of the user that is not among the newest
		/// PasswordHistoryRecordCount entries.
		/// </summary>
		private static void DeleteOldUserPasswords(UserConnection userConnection, string userName) {
			Select userIdSelect = GetUserIdByNameSelect(userConnection, userName);
			int passwordHistoryRecordCount = SysSettings.GetValue<int>(
				userConnection, "PasswordHistoryRecordCount", 0);
			new Delete(userConnection)
				.From("SysLastUserPassword")
				.Where("SysAdminUnitId").IsEqual(userIdSelect)
				.And("Id").Not().In(GetLastUserPasswordsSelect(userConnection,
					passwordHistoryRecordCount, userIdSelect))
			.Execute();
		}

		/// <summary>
		/// When the new value is already a hash in the previous format, it is compared by equality
		/// with the stored hashes. Otherwise each recent stored hash is read and checked against
		/// the plain text, and the method returns on the first match.
		/// </summary>
		private static bool GetIsPasswordMatchWithPrevious(UserConnection userConnection, string userName,
				string newPassword, int passwordHistoryRecordCount) {
			Select userIdSelect = GetUserIdByNameSelect(userConnection, userName);
			if (PasswordCryptoProvider.GetIsPasswordHashInPreviousVersionFormat(newPassword)) {
				return (new Select(userConnection)
					.Column(Func.Count(Column.Asterisk()))
					.From("SysLastUserPassword")
					.Where("Password").IsEqual(Column.Parameter(newPassword, "HashText"))
					.And("Id").In(GetLastUserPasswordsSelect(userConnection,
						passwordHistoryRecordCount, userIdSelect))
				as Select)
				.ExecuteScalar<int>() > 0;
			}
			Select select = new Select(userConnection).Column("Password")
				.From("SysLastUserPassword")
				.Where("Id").In(GetLastUserPasswordsSelect(userConnection,
					passwordHistoryRecordCount, userIdSelect))
			as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						string storedPassword = reader.GetColumnValue<string>("Password");
						if (PasswordCryptoProvider.Validate(newPassword, storedPassword)) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A setting value of 0 turns the rule off. On failure the localized message is formatted
		/// with the setting value and appended on a new line; e.g. MinPasswordLength 8 and "abc"
		/// fail because 3 &lt; 8, and the message gets 8.
		/// </summary>
		private static bool ValidatePasswordProperty(string code, string messageTplResourceName, UserConnection uc,
				StringBuilder validationMessage, Func<int, bool> validator) {
			int value = SysSettings.GetValue<int>(uc, code, 0);
			if (value == 0 || validator(value)) {
				return true;
			}
			validationMessage.Append("\n");
			var localizableStr = new LocalizableString("DorraVex.Core",
				"PasswordUtilities.Exception." + messageTplResourceName + ".Message");
			validationMessage.Append(string.Format(localizableStr, value));

			return false;
		}

		private static bool ValidateMinPasswordLength(string source, UserConnection uc,
				StringBuilder validationMessage) {
			return ValidatePasswordProperty("MinPasswordLength", "MinPasswordLengthError", uc, validationMessage,
				(count) => {
					return source.Length >= count;
				});
		}

		private static bool ValidateMinPasswordLowercaseCharCount(string source, UserConnection uc,
				StringBuilder validationMessage) {
			return ValidatePasswordProperty("MinPasswordLowercaseCharCount", "MinPasswordLowercaseCharCountError",
				uc, validationMessage, (count) => {
					return _regexLowercaseChars.Matches(source).Count >= count;
				});
		}

		private static bool ValidateMinPasswordUppercaseCharCount(string source, UserConnection uc,
				StringBuilder validationMessage) {
			return ValidatePasswordProperty("MinPasswordUppercaseCharCount", "MinPasswordUppercaseCharCountError",
				uc, validationMessage, (count) => {
					return _regexUppercaseChars.Matches(source).Count >= count;
				});
		}

		private static bool ValidateMinPasswordNumericCharCount(string source, UserConnection uc,
				StringBuilder validationMessage) {
			return ValidatePasswordProperty("MinPasswordNumericCharCount", "MinPasswordNumericCharCountError", uc,
				validationMessage, (count) => {
					return _regexNumericChars.Matches(source).Count >= count;
				});
		}

		private static bool ValidateMinPasswordSpecialCharCount(string source, UserConnection uc,
				StringBuilder validationMessage) {
			return ValidatePasswordProperty("MinPasswordSpecialCharCount", "MinPasswordSpecialCharCountError", uc,
				validationMessage, (count) => {
					return _regexSpecialChars.Matches(source).Count >= count;
				});
		}

		private static bool ValidatePasswordHistoryRecordCount(string source, UserConnection uc,
				StringBuilder validationMessage, string userName) {
			// The history check is skipped when no user name is given, because there is no user
			// whose history could be read.
			return ValidatePasswordProperty("PasswordHistoryRecordCount",
				"PasswordMatchWithOneOfPrevious", uc, validationMessage, (count) => {
					return string.IsNullOrEmpty(userName) ||
						!GetIsPasswordMatchWithPrevious(uc, userName, source, count);
				});
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Combines results with &amp;= rather than &amp;&amp;, so every rule runs and each failing
		/// rule adds its message before the single exception is thrown.
		/// </summary>
		public static void ValidatePassword(this string source, UserConnection userConnection, string userName) {
			bool valid = true;
			var validationMessage = new StringBuilder(new LocalizableString("DorraVex.Core",
				"PasswordUtilities.Exception.Validate.Message"), 2048);
			valid &= ValidateMinPasswordLength(source, userConnection, validationMessage);
			valid &= ValidateMinPasswordLowercaseCharCount(source, userConnection, validationMessage);
			valid &= ValidateMinPasswordUppercaseCharCount(source, userConnection, validationMessage);
			valid &= ValidateMinPasswordNumericCharCount(source, userConnection, validationMessage);
			valid &= ValidateMinPasswordSpecialCharCount(source, userConnection, validationMessage);
			valid &= ValidatePasswordHistoryRecordCount(source, userConnection, validationMessage, userName);
			if (!valid) {
				throw new SecurityException(
					validationMessage.ToString());
			}
		}

		public static bool GetIsPasswordExpired(this UserConnection source) {
			SysUserInfo user = source.CurrentUser;
			return UserPasswordValidator.GetIsPasswordExpired(source, user);
		}

		[Obsolete("7.16.1 | Use IPasswordValidator.GetIsPasswordExpired instead")]
		public static bool GetIsPasswordExpired(UserConnection uc, Entity sysAdminUnit) {
			// An entity that is not a SysUserInfo becomes null through the "as" cast before it is
			// passed to the validator.
			SysUserInfo user = (object)sysAdminUnit as SysUserInfo;
			return UserPasswordValidator.GetIsPasswordExpired(uc, user);
		}

		[Obsolete("7.16.1 | Use IPasswordValidator.GetIsPasswordNeedChange instead")]
		public static bool GetIsPasswordNeedChange(Entity sysAdminUnit) {
			return UserPasswordValidator.GetIsPasswordNeedChange(sysAdminUnit);
		}

		public static bool GetIsPasswordExpirationSettingsSet(UserConnection uc) {
			int passwordChangeRemiding = SysSettings.GetValue<int>(uc, "PasswordChangeReminding", 0);
			int maxPasswordAge = SysSettings.GetValue<int>(uc, "MaxPasswordAge", 0);

			// Expiration handling counts as configured only when both the reminder period and the
			// maximum age are positive.
			return passwordChangeRemiding > 0 && maxPasswordAge > 0;
		}

		public static bool GetShowPasswordReminding(UserConnection uc, DateTime passwordExpireDate, out int days) {
			int passwordChangeReminding = SysSettings.GetValue<int>(uc, "PasswordChangeReminding", 0);
			// Whole days left until expiry: with the expiry 5 days 3 hours after UtcNow, the
			// difference has Days -5, so days is 5 and the reminder shows if
			// PasswordChangeReminding is above 5. An expiry in the past gives a negative value, so
			// no reminder is shown.
			days = -(DateTime.UtcNow - passwordExpireDate).Days;

			return days >= 0 && days < passwordChangeReminding;
		}

		public static void CheckIsPasswordExpired(this UserConnection source) {
			if (GetIsPasswordExpired(source)) {
				throw new PasswordExpiredException(false);
			}
		}

		public static void CheckIsPasswordNeedChange(this UserConnection source) {
			SysUserInfo currentUser = source.CurrentUser;
			// With no current user the forced-change check is skipped.
			if (currentUser != null && UserPasswordValidator.GetIsPasswordNeedChange(currentUser)) {
				throw new PasswordExpiredException(false);
			}
		}

		public static bool UpdatePassword(UserConnection userConnection, AuthData authData) {
			string userName = authData.UserName;
			ValidatePassword(authData.UserPassword, userConnection, userName);
			// History is saved before the update so that it holds the password being replaced, not
			// the new one.
			SaveCurrentUserPreviousPassword(userConnection, userName);
			// This lookup matches the name case-insensitively, as does the update below.
			Guid contactId = (new Select(userConnection)
				.Column("SysAdminUnit", "ContactId").From("SysAdminUnit")
				.Where(Func.Upper("Name")).IsEqual(Func.Upper(Column.Parameter(userName)))
			as Select)
			.ExecuteScalar<Guid>();
			// Stores the new password as a HashText parameter and clears ForceChangePassword. The
			// change is recorded as made by the user's own contact.
			Update update = new Update(userConnection, "SysAdminUnit")
				.Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
				.Set("ModifiedById", Column.Parameter(contactId))
				.Set("UserPassword", Column.Parameter(authData.UserPassword, "HashText"))
				.Set("ForceChangePassword", Column.Parameter(false))
				.Where(Func.Upper("Name")).IsEqual(Func.Upper(Column.Parameter(userName)))
			as Update;
			int maxPasswordAge = SysSettings.GetValue<int>(userConnection, "MaxPasswordAge", 0);
			// With MaxPasswordAge 90 the new expiry is UtcNow plus 90 days; with 0 or less
			// PasswordExpireDate is left unchanged.
			if (maxPasswordAge > 0) {
				update.Set("PasswordExpireDate", Column.Parameter(DateTime.UtcNow.AddDays(maxPasswordAge)));
			}
			// Returns true when at least one SysAdminUnit row with that name was updated.
			return update.Execute() > 0;
		}

		#endregion

	}
}
