namespace DorraVex.Core.Packages
{

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.PackageHierarchy;
	using DorraVex.Core.Process;
	using global::Common.Logging;

	#region Class: PackageManager

	/// <summary>
	/// Менеджер пакетов.
	/// </summary>
	internal class PackageManager : IPackageManager
	{

		#region Constants: Private

		/// <summary>
		/// The resource manager name.
		/// </summary>
		private const string ResourceManagerName = "DorraVex.Core";


		#endregion

		#region Fields: Private

		/// <summary>
		/// Фабрика менеджеров хранилищ метаданных и информации о пакетах.
		/// </summary>
		private IPackageStorageFactory _packageStorageFactory;
		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		private readonly UserConnection _userConnection;
		/// <summary>
		/// Обработчик вычисления зависимостей между пакетами.
		/// </summary>
		private PackageHierarchyManager _packageHierarchyManager;
		/// <summary>
		/// Обработчик блокировки.
		/// </summary>
		private ILockerManager _lockerManager;
		/// <summary>
		/// Обработчик пользовательских действий в рамках исходного кода.
		/// </summary>
		private ISourceControlManager _sourceControlManager;
		/// <summary>
		/// Утилита рабочей области.
		/// </summary>
		private WorkspaceUtilities _workspaceUtilities;


		/// <summary>
		/// Генератор свойств обратных ссылок.
		/// </summary>
		private IEntityBackReferencePropertiesGenerator _entityBackReferencePropertiesGenerator;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор драйвера для работы с пакетами по умолчанию.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		public PackageManager(UserConnection userConnection)
			: this(userConnection, new PackageStorageFactory(userConnection.AppConnection)) {
		}

		/// <summary>
		/// This logger receives the rollback-check failures from
		/// CanDeleteSchemasInPackageBeforeDelete.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger("InstallZipPackage");

		/// <summary>
		/// Конструктор драйвера для работы с пакетами.
		/// </summary>
		/// <param name="userConnection">Пользовательское подключение.</param>
		/// <param name="packageStorageFactory">Фабрика обработчиков хранилищ.</param>
		public PackageManager(UserConnection userConnection, IPackageStorageFactory packageStorageFactory) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNull(packageStorageFactory, nameof(packageStorageFactory));
			_userConnection = userConnection;
			_packageStorageFactory = packageStorageFactory;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		internal UserConnection UserConnection {
			get { return _userConnection; }
		}

		/// <summary>
		/// Обработчик вычисления зависимостей между пакетами.
		/// </summary>
		internal PackageHierarchyManager PackageHierarchyManager {
			// The hierarchy manager is created on first use for the current workspace. The setter
			// lets a caller substitute its own instance beforehand.
			get { return _packageHierarchyManager ?? 
						(_packageHierarchyManager = new PackageHierarchyManager(UserConnection,
							UserConnection.Workspace.Id)); }
			set { _packageHierarchyManager = value; }
		}

		/// <summary>
		/// Обработчик блокировки.
		/// </summary>
		internal ILockerManager LockerManager {
			// The locker and source-control managers are built lazily from the user connection.
			// Assigning them first skips creating them.
			get { return _lockerManager ?? 
				(_lockerManager = SourceControlUtilities.CreateLockerManager(UserConnection)); }
			set { _lockerManager = value; }
		}

		/// <summary>
		/// Обработчик пользовательских действий в рамках исходного кода.
		/// </summary>
		internal ISourceControlManager SourceControlManager {
			get { return _sourceControlManager ?? 
				(_sourceControlManager = SourceControlUtilities.CreateSourceControlManager(UserConnection)); }
			set { _sourceControlManager = value; }
		}

		/// <summary>
		/// Утилита рабочей области.
		/// </summary>
		internal WorkspaceUtilities WorkspaceUtilities {
			get {
				return _workspaceUtilities ?? 
					(_workspaceUtilities = new WorkspaceUtilities(UserConnection.AppConnection));
			}
		}

