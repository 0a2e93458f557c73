namespace DorraVex.Core
{
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using System;

	/// <summary>
	/// Reports password expiry and forced-change state from user data and system settings.
	/// </summary>
	internal class UserPasswordValidator : IUserPasswordValidator
	{
		#region Methods: Public

		/// <summary>
		/// Checks whether the user password is expired or not.
		/// </summary>
		/// <param name="userConnection">The user connection.</param>
		/// <param name="userInfo">The user information.</param>
		/// <returns>Returns true if the user password is expired; otherwise false.</returns>
		public bool GetIsPasswordExpired(UserConnection userConnection, SysUserInfo userInfo) {
			int maxPasswordAge = SysSettings.GetValue(userConnection, "MaxPasswordAge", 0);
			// A MaxPasswordAge of 0 or less disables expiry, and a null userInfo counts as not
			// expired.
			return maxPasswordAge > 0 && userInfo != null && userInfo.GetTypedColumnValue<DateTime>("PasswordExpireDate") < userInfo.GetCurrentDateTime();
		}

		/// <summary>
		/// Checks is the user password must be forcibly changed.
		/// </summary>
		/// <param name="userInfo">The user information.</param>
		/// <returns>Returns true if the user password must be forcibly changed, otherwise false.</returns>
		public bool GetIsPasswordNeedChange(Entity userInfo) {
			return userInfo.GetTypedColumnValue<bool>("ForceChangePassword");
		}

		#endregion

	}
}
