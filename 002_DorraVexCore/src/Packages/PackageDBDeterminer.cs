namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;

	#endregion

	/// <inheritdoc cref="IPackageDBDeterminer" />
	internal class PackageDBDeterminer : IPackageDBDeterminer, IEditablePackageDeterminer
	{
		#region Fields: Private

		/// <summary>
		/// Код системной настройки пользовательского пакета компании.
		/// </summary>
		private const string MaintainerSysSettingCode = "Maintainer";

		/// <summary>
		/// Код системной настройки идентификатора текущего пакета.
		/// </summary>
		private const string CurrentPackageIdSysSettingCode = "CurrentPackageId";

		/// <summary>
		/// Код системной настройки уникального идентификатора пользовательского пакета.
		/// </summary>
		private const string CustomPackageUIdSysSettingsCode = "CustomPackageUId";

		/// <summary>
		/// Контекст пользователя.
		/// </summary>
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PackageDBDeterminer"/>.
		/// </summary>
		/// <param name="userConnection">Контекст пользователя.</param>
		public PackageDBDeterminer(UserConnection userConnection) {
			// The connection is required because every check reads system settings through it.
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}
		
		#endregion

		#region Methods: Public

		/// <summary>
		/// Определяет, является ли пакет данных доступным для изменения.
		/// </summary>
		/// <param name="packageInfo">Информация о пакете данных.</param>
		/// <returns>True - пакет доступен для изменения. False - пакет недоступен для изменения.</returns>
		public bool GetIsPackageWritable(PackageDBInfo packageInfo) {
			ValidateUtilities.CheckArgumentNull(packageInfo, "packageInfo");
			// An unset Maintainer setting reads as an empty string, and the constructor of
			// PackageDBInfo rejects an empty maintainer, so then no package matches.
			var maintainer = SysSettings.GetValue(_userConnection, MaintainerSysSettingCode, string.Empty);
			// Both conditions must hold: same maintainer as the company setting and installed from
			// source control; a matching package of any other install type stays read-only.
			return (packageInfo.Maintainer == maintainer) && (packageInfo.InstallType == SysPackageInstallType.SourceControl);
		}

		/// <summary>
		/// Получает идентификатор пакета поведение по умолчанию.
		/// </summary>
		/// <returns>Уникальный идентификатор текущего пакета определённого пользователя.</returns>
		public Guid GetDefaultUserPackageUId() {
			// Falls back to the custom package UId only when CurrentPackageId is unset or empty;
			// the result can still be Guid.Empty if neither setting holds a value.
			Guid packageUId = SysSettings.GetValue(_userConnection, CurrentPackageIdSysSettingCode, Guid.Empty);
			if (packageUId.IsEmpty()) {
				packageUId = GetCustomPackageUId();
			}
			return packageUId;
		}

		/// <summary>
		/// Получает уникальный идентификатор пакета для изменений компании.
		/// </summary>
		/// <returns>Уникальный идентификатор пакета для изменений компании.</returns>
		public Guid GetCustomPackageUId() {
			return SysSettings.GetValue(_userConnection, CustomPackageUIdSysSettingsCode, Guid.Empty);
		}

		/// <inheritdoc cref="IEditablePackageDeterminer.GetIsPackageEditable(Package)"/>
		public bool GetIsPackageEditable(Package package) {
			return package.IsUnderSourceControl;
		}

		#endregion
	}
}
