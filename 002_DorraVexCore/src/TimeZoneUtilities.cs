namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using TimeZoneConverter;

	#region Class: TimeZoneUtilities

	public static class TimeZoneUtilities
	{

		private static readonly Dictionary<string, string> _additionalTimeZones = new Dictionary<string, string> {
			{ "South Sudan Standard Time", "Africa/Juba" },
			{ "Yukon Standard Time", "America/Whitehorse" }
		};

		#region Methods: Internal

		/// <summary>
		/// Converts Windows timezone ID to IANA timezone ID.
		/// </summary>
		/// <param name="windowsTimeZoneId">Windows timezone ID.</param>
		/// <returns>IANA timezone ID.</returns>
		internal static string GetIanaTimeZoneIdFromWindows(string windowsTimeZoneId) {
			// An ID that is already IANA is returned as is, so callers may pass either form.
			if (TZConvert.KnownIanaTimeZoneNames.Contains(windowsTimeZoneId)) {
				return windowsTimeZoneId;
			}
			if (_additionalTimeZones.ContainsKey(windowsTimeZoneId)) {
				return _additionalTimeZones[windowsTimeZoneId];
			}
			// "001" asks for the default (world) region mapping of the Windows zone.
			return TZConvert.WindowsToIana(windowsTimeZoneId, "001");
		}

		/// <summary>
		/// Converts IANA timezone ID to Windows timezone ID.
		/// </summary>
		/// <param name="ianaTimeZoneId">IANA timezone ID.</param>
		/// <returns>Windows timezone ID.</returns>
		internal static string GetWindowsTimeZoneIdFromIana(string ianaTimeZoneId) {
			// A Windows ID is returned unchanged, so the conversion is safe to apply twice.
			if (TZConvert.KnownWindowsTimeZoneIds.Contains(ianaTimeZoneId)) {
				return ianaTimeZoneId;
			}
			return TZConvert.IanaToWindows(ianaTimeZoneId);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets time zone info of the user who started the application.
		/// </summary>
		/// <param name="userConnection">The object that represents the user connection to the application.</param>
		/// <returns><see cref="T:System.TimeZoneInfo" />.</returns>
		public static TimeZoneInfo GetUserTimeZone(UserConnection userConnection) {
			TimeZoneInfo result = userConnection.CurrentUser.TimeZone;
			if (result != null) {
				return result;
			}
			// Reached only when the user has no zone; result is always null at this point.
			return TZConvert.GetTimeZoneInfo(userConnection.GetDefaultTimeZone(result));
		}

		/// <summary>
		/// Converts a <see cref="DateTime" /> value with time zone being current user time UTC
		/// </summary>
		/// <param name="userConnection">The object that represents the user connection to the application.</param>
		/// <param name="dateTimeLocal">Date and time value.</param>
		/// <returns><see cref="DateTime" /> with UTC time zone.</returns>
		public static DateTime ConvertToUtc(UserConnection userConnection, DateTime dateTimeLocal) {
			// DateTime.MinValue passes through unchanged, since shifting it by a positive offset
			// would fall below the DateTime range.
			if (dateTimeLocal == DateTime.MinValue) {
				return DateTime.MinValue;
			}
			TimeZoneInfo timeZoneInfo = GetUserTimeZone(userConnection);
			// SpecifyKind forces Unspecified so the value is read as wall-clock time in the user's
			// zone; a Utc or Local kind could make ConvertTimeToUtc throw or ignore the zone.
			return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTimeLocal, DateTimeKind.Unspecified), timeZoneInfo);
		}

		/// <summary>
		/// Converts UTC <see cref="DateTime" /> to local current user's.
		/// </summary>
		public static DateTime ConvertFromUtc(UserConnection userConnection, DateTime dateTimeLocal) {
			if (dateTimeLocal == DateTime.MinValue) {
				return DateTime.MinValue;
			}
			TimeZoneInfo timeZoneInfo = GetUserTimeZone(userConnection);
			// Kind is reset to Unspecified so a value tagged Local is still treated as UTC here
			// instead of being rejected by ConvertTimeFromUtc.
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dateTimeLocal, DateTimeKind.Unspecified), timeZoneInfo);
		}

		/// <summary>
		/// Gets time zone info by specified ID.
		/// </summary>
		/// <param name="timeZoneId">Identifier of time zone.</param>
		/// <returns><see cref="T:System.TimeZoneInfo" />.</returns>
		public static TimeZoneInfo GetTimeZoneInfo(string timeZoneId) {
			ValidateUtilities.CheckArgumentNullOrEmpty(timeZoneId, "timeZoneId");
			var ianaTimeZoneId = timeZoneId;
			// "posix/Europe/Kyiv" becomes "Europe/Kyiv", since the prefixed form is not looked up
			// directly.
			if (timeZoneId.StartsWith("posix/")) {
				ianaTimeZoneId = timeZoneId.Substring("posix/".Length, timeZoneId.Length - "posix/".Length);
			}
			// This name is mapped onto the Windows ID "E. Europe Standard Time" before lookup.
			if (string.Compare(timeZoneId, "Eastern European Standard Time", StringComparison.OrdinalIgnoreCase) == 0) {
				ianaTimeZoneId = "E. Europe Standard Time";
			}
			try {
				return TZConvert.GetTimeZoneInfo(ianaTimeZoneId);
			} catch (TimeZoneNotFoundException ex) {
				// The message names the ID as the caller passed it, before any prefix or alias
				// rewrite.
				throw new TimeZoneNotFoundException(
					string.Format((string)new LocalizableString("DorraVex.Core", "TimeZoneUtilities.Exception.TimeZoneNotFound"), timeZoneId), ex);
			}
		}

		#endregion

	}

	#endregion

}
