namespace DorraVex.Core.Packages
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;

	#region Class: PackageLocker

	/// <summary>
	/// Оболочка для заглушки, которая инкапсулирует взаимодействие между прикладным кодом и <see cref="IDBLockerManager"/>,
	/// <see cref="ILockerManager"/>.
	/// </summary>
	internal class PackageLocker : IPackageLocker
	{

		#region Fields: Private

		/// <summary>
		/// Параметр, который разрешает использование конфигурационных настроек.
		/// </summary>
		private readonly bool _useAppSettings;

		/// <summary>
		/// Обработчик блокировки в БД.
		/// </summary>
		private readonly IDBLockerManager _dbLockerManager;

		/// <summary>
		/// Обработчик блокировки внешнего хранилища.
		/// </summary>
		private readonly ILockerManager _lockerManager;

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор обертки для менеджера, который предоставляет методы для работы с заглушкой пакета исходного кода в хранилице и
		/// БД.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		/// <param name="useAppSettings">Параметр, указывающий, будут ли использоваться конфигурационные настройки.</param>
		/// <param name="lockerManager">Обработчик блокировки внешнего хранилища.</param>
		/// <param name="dbLockerManager">Обработчик блокировки в БД.</param>
		public PackageLocker(UserConnection userConnection, bool useAppSettings,
			ILockerManager lockerManager, IDBLockerManager dbLockerManager)
		{
			// All three dependencies are checked here so later lock and unlock calls can use them
			// without null checks.
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNull(lockerManager, nameof(lockerManager));
			ValidateUtilities.CheckArgumentNull(dbLockerManager, nameof(dbLockerManager));
			_userConnection = userConnection;
			_useAppSettings = useAppSettings;
			_lockerManager = lockerManager;
			_dbLockerManager = dbLockerManager;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Обработчик блокировки в БД.
		/// </summary>
		protected IDBLockerManager DBLockerManager
		{
			get { return _dbLockerManager; }
		}

		/// <summary>
		/// Обработчик блокировки внешнего хранилища.
		/// </summary>
		protected ILockerManager LockerManager
		{
			get { return _lockerManager; }
		}

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		protected UserConnection UserConnection
		{
			get { return _userConnection; }
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Устанавливает статус пакета на заблокирован в БД.
		/// </summary>
		/// <param name="package">Пакет.</param>
		private void LockPackageInDb(SysPackage package)
		{
			DBLockerManager.SetPackageIsLockedStatus(package.Id, true);
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Возвращает пакет по его имени.
		/// </summary>
		/// <param name="packageName">Имя пакета.</param>
		/// <returns>Пакет.</returns>
		protected SysPackage GetPackage(string packageName)
		{
			// Lookup goes through the virtual FindPackage so a derived class can supply packages
			// without a database fetch.
			SysPackage package = this.FindPackage(packageName);
			if (package == null)
			{
				// Lock and unlock both throw here before touching either lock store, so an unknown
				// name changes nothing.
				throw new ItemNotFoundException(packageName);
			}
			return package;
		}

		/// <summary>
		/// Функция, которая возвращает значение, определяющее будет ли использоваться блокировка в хранилище исходного кода.
		/// </summary>
		/// <param name="package">Пакет.</param>
		/// <returns>Если значение истинное, то будет использоваться блокировка в хранилище исходного кода.</returns>
		protected bool CheckIfPackageCanBeLockedInSourceControlStorage(SysPackage package)
		{
			return false;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Возвращает пакет по его имени.
		/// </summary>
		/// <param name="packageName">Имя пакета.</param>
		/// <returns>Пакет.</returns>
		internal virtual SysPackage FindPackage(string packageName)
		{
			// The lookup is scoped to the current workspace, so a package with the same name in
			// another workspace is not matched.
			var filters = new System.Collections.Generic.Dictionary<string, object> {
					{ "Name", packageName },
					{ "SysWorkspace", UserConnection.Workspace.Id }};
			var package = new SysPackage(UserConnection);
			if (!package.FetchFromDB(filters, true))
			{
				return null;
			}
			return package;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Ставит пакет в блокировку.
		/// </summary>
		/// <param name="packageName">Имя пакета.</param>
		/// <param name="message">Сообщение о невозможности установки блокировки.</param>
		/// <returns><see langword="true"/> - блокировка установлена <see langword="false"/> - блокировка не установлена.
		/// </returns>
		public bool TryLockPackage(string packageName, out string message)
		{
			// The message is only set by the storage locker; on the database-only path it stays
			// null.
			message = null;
			SysPackage package = GetPackage(packageName);
			// When storage locking applies, the database flag is set only after the storage lock
			// succeeds. A failed storage lock leaves both stores unlocked, and the message carries
			// the reason.
			if (CheckIfPackageCanBeLockedInSourceControlStorage(package))
			{
				bool result = LockerManager.TryLockPackage(packageName, out message);
				if (result)
				{
					LockPackageInDb(package);
				}
				return result;
			}
			else
			{
				// Without storage locking, only the database flag is set, and the call reports
				// success whenever the package exists.
				LockPackageInDb(package);
				return true;
			}
		}

		/// <summary>
		/// Удаляет блокировку пакета.
		/// </summary>
		/// <param name="packageName">Имя пакета.</param>
		public void UnlockPackage(string packageName)
		{
			SysPackage package = GetPackage(packageName);
			// The storage lock is released before the database flag is cleared. If the storage
			// unlock throws, the database still shows the package as locked.
			LockerManager.UnlockPackage(packageName);
			DBLockerManager.SetPackageIsLockedStatus(package.Id, false);
		}

		#endregion

	}

	#endregion

}
