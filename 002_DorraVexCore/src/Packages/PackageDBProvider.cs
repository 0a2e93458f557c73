/*
 * Answers package questions for the current user's workspace by querying SysPackage through the
 * user connection: names, Ids, existence, the custom package, and whether a package is foreign. A
 * package counts as foreign unless its maintainer equals the connection's maintainer and its
 * install type is SourceControl. Results of the foreign check by UId are cached per session in a
 * Guid-to-bool dictionary kept in session data, so later checks for the same UId skip the
 * database. Entity lookups build SysPackage objects or delegate to PackageDBStorage.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Collections.ObjectModel;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;

	#endregion

	/// <inheritdoc cref="Packages.IPackageProvider" />
	internal class PackageDBProvider : IPackageProvider {

		#region Fields: Internal

		/// <summary>
		/// Имя пользовательской настройки, содержащей Id пользовательского пакета.
		/// </summary>
		internal const string CustomPackageUIdSettingsName = "CustomPackageUId";

		/// <summary>
		/// Имя свойства данных сессии, содержащего информацию о пакетах c посторонним разработчиком.
		/// </summary>
		internal const string IsOtherMaintainerPackagesKeyName = "IsOtherMaintainerPackages";

		#endregion

		#region Fields: Private
		private readonly UserConnection _userConnection;
		#endregion

		#region Constructors: Public
		public PackageDBProvider(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}
		#endregion


		#region Methods: Private

		/// <summary>
		/// Returns the dictionary cached in the session when one is stored. Otherwise it returns a
		/// new empty dictionary that is not stored until it is passed to
		/// SetIsForeignMaintainerPackages.
		/// </summary>
		private Dictionary<Guid, bool> GetIsForeignMaintainerPackages() {
			if (_userConnection.SessionData[IsOtherMaintainerPackagesKeyName] is Dictionary<Guid, bool> isOtherMaintainerPackages) {
				return isOtherMaintainerPackages;
			}
			return new Dictionary<Guid, bool>();
		}

		private void SetIsForeignMaintainerPackages(Dictionary<Guid, bool> isOtherMaintainerPackages) {
			// A null or empty dictionary is never written, so the session key stays absent until
			// at least one result has been cached.
			if (isOtherMaintainerPackages == null || isOtherMaintainerPackages.Count == 0) {
				return;
			}
			((IBaseStore)_userConnection.SessionData)[IsOtherMaintainerPackagesKeyName] = isOtherMaintainerPackages;
		}

		#endregion


		#region Methods: Internal

		/// <summary>
		/// Получает признак, что пакет принадлежит стороннему разработчику.
		/// </summary>
		/// <param name="select">Запрос получения данных пакета - имя поставщика и признак установки пакета со стороны.</param>
		/// <param name="processCache">Обработчик кеширования результата типа bool.</param>
		/// <returns>Результат выполнения метода всегда истина если maintainer пакета отличен от maintainer текущей системы.</returns>
		internal bool GetIsPackageForeign(Select select, Action<bool> processCache = null) {
			// Only the first row is read. With no row, the cache callback is skipped and false is
			// returned, so an unknown package reads as not foreign and is not cached.
			using (var dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader result = select.ExecuteReader(dbExecutor)) {
					if (result.Read()) {
						string maintainer = result.GetColumnValue<string>("Maintainer");
						var installType = result.GetColumnValue<SysPackageInstallType>("InstallType");
						var isForeignPackage = GetIsPackageForeign(maintainer, installType);
						processCache?.Invoke(isForeignPackage);
						return isForeignPackage;
					}
				}
			}
			return false;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="Packages.IPackageProvider.GetIsPackageForeignByUId(Guid)" />
		public bool GetIsPackageForeignByUId(Guid packageUId) {
			// An empty UId is answered as not foreign without touching the cache or the database.
			if (packageUId.IsEmpty()) {
				return false;
			}

			Dictionary<Guid, bool> isForeignMaintainerPackages = GetIsForeignMaintainerPackages();
			if (isForeignMaintainerPackages.TryGetValue(packageUId, out bool cachedResult)) {
				return cachedResult;
			}

			var select = new Select(_userConnection)
				.Column("Maintainer")
				.Column("InstallType")
				.From("SysPackage")
				.Where("UId").IsEqual(new QueryParameter(packageUId))
				.And("SysWorkspaceId").IsEqual(new QueryParameter(_userConnection.Workspace.Id)) as Select;

			// The callback runs only when a row is found: it adds the answer and writes the
			// dictionary back to session data, so later calls for this UId return from the cache.
			return GetIsPackageForeign(select, resultRequest => {
				isForeignMaintainerPackages.Add(packageUId, resultRequest);
				SetIsForeignMaintainerPackages(isForeignMaintainerPackages);
			});
		}

		/// <inheritdoc cref="Packages.IPackageProvider.GetCustomPackageUId()" />
		public Guid GetCustomPackageUId() {
			// When the settings-engine feature is on, the value comes from system settings with
			// Guid.Empty as the default. Otherwise it comes from user settings, where a missing
			// setting also yields Guid.Empty.
			if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
				return SysSettings.GetValue(_userConnection, CustomPackageUIdSettingsName, Guid.Empty);
			}
			if (!_userConnection.GetSettingsValueExists(CustomPackageUIdSettingsName)) {
				return Guid.Empty;
			}
			return (Guid)_userConnection.GetSettingsValue(CustomPackageUIdSettingsName);
		}

		/// <inheritdoc cref="Packages.IPackageProvider.GetPackageNameById(Guid)" />
		public string GetPackageNameById(Guid packageId) {
			// The query matches on Id only, with no workspace condition. When no row is found, an
			// ItemNotFoundException carrying the Id is thrown instead of returning null.
			var select = (Select)new Select(_userConnection)
				.Column("Name")
				.From("SysPackage")
				.Where("Id").IsEqual(Column.Parameter(packageId));
			using (var dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader result = select.ExecuteReader(dbExecutor)) {
					if (result.Read()) {
						return result.GetColumnValue<string>("Name");
					}
				}
			}
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "WorkspaceUtilities.Exception.PackageByIdNotFound"),
				packageId.ToString());
		}

		/// <inheritdoc cref="Packages.IPackageProvider.GetPackageNames()" />
		public IEnumerable<string> GetPackageNames() {
			var packageList = new Collection<string>();
			var select = (Select)new Select(_userConnection)
				.Column("Name")
				.From("SysPackage")
				.Where("SysWorkspaceId").IsEqual(new QueryParameter(_userConnection.Workspace.Id));
			using (var dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader result = select.ExecuteReader(dbExecutor)) {
					while (result.Read()) {
						packageList.Add(result.GetColumnValue<string>("Name"));
					}
				}
			}
			// The immutable hash set collapses duplicate names, so two packages with the same name
			// give one entry, and reader order is not kept.
			return packageList.ToImmutableHashSet();
		}

		/// <inheritdoc cref="Packages.IPackageProvider.GetIsPackageForeign(string, DorraVex.Common.SysPackageInstallType)" />
		public bool GetIsPackageForeign(string maintainer, SysPackageInstallType installType) {
			// Throws when the connection has no maintainer. For example, with connection
			// maintainer "A", package "A" with SourceControl gives false, while package "A" with
			// any other install type, or package "B", gives true.
			if (string.IsNullOrWhiteSpace(_userConnection.Maintainer)) {
				throw new ApplicationException(
					new LocalizableString("DorraVex.Core", "PackageDBProvider.Exception.MaintainerNotSet"));
			}
			return maintainer != _userConnection.Maintainer || installType != SysPackageInstallType.SourceControl;
		}

		/// <inheritdoc cref="Packages.IPackageProvider.GetCustomPackageId" />
		public Guid GetCustomPackageId() {
			// The custom package UId comes from the settings, and then its Id is looked up within
			// the current workspace.
			var packageUId = GetCustomPackageUId();
			var workspaceId = _userConnection.Workspace.Id;
			var queryPackageId = (Select)new Select(_userConnection)
				.Column("Id").As("Id")
				.From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(packageUId))
				.And("SysWorkspaceId").IsEqual(Column.Parameter(workspaceId));
			return queryPackageId.ExecuteScalar<Guid>();
		}

		/// <inheritdoc cref="Packages.IPackageProvider.CreatePackage" />
		public SysPackage CreatePackage() {
			return new SysPackage(_userConnection);
		}

		/// <inheritdoc cref="Packages.IPackageProvider.FindPackage(string)" />
		public SysPackage FindPackage(string name) {
			// Filters on Name and the SysWorkspace column. It returns null when nothing is
			// fetched, and GetPackage turns that null into an ItemNotFoundException.
			var filters = new Dictionary<string, object> {
				{ "Name", name },
				{ "SysWorkspace", _userConnection.Workspace.Id }
			};
			var package = new SysPackage(_userConnection);
			bool fetched = package.FetchFromDB(filters, true);
			return fetched ? package : null;
		}

		/// <inheritdoc cref="Packages.IPackageProvider.GetPackage(System.String)" />
		public SysPackage GetPackage(string name) {
			return FindPackage(name) ?? throw new ItemNotFoundException(name);
		}

		/// <inheritdoc cref="Packages.IPackageProvider.FindPackageDescriptorByUId(System.Guid)" />
		public Package FindPackageDescriptorByUId(Guid packageUId) {
			// Each call builds a new PackageDBStorage over the application connection, and no
			// storage is kept on this provider.
			var storage = new PackageDBStorage(_userConnection.AppConnection);
			return storage.FindPackageDescriptorByUId(packageUId);
		}

		/// <inheritdoc cref="Packages.IPackageProvider.FindPackageDescriptorById(System.Guid)" />
		public Package FindPackageDescriptorById(Guid packageId) {
			var storage = new PackageDBStorage(_userConnection.AppConnection);
			return storage.FindPackageDescriptorById(packageId);
		}

		/// <inheritdoc cref="Packages.IPackageProvider.Exists(IEnumerable&lt;Guid&gt;)" />
		public bool Exists(IEnumerable<Guid> packageUIds) {
			// Reads at most one Id among the given UIds. A non-empty Guid means at least one of
			// them exists in SysPackage, with no workspace condition applied.
			return ((Select)new Select(_userConnection).Top(1)
				.Column("Id")
				.From("SysPackage")
				.Where("UId").In(Column.Parameters(packageUIds)))
				.ExecuteScalar<Guid>().IsNotEmpty();
		}
		#endregion
	}
}
