namespace DorraVex.Core.Packages
{
	using System;

	using DorraVex.Common;
	using DorraVex.Core;

	/// <summary>
	/// Реализует фабрику по созданию объекта для работы с хранилищем пакетов.
	/// </summary>
	/// <seealso cref="PackageStorage"/>
	internal class PackageStorageFactory : IPackageStorageFactory
	{
		#region Fields: Private

		/// <summary>
		/// Required for database-backed stores; checked non-null in the constructor.
		/// </summary>
		private readonly AppConnection _appConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageStorageFactory"/>.
		/// </summary>
		/// <param name="appConnection">Соединение с приложением.</param>
		public PackageStorageFactory(AppConnection appConnection) {
			ValidateUtilities.CheckArgumentNull(appConnection, "appConnection");
			_appConnection = appConnection;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает объект для работы с файловым хранилищем пакетов в файле формата ZIP.
		/// </summary>
		/// <param name="storageDirectory">Каталог для работы с файлом формата ZIP.</param>
		/// <param name="sourceRepositoryUri">Ссылка на исходный репозиторий пакетов, с которого был
		/// загружен пакет.</param>
		/// <exception cref="ArgumentException">Каталог хранилища(<see cref="storageDirectory"/>)
		/// не найден.</exception>
		/// <returns>Объект для работы с хранилищем пакетов.</returns>
		public PackageStorage Create(string storageDirectory, string sourceRepositoryUri) {
			// The Uri constructor throws when the repository string is null or not an absolute
			// URI, before any storage is created.
			var sourceRepositoryUriComposite = new Uri(sourceRepositoryUri);
			return new PackageZipFileStorage(storageDirectory, sourceRepositoryUriComposite);
		}

		/// <summary>
		/// Создает объект для работы с файловым хранилищем пакетов.
		/// </summary>
		/// <param name="storageDirectory">Каталог для работы с файлом формата ZIP.</param>
		/// <exception cref="ArgumentException">Каталог хранилища(<see cref="storageDirectory"/>)
		/// не найден.</exception>
		/// <returns>Объект для работы с хранилищем пакетов.</returns>
		public PackageStorage Create(string storageDirectory) {
			return new PackageFileStorage(storageDirectory);
		}

		/// <summary>
		/// Создает объект для работы с хранилищем пакетов в базе данных текущего приложения.
		/// </summary>
		/// <returns>Объект для работы с хранилищем пакетов.</returns>
		public PackageStorage Create() {
			// Uses the workspace of the application connection, so the store covers only that
			// workspace.
			return new PackageDBStorage(_appConnection, _appConnection.Workspace.Id);
		}

		/// <summary>
		/// Создает объект для работы с хранилищем одного пакета в базе данных текущего приложения.
		/// </summary>
		/// <param name="packageUId">Уникальный идентификатор пакета.</param>
		/// <returns>Объект для работы с хранилищем пакетов.</returns>
		public PackageStorage CreateSinglePackageStorage(Guid packageUId) {
			// Reads WorkspaceId directly, while Create reads Workspace.Id.
			return new SinglePackageDBStorage(_appConnection, _appConnection.WorkspaceId, packageUId);
		}
		#endregion
	}
}