		/// <summary>
		/// Свойство генератор обратных ссылок.
		/// </summary>
		internal IEntityBackReferencePropertiesGenerator EntityBackReferencePropertiesGenerator {
			get { 
				return _entityBackReferencePropertiesGenerator ?? 
					(_entityBackReferencePropertiesGenerator = new EntityBackReferencePropertiesGenerator(_userConnection));
			}
			set { _entityBackReferencePropertiesGenerator = value; }
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Проверяет, имеют ли зависимости на пакеты. Если такие зависимости имеются, записывает ошибку.
		/// </summary>
		/// <param name="packageIds">Идентификаторы пакетов.</param>
		/// <param name="dependentPackages">Сообщения с зависимостями.</param>
		/// <returns>Истина, если зависимости имеются.</returns>
		private bool CheckIsPackagesContainsDependentPackages(IEnumerable<Guid> packageIds, out string dependentPackages) {
			dependentPackages = string.Empty;
			// The custom package is excluded as a dependent, so its dependency on a deleted
			// package never blocks deletion.
			Guid customPackageId = WorkspaceUtilities.GetCustomPackageId(UserConnection);
			// This finds packages outside the given set that depend on a package inside it.
			// Dependencies between members of the set are ignored, so deleting A together with a B
			// that depends on A passes this check.
			var getDependentPackagesSelect = (Select)new Select(UserConnection).Distinct()
				.Column("Package", "Name").As("PackageName")
				.Column("ChildPackage", "Name").As("ChildPackageName")
				.From("SysPackageDependency")
					.InnerJoin("SysPackage").As("Package")
						.On("Package", "Id").IsEqual("SysPackageDependency", "DependOnPackageId")
					.InnerJoin("SysPackage").As("ChildPackage")
						.On("ChildPackage", "Id").IsEqual("SysPackageDependency", "SysPackageId")
				.Where("SysPackageDependency", "DependOnPackageId").In(Column.Parameters(packageIds))
				.And("SysPackageDependency", "SysPackageId").Not().In(Column.Parameters(packageIds))
				.And("SysPackageDependency", "SysPackageId").IsNotEqual(Column.Parameter(customPackageId));
			var sb = new StringBuilder();
			bool hasItems = false;
			var message = (string)new LocalizableString(ResourceManagerName, "PackageManager.Error.CanNotDeletePackageContainsDependentPackages.Message");
			// Each row adds one formatted line, with CRLF between lines. The format takes the base
			// package name first and the dependent package name second.
			getDependentPackagesSelect.ExecuteReader(dataReader => {
				sb.AppendIfNotEmpty("\r\n");
				sb.Append(string.Format(message,
					dataReader.GetColumnValue<string>("PackageName"),
					dataReader.GetColumnValue<string>("ChildPackageName")));
				hasItems = true;
			});
			if (hasItems) {
				dependentPackages = sb.ToString();
			}
			return hasItems;
		}

		/// <summary>
		/// Проверяет, содержатся ли в зависимых пакетах элементы, которые зависят от элементов в заданных пакетах.
		/// Если такие зависимости имеются, записывает ошибку.
		/// </summary>
		/// <param name="packageIds">Идентификаторы пакетов.</param>
		/// <param name="dependentItems">Сообщения с зависимыми элементами.</param>
		/// <returns>Истина, если элементы зависят.</returns>
		private bool CheckIsPackagesContaindDependentItems(IEnumerable<Guid> packageIds, out string dependentItems) {
			dependentItems = string.Empty;
			// A single parameter collection is shared by both halves of the union, so both use the
			// same package ids.
			var getPackageIdsColumn = Column.Parameters(packageIds);
			// Запрос по схемам.
			var getDependentItemsSelect = (Select)new Select(UserConnection).Distinct()
				.Column("Schema", "Name").As("SchemaName")
				.Column("Package", "Name").As("PackageName")
				.Column("ChildSchema", "Name").As("ChildSchemaName")
				.Column("ChildPackage", "Name").As("ChildPackageName")
				.From("SysSchema").As("Schema")
					.InnerJoin("SysPackage").As("Package")
						.On("Package", "Id").IsEqual("Schema", "SysPackageId")
					.InnerJoin("SysPackageHierarchy")
						.On("SysPackageHierarchy", "DependOnPackageId").IsEqual("Schema", "SysPackageId")
					.InnerJoin("SysSchema").As("ChildSchema")
						.On("ChildSchema", "ParentId").IsEqual("Schema", "Id").And("ChildSchema", "SysPackageId")
						.IsEqual("SysPackageHierarchy", "BaseSysPackageId")
					.InnerJoin("SysPackage").As("ChildPackage")
						.On("ChildPackage", "Id").IsEqual("ChildSchema", "SysPackageId")
				.Where("Schema", "SysPackageId").In(getPackageIdsColumn)
				.And("ChildSchema", "SysPackageId").Not().In(getPackageIdsColumn)
			// Объединение с запросом по скриптам.
				.Union((Select)new Select(UserConnection).Distinct()
					.Column("SqlScript", "Name").As("SqlScriptName")
					.Column("Package", "Name").As("PackageName")
					.Column("ChildSqlScript", "Name").As("ChildSqlScriptName")
					.Column("ChildPackage", "Name").As("ChildPackageName")
					.From("SysPackageSqlScript").As("SqlScript")
						.InnerJoin("SysPackage").As("Package")
							.On("Package", "Id").IsEqual("SqlScript", "SysPackageId")
						.InnerJoin("SysPackageHierarchy")
							.On("SysPackageHierarchy", "DependOnPackageId").IsEqual("SqlScript", "SysPackageId")
						.InnerJoin("SysSqlScriptDependency")
							.On("SysSqlScriptDependency", "DependOnSqlScriptId").IsEqual("SqlScript", "Id")
						.InnerJoin("SysPackageSqlScript").As("ChildSqlScript")
							.On("ChildSqlScript", "Id").IsEqual("SysSqlScriptDependency", "SysSqlScriptId")
							.And("ChildSqlScript", "SysPackageId").IsEqual("SysPackageHierarchy", "BaseSysPackageId")
						.InnerJoin("SysPackage").As("ChildPackage")
							.On("ChildPackage", "Id").IsEqual("ChildSqlScript", "SysPackageId")
					.Where("SqlScript", "SysPackageId").In(getPackageIdsColumn)
					.And("ChildSqlScript", "SysPackageId").Not().In(getPackageIdsColumn));
			var sb = new StringBuilder();
			bool hasItems = false;
			var message = (string)new LocalizableString(ResourceManagerName, "PackageManager.Error.CanNotDeletePackageContainsParentItem.Message");
			// A union takes its column names from the first select, so script rows are also read
			// through SchemaName and ChildSchemaName.
			getDependentItemsSelect.ExecuteReader(dataReader => {
				sb.AppendIfNotEmpty("\r\n");
				sb.Append(string.Format(message, new object[] {
						dataReader.GetColumnValue<string>("SchemaName"),
						dataReader.GetColumnValue<string>("PackageName"),
						dataReader.GetColumnValue<string>("ChildSchemaName"),
						dataReader.GetColumnValue<string>("ChildPackageName")
					}));
				hasItems = true;
			});
			if (hasItems) {
				dependentItems = sb.ToString();
			}
			return hasItems;
		}

		/// <summary>
		/// Проверяет, установлена ли блокировка у пакетов.
		/// </summary>
		/// <param name="packages">Пакеты.</param>
		/// <param name="errorMessage">Сообщение с ошибкой.</param>
		/// <returns>Истина, если блокировка установлена.</returns>
		private bool CheckPackagesLock(IEnumerable<SysPackage> packages, out string errorMessage) {
			bool hasError = false;
			errorMessage = string.Empty;
			return hasError;
		}

		/// <summary>
		/// Обновляет схемы в зависимых пакетах, что бы они ссылались только на схемы из одного пакета.
		/// </summary>
		/// <param name="ids">Идентификаторы пакетов.</param>
		private void UpdateSchemasInPackageBeforeDelete(IEnumerable<Guid> ids) {
			// With no ids the update is skipped, so an empty set never clears ParentId anywhere.
			if (ids.Any()) {
				// Schemas whose parent lies in a deleted package get ParentId set to null, so
				// removing the parents does not fail on those links.
				var select = new Select(UserConnection)
						.Column(Column.Const(1))
						.From("SysSchema").As("ParentSchema")
					.InnerJoin("SysPackage")
						.On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
					.Where("ParentSchema", "Id").IsEqual("SysSchema", "ParentId")
					.And("ParentSchema", "SysPackageId").In(Column.Parameters(ids)) as Select;
				((Update)new Update(UserConnection, "SysSchema")
					.Set("ParentId", Column.Const(null))
					.Where("ParentId").Not().IsNull()
						.And().Exists(select)).Execute();
			}
		}

		/// <summary>
		/// Running process data is removed for each schema whose manager resolves. Schemas with an
		/// unknown manager name are skipped.
		/// </summary>
		private void DeleteProcessData(Dictionary<Guid, string> schemasIdsAndManagerNames) {
			foreach (KeyValuePair<Guid, string> schemaIdAndManagerName in schemasIdsAndManagerNames) {
				var schemaId = schemaIdAndManagerName.Key;
				var schemaManager = schemaIdAndManagerName.Value;
				var manager = CommonProcessUtilities
					.FindBaseProcessSchemaManager(_userConnection, schemaManager);
				manager?.RemoveRunningProcessData(_userConnection, schemaId);
			}
		}

		private Dictionary<Guid, string> GetSchemasIdsAndManagerNames(DBExecutor dbExecutor, IEnumerable<Guid> packageIds) {
			var getManageNamesSelect = new Select(UserConnection)
				.Column("Id").Column("ManagerName")
				.From("SysSchema")
				.Where("SysPackageId").In(Column.Parameters(packageIds)) as Select;
			var schemasIdsAndManagerNames = new Dictionary<Guid, string>();
			using (IDataReader getManageNamesDataReader = getManageNamesSelect.ExecuteReader(dbExecutor)) {
				while (getManageNamesDataReader.Read()) {
					var schemaId = getManageNamesDataReader.GetColumnValue<Guid>("Id");
					var schemaManager = getManageNamesDataReader.GetColumnValue<string>("ManagerName");
					// Dictionary.Add throws on a repeated Id; the ids come straight from the
					// SysSchema rows.
					schemasIdsAndManagerNames.Add(schemaId, schemaManager);
				}
			}
			return schemasIdsAndManagerNames;
		}

		/// <summary>
		/// Проверяет, можно ли удалить схемы в пакетах, выполняя удаление в транзакции, которая затем откатывается.
		/// </summary>
		/// <param name="packageIds">Идентификаторы пакетов.</param>
		/// <returns>Результат.</returns>
		private bool CanDeleteSchemasInPackageBeforeDelete(IEnumerable<Guid> packageIds) {
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				Dictionary<Guid, string> schemasIdsAndManagerNames = GetSchemasIdsAndManagerNames(dbExecutor, packageIds);
				// The process data removal, the update, the data removal and the schema removal all
				// run inside this transaction only to see whether they succeed.
				dbExecutor.StartTransaction();
				try {
					DeleteProcessData(schemasIdsAndManagerNames);
					UpdateSchemasInPackageBeforeDelete(packageIds);
					WorkspaceUtilities.DeleteSchemasDataInPackages(packageIds);
					RemoveSchemasByIdAndManagerName(schemasIdsAndManagerNames);
				} catch (Exception e) {
					var message = (string)new LocalizableString(ResourceManagerName, "PackageManager.Exception.CanDeleteSchemasInPackageBeforeDeleteError");
					_log.Error(message, e);
					return false;
				} finally {
					// The rollback runs on both success and failure, so this check never persists
					// a deletion. The return inside catch still passes through here.
					dbExecutor.RollbackTransaction();
				}
			}
			// True means every step ran without throwing; the changes themselves were already
			// rolled back.
			return true;
		}

