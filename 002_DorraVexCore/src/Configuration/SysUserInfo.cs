namespace DorraVex.Core.Configuration
{
	using System;
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using TimeZoneConverter;

	#region Class: SysUserInfo

	/// <summary>
	/// The user of a connection: the SysAdminUnit record of the user, read at login together with the
	/// client address, the culture name and the date format code, and the user's time zone.
	/// </summary>
	public class SysUserInfo : SysAdminUnit
	{

		#region Fields: Private

		private string _timeZoneId;
		private TimeZoneInfo _timeZone;
		private string _cultureName;
		private CultureInfo _culture;

		#endregion

		#region Constructors: Public

		public SysUserInfo(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysUserInfo";
		}

		public SysUserInfo(SysUserInfo source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Address of the client the user logged in from; null when the login gave none.
		/// </summary>
		public string ClientIP => GetLoadedValue("ClientIP") as string;

		/// <summary>
		/// Code of the user's date and time format; null when the user has none.
		/// </summary>
		public string DateTimeFormatCode => GetLoadedValue("DateTimeFormatCode") as string;

		/// <summary>
		/// Time zone of the user, found by TimeZoneId; null when no time zone is loaded for the user.
		/// </summary>
		public TimeZoneInfo TimeZone {
			get {
				string timeZoneId = GetLoadedValue("TimeZoneId") as string;
				if (string.IsNullOrEmpty(timeZoneId)) {
					return null;
				}
				if (_timeZone == null || _timeZoneId != timeZoneId) {
					_timeZone = TZConvert.GetTimeZoneInfo(timeZoneId);
					_timeZoneId = timeZoneId;
				}
				return _timeZone;
			}
		}

		/// <summary>
		/// Culture of the user, found by the culture name; the default culture when no culture name
		/// is loaded for the user.
		/// </summary>
		public CultureInfo Culture {
			get {
				string cultureName = GetLoadedValue("SysCultureName") as string;
				if (string.IsNullOrEmpty(cultureName)) {
					return GeneralResourceStorage.DefCulture;
				}
				if (_culture == null || _cultureName != cultureName) {
					_culture = CultureInfo.GetCultureInfo(cultureName);
					_cultureName = cultureName;
				}
				return _culture;
			}
		}

		#endregion

		#region Methods: Private

		private object GetLoadedValue(string valueName) {
			EntityColumnValue columnValue = FindEntityColumnValue(valueName);
			return columnValue != null && columnValue.IsLoaded ? columnValue.Value : null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the current date and time in the user's time zone, or in UTC when the user has no
		/// time zone.
		/// </summary>
		public DateTime GetCurrentDateTime() {
			TimeZoneInfo timeZone = TimeZone;
			DateTime utcNow = DateTime.UtcNow;
			return timeZone == null ? utcNow : TimeZoneInfo.ConvertTimeFromUtc(utcNow, timeZone);
		}

		/// <summary>
		/// Returns the current offset of the user's time zone from UTC.
		/// </summary>
		public TimeSpan GetTimeZoneOffset() {
			TimeZoneInfo timeZone = TimeZone;
			return timeZone == null ? TimeSpan.Zero : timeZone.GetUtcOffset(DateTime.UtcNow);
		}

		public override object Clone() {
			return new SysUserInfo(this);
		}

		#endregion

	}

	#endregion

}
