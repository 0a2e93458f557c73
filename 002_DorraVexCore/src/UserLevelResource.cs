/*
 * Base for resources fetched for a user connection; all of them report that they are not
 * cacheable.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;

	public abstract class UserLevelResource : BaseResourceFetcher
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Protected

		protected UserLevelResource(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Public

		public override bool IsCacheable => false;

		public UserConnection UserConnection {
			get {
				// Each read of this property sets GeneralResourceStorage.CurrentCulture to the
				// connection user's culture as a side effect.
				GeneralResourceStorage.CurrentCulture = _userConnection.CurrentUser.Culture;
				return _userConnection;
			}
		}

		#endregion

	}

}
