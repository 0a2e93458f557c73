/*
 * Reads every package row of the application's workspace from SysPackage and passes each one, as a
 * PackageDBInfo, to a callback supplied by the caller while the reader is still open. Rows are
 * streamed rather than collected, so the callback sees them one at a time in reader order and the
 * method returns nothing.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#endregion

	/// <summary>
	/// Загрузчик информации о пакетах из БД.
	/// </summary>
	internal class PackageDBInfoLoader : IPackageDBInfoLoader {
		#region Fields: Private
		private readonly IQueryExecutor _queryExecutor;
		private readonly IAppInfo _appInfo;
		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр вспомогательного класса <see cref="PackageDBInfoLoader"/>.
		/// </summary>
		/// <param name="queryExecutor">Исполнитель запросов.</param>
		/// <param name="appInfo">Информация о приложении.</param>
		public PackageDBInfoLoader(IQueryExecutor queryExecutor, IAppInfo appInfo) {
			ValidateUtilities.CheckArgumentNull(queryExecutor, "queryExecutor");
			ValidateUtilities.CheckArgumentNull(appInfo, "appInfo");
			_queryExecutor = queryExecutor;
			_appInfo = appInfo;
		}

		#endregion
		#region Methods: Public

		/// <inheritdoc cref="Packages.IPackageDBInfoLoader.Load(Action&lt;PackageDBInfo&gt;)" />
		public void Load(Action<PackageDBInfo> action) {
			// The column aliases match the names read back below, and the filter uses the
			// workspace Id from the injected application info, not from a user connection.
			var select = (Select)new Select()
				.Column("SysPackage", "Id").As("Id")
				.Column("SysPackage", "UId").As("UId")
				.Column("SysPackage", "Name").As("Name")
				.Column("SysPackage", "Maintainer").As("Maintainer")
				.Column("SysPackage", "InstallType").As("InstallType")
				.From("SysPackage")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(_appInfo.WorkspaceId));

			_queryExecutor.ExecuteReader(select, reader => {
				while (reader.Read()) {
					var name = reader.GetColumnValue<string>("Name");
					var id = reader.GetColumnValue<Guid>("Id");
					var uid = reader.GetColumnValue<Guid>("UId");
					var maintainer = reader.GetColumnValue<string>("Maintainer");
					var installType = reader.GetColumnValue<SysPackageInstallType>("InstallType");
					// The constructor rejects an empty Id or UId and a null or empty name or
					// maintainer, so one such row ends the whole load with an exception.
					var packageInfo = new PackageDBInfo(id, uid, name, maintainer, installType);

					action(packageInfo);
				}
			});
		}
		#endregion
	}

}