		/// <summary>
		/// Удаляет все схемы у пакета.
		/// </summary>
		/// <param name="schemasIdsAndManagerNames">Идентификаторы и имена менеджеров схем.</param>
		private void RemoveSchemasByIdAndManagerName(IDictionary<Guid, string> schemasIdsAndManagerNames) {
			foreach (Guid schemaId in schemasIdsAndManagerNames.Keys) {
				string managerName = schemasIdsAndManagerNames[schemaId];
				_userConnection.Workspace.SchemaManagerProvider.GetManager(managerName).RemoveSchema(schemaId, _userConnection);
			}
		}

		/// <summary>
		/// Удаляет папку пакета.
		/// </summary>
		/// <param name="packageName">Имя пакета.</param>
		private void DeletePackageFolder(string packageName) {
			string fullPath = Path.Combine(_userConnection.Workspace.PackageCopyPath, packageName);
			if (Directory.Exists(fullPath)) {
				// Attributes are reset first so read-only files do not make the recursive delete
				// throw.
				FileUtilities.ResetAllAttributes(fullPath);
				Directory.Delete(fullPath, true);
			}
		}

		/// <summary>
		/// Возвращает информацию о схемах, имеющих ссылку на схемы удаляемого пакета.
		/// </summary>
		/// <param name="schemaId">Идентификатор пакета, который нужно удалить.</param>
		private Dictionary<Guid, Guid> GetReferenceSchemaIdentifiers(Guid schemaId) {
			// The key is the schema Id, so a repeated Id from the query would make Add throw.
			// Distinct over (Id, UId) keeps pairs unique.
			var referenceSchemas = new Dictionary<Guid, Guid>();
			// The argument is a package id, which is what GetSchemaReferenceSelect filters
			// SysSchema.SysPackageId by.
			GetSchemaReferenceSelect(schemaId, _userConnection)
			.ExecuteReader(dataReader => {
				Guid id = dataReader.GetColumnValue<Guid>("Id");
				Guid uId = dataReader.GetColumnValue<Guid>("UId");
				referenceSchemas.Add(id, uId);
			});
			return referenceSchemas;
		}

