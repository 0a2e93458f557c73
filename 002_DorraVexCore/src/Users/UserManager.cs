namespace DorraVex.Core.Users
{
	using DorraVex.Core;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Обеспечивает работу с участниками безопасности.
	/// </summary>
	internal class UserManager : IUserManager
	{
		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует экземпляр класса
		/// <see cref="DorraVex.Core.Users.UserManager"/>.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение доступа к данным.
		/// </param>
		public UserManager(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="IUserManager.TryGetUser(string, UserType, out SysAdminUnit)"/>
		public bool TryGetUser(string name, UserType type, out SysAdminUnit sysAdminUnit) {
			// Null from the lookup means no user of that name and type; the out value is then
			// null.
			sysAdminUnit = (SysAdminUnit)SysAdminUnit.GetUser(_userConnection, name, type);
			return sysAdminUnit != null;
		}

		/// <inheritdoc cref="IUserManager.TryGetUserIgnoreType(string, out SysAdminUnit)"/>
		public bool TryGetUserIgnoreType(string name, out SysAdminUnit sysAdminUnit) {
			// Matches by name alone, whatever the user type.
			sysAdminUnit = SysAdminUnit.GetUserIgnoreType(_userConnection, name);
			return sysAdminUnit != null;
		}

		#endregion
	}
}
