/*
 * Exposes the id of the user behind a UserConnection through ICurrentUserInfo. The connection goes
 * through ValidateUtilities.CheckArgumentNull once, at construction. UserId reads CurrentUser.Id
 * on every access, so it follows whatever user the connection currently holds.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core
{

	using DorraVex.Core.Process;
	
	#region Class: CurrentUserInfo

	/// <summary>
	/// Current user meta information.
	/// </summary>
	internal class CurrentUserInfo : ICurrentUserInfo
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public CurrentUserInfo(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Public

		public Guid UserId => _userConnection.CurrentUser.Id;

		#endregion
	}

	#endregion

}