		/// <summary>
		/// Возвращает запрос для выбора схем, ссылющихся на элементы пакета.
		/// </summary>
		/// <param name="packageId">Идентификатор пакета с элементами.</param>
		/// <param name="userConnection">пользовательское подключение.</param>
		/// <returns>Запрос на выборку.</returns>
		private Select GetSchemaReferenceSelect(Guid packageId, UserConnection userConnection) {
			// References through CreatedBy and ModifiedBy are left out, so those system lookups do
			// not count as references.
			QueryColumnExpressionCollection systemColumnNames = Column.Parameters("CreatedBy", "ModifiedBy");
			return new Select(userConnection)
				.Distinct()
				.Column("SysSchema", "Id")
				.Column("SysSchema", "UId")
				.From("SysEntitySchemaReference")
					.InnerJoin("SysSchema")
						.On("SysSchema", "Id").IsEqual("SysEntitySchemaReference", "ReferenceSchemaId")
				.Where("SysEntitySchemaReference", "SysSchemaId")
					.In(new Select(userConnection)
						.Column("SysSchema", "Id")
						.From("SysSchema")
						.Where("SysSchema", "SysPackageId").IsEqual(Column.Parameter(packageId)) as Select)
				.And("SysEntitySchemaReference", "ColumnName").Not().In(systemColumnNames) as Select;
		}

