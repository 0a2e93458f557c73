/*
 * Builds a UserConnection from authentication data and logs it in. The static overload packs its
 * arguments into UserConnectionProperties and passes them to the instance method. That method
 * checks the required inputs, picks the connection class by user type, resolves the time zone,
 * initializes the connection and logs it in, then runs the IP and password checks. If any of those
 * checks throws, the logged-in connection is closed before the exception is rethrown, so a caller
 * gets either a checked connection or an exception.
 */
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DI;
using System;
using System.Linq;

namespace DorraVex.Core
{
	public class UserConnectionFactory : IUserConnectionFactory
	{

		#region Methods: Private

		/// <summary>
		/// Only UserType.SSP yields an SSPUserConnection; every other user type gets the general
		/// UserConnection.
		/// </summary>
		private static UserConnection CreateUserConnectionByType(UserType type, AppConnection appConnection)
		{
			UserConnection userConnection;
			if (type == UserType.SSP) {
				userConnection = new SSPUserConnection(appConnection);
			} else {
				userConnection = new UserConnection(appConnection);
			}
			return userConnection;
		}

		/// <summary>
		/// A forced zone wins over the client offset; with neither, the result is null, and
		/// CreateUserConnection passes that null on to Login.
		/// </summary>
		private static TimeZoneInfo GetTimeZoneInfo(TimeZoneInfo forceTimeZone, AuthData authData)
		{
			var timeZoneInfo = (TimeZoneInfo)null;
			if (forceTimeZone != null) {
				timeZoneInfo = forceTimeZone;
			} else if (authData.TimeZoneOffset.HasValue){
				// The client offset is negated before the lookup: a TimeZoneOffset of -180 is
				// searched as +180 minutes, that is UTC+3.
				timeZoneInfo = FindTimeZoneByOffset(-authData.TimeZoneOffset.Value);
			}
			return timeZoneInfo;
		}

		/// <summary>
		/// Compares whole minutes of the base offset, so daylight saving is ignored; when several
		/// zones share an offset, the order of GetSystemTimeZones decides, and when none match the
		/// result is null.
		/// </summary>
		internal static TimeZoneInfo FindTimeZoneByOffset(int offset)
		{
			return TimeZoneInfo.GetSystemTimeZones()
				.FirstOrDefault(timeZone => ((int)timeZone.BaseUtcOffset.TotalMinutes == offset));
		}

		/// <summary>
		/// The mapping goes by the runtime class name alone, so a subclass with any other name
		/// falls to General.
		/// </summary>
		internal static UserType GetUserType(IUserConnection userConnection) {
			string userConnectionClassName = userConnection.GetType().Name;
			switch (userConnectionClassName) {
				case "UserConnection": return UserType.General;
				case "SSPUserConnection": return UserType.SSP;
				default: return UserType.General;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// IsMobileClient and CheckPasswordExpiry keep their default false here, so this entry
		/// point never initializes mobile properties and never checks the password.
		/// </summary>
		public static UserConnection CreateUserConnection(AppConnection appConnection, AuthData authData,
				string sessionId, string clientIP, string userAgent,
				TimeZoneInfo timeZone = null, bool logSessionStart = true) {
			var factory = new UserConnectionFactory();
			return factory.CreateUserConnection(new UserConnectionProperties {
				AppConnection = appConnection,
				AuthData = authData,
				SessionId = sessionId,
				ClientIP = clientIP,
				UserAgent = userAgent,
				TimeZone = timeZone,
				LogSessionStart = logSessionStart
			});
		}

		public static UserType GetUserType(UserConnection userConnection) {
			string userConnectionClassName = userConnection.GetType().Name;
			switch (userConnectionClassName) {
				case "UserConnection": return UserType.General;
				case "SSPUserConnection": return UserType.SSP;
				default: return UserType.General;
			}
		}

		public UserConnection CreateUserConnection(UserConnectionProperties properties) {
			AppConnection appConnection = properties.AppConnection;
			AuthData authData = properties.AuthData;
			string sessionId = properties.SessionId;
			// These checks run before any connection object exists, so a failure leaves nothing to
			// close; a blank or whitespace session id is rejected the same way as a null one.
			if (appConnection == null) {
				throw new ArgumentNullException("appConnection");
			}
			if (authData == null) {
				throw new ArgumentNullException("authData");
			}
			if (string.IsNullOrWhiteSpace(sessionId)) {
				throw new ArgumentNullException("sessionId");
			}
			UserConnection userConnection = CreateUserConnectionByType(authData.UserType, appConnection);
			TimeZoneInfo timeZoneInfo = GetTimeZoneInfo(properties.TimeZone, authData);
			// The force flag is set only when the caller supplied a zone, not when the zone came
			// from the client offset.
			if (properties.TimeZone != null) {
				userConnection.SetForceUseTimeZone(true);
			}
			if (properties.IsMobileClient) {
				userConnection.InitializeMobileClientProperties();
			}
			userConnection.InitializeExternalAccessInfo(authData.ExternalAccessId);
			userConnection.Initialize();
			userConnection.SessionId = sessionId;
			userConnection.Login(authData.UserName, timeZoneInfo, properties.ClientIP, properties.UserAgent,
				properties.LogSessionStart);
			// The checks run on the already logged-in connection; any exception closes that
			// session with SystemCloseSession and is rethrown unchanged, so no open session is
			// left behind for a caller that receives an error.
			try {
				if (appConnection.UseIPRestriction) {
					IpSecurityUtilities.CheckAccessAllowedByIP(userConnection, properties.ClientIP);
				}
				if (properties.CheckPasswordExpiry) {
					// Expiry and forced change are checked only for providers listed in
					// InternalPasswordProvidersNames; for other providers the CheckPasswordExpiry
					// flag has no effect.
					if (PasswordUtilities.InternalPasswordProvidersNames.Contains(authData.ProviderName)) {
						PasswordUtilities.CheckIsPasswordExpired(userConnection);
						PasswordUtilities.CheckIsPasswordNeedChange(userConnection);
					}
				}
			} catch {
				userConnection.Close(SessionEndMethod.SystemCloseSession, true);
				throw;
			}
			return userConnection;
		}

		#endregion

	}
}
