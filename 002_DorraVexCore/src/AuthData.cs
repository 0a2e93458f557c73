/*
 * Holds sign-in details and converts them to and from one string joined by "##". ToString writes
 * the fields in a fixed order: user name, workspace, culture name, time zone offset, provider,
 * stay-signed-in flag, redirect link, numeric user type, state hash and external access id. The
 * cookie id is added last when GlobalAppSettings.UseAuthCookieId is on. FromString reads the same
 * fields back by position.
 */
namespace DorraVex.Core
{

	#region Using directives

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;

	#endregion

	public class AuthData
	{

		internal bool UseCredentialsInput { get; set; }
		public Dictionary<string, object> ClaimList { get; set; }
		public string UserName { get; set; }
		public string UserPassword { get; set; }
		public CultureInfo UserCulture { get; set; }
		public string ProviderName { get; set; }
		public string WorkspaceName { get; set; }
		public int? TimeZoneOffset { get; set; }
		public bool StaySignedIn { get; set; }
		public Guid CookieId { get; internal set; } = Guid.NewGuid();
		public string RedirectLink { get; set; }
		public UserType UserType { get; set; }

		public string UserStateHash { get; set; }
		
		public Guid ExternalAccessId { get; set; }

		private static void AppendElement(StringBuilder source, object element) {
			source.Append("##");
			source.Append(element);
		}

		/// <summary>
		/// Returns null for null or empty input, for fewer than six parts, or when the offset or
		/// the flag does not parse. An unknown culture name or user type throws instead.
		/// </summary>
		public static AuthData FromString(string strAuthData) {
			if (string.IsNullOrEmpty(strAuthData)) {
				return null;
			}
			string[] items = strAuthData.Split(new[] {"##"}, StringSplitOptions.None);
			int itemsCount = items.Length;
			if (itemsCount >= 6) {
				// The offset keeps the redirect link and user type at positions 6 and 7. For 8
				// parts the offset is 0, so they are items[6] and items[7]. For 10 parts the
				// offset is 2, giving items[10-2-2]=items[6]. For 11 parts (with a cookie id) the
				// offset is 3, giving items[6] again.
				int offset = itemsCount > 8 ? itemsCount - 8 : 0;
				var authData = new AuthData {
					UserName = items[0],
					WorkspaceName = items[1],
					UserCulture = new CultureInfo(items[2]),
					ProviderName = items[4],
					RedirectLink = items[itemsCount - 2 - offset],
					UserType = (UserType)Enum.Parse(typeof(UserType), items[itemsCount - 1 - offset])
				};
				if (itemsCount > 8) {
					authData.UserStateHash = items[8];
				}
				if (itemsCount > 9 && Guid.TryParse(items[9], out Guid guid)) {
					authData.ExternalAccessId = guid;
				}
				if (GlobalAppSettings.UseAuthCookieId && itemsCount > 10 && Guid.TryParse(items[10], out Guid cookieId )) {
					authData.CookieId = cookieId;
				}
				if (!int.TryParse(items[3], out int timeZoneOffset)) {
					return null;
				}
				authData.TimeZoneOffset = timeZoneOffset;
				if (!bool.TryParse(items[5], out bool staySignedIn)) {
					return null;
				}
				authData.StaySignedIn = staySignedIn;
				return authData;
			}
			return null;
		}

		public override string ToString() {
			var source = new StringBuilder(UserName);
			AppendElement(source, WorkspaceName);
			AppendElement(source, UserCulture?.Name ?? string.Empty);
			AppendElement(source, TimeZoneOffset);
			AppendElement(source, ProviderName);
			AppendElement(source, StaySignedIn);
			AppendElement(source, RedirectLink);
			// The user type is written as its integer; Enum.Parse in FromString accepts that
			// numeric text.
			AppendElement(source, (int)UserType);
			AppendElement(source, UserStateHash);
			AppendElement(source, ExternalAccessId);
			if (GlobalAppSettings.UseAuthCookieId) {
				AppendElement(source, CookieId);
			}
			return source.ToString();
		}
	}

}