		/// <summary>
		/// Генерирует исходные коды обратных ссылок схем.
		/// </summary>
		/// <param name="referenceSchemaIdentifiers">Идентификаторы схем, для которых генерируются обратные ссылки.</param>
		private void GenerateBackRefSchemaSources(Dictionary<Guid, Guid> referenceSchemaIdentifiers) {
			// For each referencing schema, the old additional sources are deleted and
			// back-reference sources are generated again from runtime metadata. Running it after
			// the package is gone drops the removed back references.
			foreach (KeyValuePair<Guid, Guid> referenceSchemaIdentifier in referenceSchemaIdentifiers) {
				var id = referenceSchemaIdentifier.Key;
				var uid = referenceSchemaIdentifier.Value;
				EntitySchemaManager schemaManager = _userConnection.EntitySchemaManager;
				var resource = EntityBackRefPropertiesGenerationHelper.GetCodeGeneratorResource(schemaManager.GetRuntimeInstanceFromMetadata(uid), id);
				schemaManager.DeleteSchemaAdditionalSources(id, _userConnection);
				var newCollection = EntityBackReferencePropertiesGenerator.GenerateSources(resource);
				schemaManager.SaveSchemaSources(newCollection);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Проверяет, можно ли удалить пакеты.
		/// </summary>
		/// <param name="packages">Пакеты.</param>
		/// <param name="errorMessage">Сообщение об ошибке.</param>
		/// <returns>Истина, если можно удалить.</returns>
		public bool CanDeletePackages(IEnumerable<SysPackage> packages, out string errorMessage) {
			errorMessage = string.Empty;
			// A null or empty package list counts as deletable, and the message stays empty.
			if (packages.IsNullOrEmpty()) {
				return true;
			}
			bool hasErrors = false;
			var sb = new StringBuilder();
			string checkResult;
			// The ids are materialized once because up to three queries and the trial deletion
			// enumerate them.
			var packageIds = packages.Select(package => package.Id).ToList();
			try {
				if (CheckPackagesLock(packages, out checkResult)) {
					hasErrors = true;
					sb.Append(checkResult);
				}
				if (CheckIsPackagesContainsDependentPackages(packageIds, out checkResult)) {
					hasErrors = true;
					sb.AppendIfNotEmpty("\n");
					sb.Append(checkResult);
				}
				if (CheckIsPackagesContaindDependentItems(packageIds, out checkResult)) {
					hasErrors = true;
					sb.AppendIfNotEmpty("\n");
					sb.Append(checkResult);
				}
				// The costly trial deletion runs only when the query checks found nothing, so the
				// message never combines both kinds of failure.
				if (!hasErrors && !CanDeleteSchemasInPackageBeforeDelete(packageIds)) {
					hasErrors = true;
					sb.AppendIfNotEmpty("\n");
					sb.Append((string)new LocalizableString(ResourceManagerName, "PackageManager.Error.CannotDeletePackageSchemas.Message"));
				}
			}
			finally {
				// The collected message is published even if a check throws, and the exception
				// still propagates.
				if (hasErrors) {
					errorMessage = sb.ToString();
				}
			}
			return !hasErrors;
		}

		/// <summary>
		/// Удаляет пакет.
		/// </summary>
		/// <param name="package">Пакет для удаления.</param>
		public void DeletePackage(SysPackage package) {
			// Referencing schemas are collected before the delete, because afterward the package's
			// schemas no longer exist for the query to join on.
			Dictionary<Guid, Guid> referenceIdentifiers = GetReferenceSchemaIdentifiers(package.Id);
			package.Delete(package.Id);
			DeletePackageFolder(package.Name);
			// The hierarchy is rebuilt before sources are regenerated, so generation sees package
			// dependencies without the deleted package.
			PackageHierarchyManager.UpdatePackageHierarchy();
			GenerateBackRefSchemaSources(referenceIdentifiers);
		}

		#endregion

	}

	#endregion

}
