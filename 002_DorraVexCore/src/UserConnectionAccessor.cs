namespace DorraVex.Core
{
	using DorraVex.Core.DI;

	/// <summary>
	/// Реализация доступа к контексту соединения с приложением.
	/// </summary>
	internal class UserConnectionAccessor : IUserConnectionAccessor
	{
		#region Properties: Public

		/// <inheritdoc />
		public SystemUserConnection SystemUserConnection =>
			CoreApiContainer.Resolve<SystemUserConnection>();

		/// <inheritdoc />
		public UserConnection UserConnection => CoreApiContainer.Resolve<UserConnection>();

		#endregion
	}
}
