/*
 * Stores, locks, moves, validates and deletes package elements (schemas, reference assemblies, SQL
 * scripts and package schema data) in the workspace tables of the current user connection. The
 * save paths first call TryLockElementBeforeSave and then write rows flagged IsChanged and
 * IsLocked. Saving schema data writes three things in order: the info record, its column rows, and
 * the serialized entity data, with one extra row per culture when the root schema is localizable.
 * Moving elements loads two database package storages, edits descriptors in one and validates
 * them, updates schema metadata, composes the edited storage into the other and saves it. Deletion
 * rejects foreign packages and elements with dependents before removing anything. The helpers hang
 * off the shared user connection and are created lazily on first use.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Security;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Culture;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages.Exceptions;
	using DorraVex.Core.Process;
	using DorraVex.Core.DI;
	using ValidateUtilities = Common.ValidateUtilities;

	/// <summary>
	/// Представляет утилиту для работы с данными элементов пакетов в базе данных.
	/// </summary>
	public partial class PackageElementUtilities : ISqlScriptUtilities, IPackageElementUtilities,
		ISchemaDataElementUtilities
	{
		#region Fields

		/// <summary>
		/// Провайдер пользовательской культуры.
		/// </summary>
		private IAppCultureProvider _appCultureProvider;

		/// <summary>
		/// Представляет фабрику хранилища пакета.
		/// </summary>
		private IPackageStorageFactory _packageStorageFactory;

		/// <summary>
		/// Представляет объект, выполняющий валидацию пакетов и их данных.
		/// </summary>
		private IPackageValidator _packageValidator;

		/// <summary>
		/// Представляет утилиту для работы с данными пакетов.
		/// </summary>
		private PackageSchemaDataUtilities _packageSchemaDataUtilities;

		/// <summary>
		/// Пользовательское подключение.
		/// </summary>
		private readonly UserConnection _userConnection;

		/// <summary>
		/// Выполняет логику для работы с рабочим пространством.
		/// </summary>
		private readonly WorkspaceUtilities _workspaceUtilities;

		/// <summary>
		/// Интерфейс для работы с данными схемы.
		/// </summary>
		private readonly ISchemaDataProvider _schemaDataProvider;

		/// <summary>
		/// Типы элементов пакета, для которых поддерживается удаление.
		/// </summary>
		private readonly PackageStorageObjectType[] _deleteSupportedElementTypes;

		#endregion

		#region Properties

		/// <summary>
		/// Workspace of the connection; the queries that filter on SysWorkspaceId use it to limit
		/// lookups to the current workspace.
		/// </summary>
		private Guid WorkspaceId => _userConnection.Workspace.Id;

		private AppConnection AppConnection => _userConnection.AppConnection;

		/// <summary>
		/// Built from the user connection on first access and cached in the field, so later calls
		/// reuse the same provider.
		/// </summary>
		private IAppCultureProvider AppCultureProvider => _appCultureProvider ??
			(_appCultureProvider = new AppCultureProvider(_userConnection));

		/// <summary>
		/// Resolved from CoreApiContainer on first access and then cached; ValidateWorkspace is the
		/// only user.
		/// </summary>
		private IPackageStorageFactory PackageStorageFactory => _packageStorageFactory ??
			(_packageStorageFactory = CoreApiContainer.Resolve<IPackageStorageFactory>());

		/// <summary>
		/// The setter lets another validator replace the default built from the connection.
		/// ValidatePackages and ValidateWorkspace collect messages through its
		/// ItemValidationCheckFail event, so a replacement must raise that event for failures to be
		/// reported.
		/// </summary>
		internal IPackageValidator PackageValidator {
			get => _packageValidator ?? (_packageValidator = new PackageValidator(_userConnection));
			set => _packageValidator = value;
		}

		/// <summary>
		/// Shared instance used for serializing package data and re-encrypting setting values; the
		/// per-culture serializer in LoadDataFromEntitiesLcz is a separate instance so that its
		/// SerializeColumnName setting does not leak here.
		/// </summary>
		internal PackageSchemaDataUtilities PackageSchemaDataUtilities
		{
			get => _packageSchemaDataUtilities ?? (_packageSchemaDataUtilities = new PackageSchemaDataUtilities(_userConnection));
			set => _packageSchemaDataUtilities = value;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Chains to the fuller constructor, supplying a WorkspaceUtilities built on the app
		/// connection and a database-backed schema data provider.
		/// </summary>
		public PackageElementUtilities(UserConnection userConnection) : this(userConnection,
			new WorkspaceUtilities(userConnection.AppConnection), new SchemaDataDBProvider(userConnection)) {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Yields the package with the given name first and then every other package in input
		/// order; for example [A, B, T, C] with name T gives T, A, B, C. First throws if no package
		/// has that name, and the source sequence is enumerated twice.
		/// </summary>
		private static IEnumerable<Package> GetOrderedPackages(IEnumerable<Package> packages,
			string packageName) {
			yield return packages.First(e => e.Name == packageName);
			foreach (Package package in packages.Where(p => p.Name != packageName)) {
				yield return package;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Moves each matching schema, reference assembly, SQL script, package data and core
		/// resource descriptor from source to target. Each filtered set is copied with ToArray
		/// before the loop, because removing descriptors while enumerating the live collection
		/// would break the enumeration.
		/// </summary>
		private static void MovePackageElementsDescriptors(Package sourcePackage, Package targetPackage,
			Func<Descriptor, bool> elementPredicate, Dictionary<Guid, Guid> schemaUIdToIdMap) {
			// Ids of the moved schemas, filled from the UId-to-Id map, so that their schema
			// resources can follow them at the end.
			var movedSchemasIds = new HashSet<Guid>();
			CollectionUtilities.ForEach(sourcePackage.Schemas.Where(elementPredicate).ToArray(),
				(SchemaDescriptor descriptor) => {
					// A schema whose UId is not in the map is still moved, but its resources stay
					// in the source package because its id never reaches movedSchemasIds.
					if (schemaUIdToIdMap.TryGetValue(descriptor.UId, out var schemaId)) {
						movedSchemasIds.Add(schemaId);
					}
					sourcePackage.RemoveSchema(descriptor);
					targetPackage.AddSchema(descriptor);
				});
			CollectionUtilities.ForEach(sourcePackage.ReferenceAssemblies.Where(elementPredicate).ToArray(),
				(AssemblyDescriptor descriptor) => {
					sourcePackage.RemoveReferenceAssembly(descriptor);
					targetPackage.AddReferenceAssembly(descriptor);
				});
			CollectionUtilities.ForEach(sourcePackage.SqlScripts.Where(elementPredicate).ToArray(),
				(SqlScriptDescriptor descriptor) => {
					sourcePackage.RemoveSqlScript(descriptor);
					targetPackage.AddSqlScript(descriptor);
				});
			CollectionUtilities.ForEach(sourcePackage.PackageData.Where(elementPredicate).ToArray(),
				(PackageSchemaDataDescriptor descriptor) => {
					sourcePackage.RemovePackageSchemaData(descriptor);
					targetPackage.AddPackageSchemaData(descriptor);
				});
			CollectionUtilities.ForEach(sourcePackage.CoreResources.Where(elementPredicate).ToArray(),
				(CoreResourceDescriptor descriptor) => {
					sourcePackage.RemoveCoreResource(descriptor);
					targetPackage.AddCoreResource(descriptor);
				});
			// Schema resources ignore the predicate: they move exactly when their BaseSchemaId
			// belongs to a schema moved above, so this step must run after the schema loop.
			CollectionUtilities.ForEach(sourcePackage.SchemaResources.Where(a => movedSchemasIds.Contains(a.BaseSchemaId)).ToArray(),
				(SchemaResourceDescriptor descriptor) => {
					sourcePackage.RemoveSchemaResource(descriptor);
					targetPackage.AddSchemaResource(descriptor);
				});
		}

		/// <summary>
		/// Selects descriptor columns by localizability. With isLocalizable true, the primary
		/// column descriptor comes first so that each culture row can be matched to its record;
		/// Single throws unless exactly one descriptor has that UId. Each remaining descriptor is
		/// yielded when its schema column's IsLocalizable equals the flag.
		/// </summary>
		private static IEnumerable<PackageSchemaDataColumnDescriptor> FilterDescriptorColumns(EntitySchema schema,
			IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns, bool isLocalizable) {
			if (isLocalizable) {
				yield return descriptorColumns.Single(a => a.ColumnUId == schema.PrimaryColumn.UId);
			}
			foreach (PackageSchemaDataColumnDescriptor columnDescriptor in descriptorColumns) {
				if (schema.Columns.GetByUId(columnDescriptor.ColumnUId).IsLocalizable == isLocalizable) {
					yield return columnDescriptor;
				}
			}
		}

		/// <summary>
		/// Перемещает схемы между пакетами.
		/// </summary>
		/// <param name="source">Пакет, к которому схемы принадлежат в данный момент.</param>
		/// <param name="target">Пакет, к которому схемы будут принадлежать после выполнения операции.</param>
		/// <param name="schemasToMove">Описание схем, подлежащих перемещению.</param>
		private void MoveSchemas(Package source, Package target, IEnumerable<SchemaDescriptor> schemasToMove) {
			// Rewrites each schema's stored metadata so that it belongs to the target package.
			foreach (SchemaDescriptor schemaDescriptor in schemasToMove) {
				ISchemaManager manager = _userConnection.GetSchemaManager(schemaDescriptor.ManagerName);
				ISchemaManagerItem item = manager.GetItemFromMetaData(schemaDescriptor.UId, _userConnection);
				Guid itemId = manager.GetItemIdByUId(schemaDescriptor.UId);
				// The package UId is set on both the manager item and its schema instance, so the
				// saved metadata and the in-memory schema agree.
				item.PackageUId = ((Schema)item.Instance).PackageUId = target.UId;
				manager.SaveSchemaMetaData(item, itemId, _userConnection);
				// Sources are regenerated only when the source or the target package is
				// standalone; moves between ordinary packages save the metadata alone.
				if (source.IsStandalone || target.IsStandalone) {
					manager.GenerateSchemaSources(itemId, item, _userConnection);
				}
			}
		}

		/// <summary>
		/// Выбрасывает исключение, указывающее, что тип элемента <paramref name="type"/>
		/// не поддерживается для операции удаления.
		/// </summary>
		private void CheckDeleteSupportedElementTypes(PackageStorageObjectType type) {
			// Guards the interface Delete, so only the element types listed in
			// _deleteSupportedElementTypes reach the lookup and removal.
			if (!_deleteSupportedElementTypes.Contains(type)) {
				throw new ArgumentOutOfRangeException("type");
			}
		}

		/// <summary>
		/// An empty collection succeeds with an empty message. The locker is chosen from the first
		/// element's type only, so every element in one call is expected to share that type. The
		/// IsLocked status is written to the workspace only after the locker succeeds; on failure
		/// the locker's message is returned and nothing is marked.
		/// </summary>
		private bool InternalTryLockPackageElements(Collection<PackageElementInfo> packageElementsInfo,
			out string message) {
			message = string.Empty;
			if (!packageElementsInfo.Any()) {
				return true;
			}
			PackageStorageObjectType elementType = packageElementsInfo.First().Type;
			if (!GetPackageElementLocker(elementType).TryLockElements(packageElementsInfo, out message)) {
				return false;
			}
			_workspaceUtilities.SetElementsIsLockedStatus(packageElementsInfo, true);
			return true;
		}

		/// <summary>
		/// Получает идентификатор данных схемы по значениям имени данных и идентификатору пакета.
		/// </summary>
		/// <param name="packageId">Идентификатор пакета данных.</param>
		/// <param name="schemaDataName">Имя данных.</param>
		/// <returns>Идентификатор данных схемы.</returns>
		private Guid FindSchemaDataUIdByName(Guid packageId, string schemaDataName) {
			return WorkspaceUtilities.FindSchemaDataUIdByName(packageId, schemaDataName, _userConnection);
		}

		/// <summary>
		/// Возвращает название схемы элемента пакета по его типу.
		/// </summary>
		/// <param name="packageElementType">Тип элемента пакета.</param>
		private string GetPackageElementSchemaName(PackageStorageObjectType packageElementType) {
			// Maps an element type to the table that stores it: BusinessModel to SysSchema,
			// Assembly to SysPackageReferenceAssembly, Script to SysPackageSqlScript and
			// SchemaData to SysPackageSchemaData. Any other type throws UnsupportedTypeException,
			// and the select and delete builders below inherit that failure.
			string schemaName;
			switch (packageElementType) {
				case PackageStorageObjectType.BusinessModel:
					schemaName = "SysSchema";
					break;
				case PackageStorageObjectType.Assembly:
					schemaName = "SysPackageReferenceAssembly";
					break;
				case PackageStorageObjectType.Script:
					schemaName = "SysPackageSqlScript";
					break;
				case PackageStorageObjectType.SchemaData:
					schemaName = "SysPackageSchemaData";
					break;
				default:
					throw new UnsupportedTypeException(packageElementType.ToString());
			}
			return schemaName;
		}

		/// <summary>
		/// Создает запрос на выборку данных конкретного элемента пакета.
		/// </summary>
		/// <param name="elementId">Идентификатор элемента.</param>
		/// <param name="packageElementType">Тип элемента пакета.</param>
		private Select CreatePackageElementInfoSelect(Guid elementId, PackageStorageObjectType packageElementType) {
			string sourceSchemaName = GetPackageElementSchemaName(packageElementType);
			// Returns at most the one element row with that Id, joined to its package to get the
			// package name, together with the element's current IsLocked flag.
			return new Select(_userConnection)
					.Column("SysPackage", "Name")
					.As("PackageName")
					.Column(sourceSchemaName, "Name")
					.As("ElementName")
					.Column(sourceSchemaName, "IsLocked")
					.As("ElementIsLocked")
				.From(sourceSchemaName)
				.InnerJoin("SysPackage")
					.On("SysPackage", "Id")
					.IsEqual(sourceSchemaName, "SysPackageId")
				.Where(sourceSchemaName, "Id")
				.IsEqual(Column.Parameter(elementId)) as Select;
		}

		/// <summary>
		/// Пробует заблокировать элемент пакета в определенном сервисе блокировок.
		/// </summary>
		/// <param name="elementId">Идентификатор элемента.</param>
		/// <param name="packageElementType">Тип элемента пакета.</param>
		/// <exception cref="SvnLockException">В случае если не удалось заблокировать элемент пакета в SVN.</exception>
		/// <returns>Флаг, показывающий, был ли заблокирован элемент.</returns>
		private bool TryLockElement(Guid elementId, PackageStorageObjectType packageElementType) {
			// Stays false when no row matches elementId, because the reader callback never runs.
			bool isElementLocked = false;
			CreatePackageElementInfoSelect(elementId, packageElementType)
				.ExecuteReader((IDataReader dataReader) => {
					// An element already flagged IsLocked counts as locked without calling the
					// locker again.
					if (dataReader.GetColumnValue<bool>("ElementIsLocked")) {
						isElementLocked = true;
						return;
					}
					string packageName = dataReader.GetColumnValue<string>("PackageName");
					string schemaName = dataReader.GetColumnValue<string>("ElementName");
					// The locker's failure message is carried in the thrown SvnLockException;
					// TryLockElementBeforeSave replaces it with a generic localized message.
					if (!GetPackageElementLocker(packageElementType).TryLockElement(packageName, schemaName, elementId,
						out string svnLockMessage)) {
						throw new SvnLockException(svnLockMessage);
					}
					isElementLocked = true;
				});
			return isElementLocked;
		}

		/// <summary>
		/// Получает название схемы по ее уникальному идентификатору.
		/// </summary>
		/// <param name="schemaUId">Уникальный идентификатор схемы.</param>
		/// <returns>Название схемы.</returns>
		private string GetSchemaName(Guid schemaUId) {
			// Looks the name up in the workspace schema view, filtered by both UId and the current
			// workspace; GetUniqueSchemaDataName uses it as the base name.
			return (new Select(_userConnection)
				.Column("Name")
				.From("VwSysSchemaInWorkspace")
				.Where("UId").IsEqual(Column.Parameter(schemaUId))
					.And("SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId)) as Select)
						.ExecuteScalar<string>();
		}

		/// <summary>
		/// Removes every column row of a schema data record, so that the save methods re-insert the
		/// full column set instead of appending to old rows.
		/// </summary>
		private void DeletePackageSchemaDataColumns(Guid schemaDataId) {
			new Delete(_userConnection)
				.From("SysPackageSchemaDataColumn")
				.Where("SysPackageSchemaDataId")
				.IsEqual(new QueryParameter(schemaDataId))
				.Execute();
		}

		/// <summary>
		/// Clears all per-culture data rows of a record before LoadDataFromQueryLcz writes a fresh
		/// row for each culture.
		/// </summary>
		private void DeletePackageDataLcz(Guid schemaDataId) {
			new Delete(_userConnection)
				.From("SysPackageDataLcz")
				.Where("SysPackageSchemaDataId")
				.IsEqual(Column.Parameter(schemaDataId))
				.Execute();
		}

		/// <summary>
		/// Maps query columns to schema column UIds by name and keeps query order. A query column
		/// with no same-named column in the root schema is skipped.
		/// </summary>
		private Collection<Guid> GetColumnUIds(EntitySchemaQuery query, EntitySchema entitySchema) {
			Collection<Guid> schemaColumns = new Collection<Guid>();
			foreach (EntitySchemaQueryColumn queryColumn in query.Columns) {
				EntitySchemaColumn entitySchemaColumn = entitySchema.Columns.FindByName(queryColumn.Name);
				if (entitySchemaColumn != null) {
					schemaColumns.Add(entitySchemaColumn.UId);
				}
			}
			return schemaColumns;
		}

		/// <summary>
		/// Сохраняет информацию о данных пакета.
		/// </summary>
		/// <param name="schemaDataDescriptor">Описатель данных пакета.</param>
		/// <param name="packageId">Идентификатор пакета данных.</param>
		private Guid SavePackageSchemaDataInfo(PackageSchemaDataDescriptor schemaDataDescriptor, Guid packageId) {
			// Returns Guid.Empty without writing anything when the existing record cannot be
			// locked or the name fails the identifier and uniqueness check. A new record has an
			// empty id, which TryLockElementBeforeSave treats as nothing to lock.
			string schemaDataName = schemaDataDescriptor.Name;
			Guid schemaDataId = FindSchemaDataIdByUId(schemaDataDescriptor.UId);
			if (!TryLockElementBeforeSave(schemaDataId, PackageStorageObjectType.SchemaData) ||
				!GetIsSchemaDataNameCorrect(schemaDataName, schemaDataDescriptor.UId, packageId)) {
				return Guid.Empty;
			}
			SysPackageSchemaData packageSchemaData = _schemaDataProvider.FindSysPackageSchemaData(schemaDataId);
			if (packageSchemaData == null) {
				packageSchemaData = new SysPackageSchemaData(_userConnection);
				// The descriptor holds a schema UId, but the SysSchemaId column stores the
				// SysSchema row id, so the UId is converted first.
				Guid rootSchemaUId = WorkspaceUtilities.GetSchemaIdByUId(schemaDataDescriptor.Schema.UId, _userConnection);
				packageSchemaData.SetDefColumnValues();
				packageSchemaData.SetColumnValue("SysPackageId", packageId);
				packageSchemaData.SetColumnValue("SysSchemaId", rootSchemaUId);
				// An empty descriptor UId gets a freshly generated one, so a new record always has
				// a non-empty UId.
				Guid uId = schemaDataDescriptor.UId.IsEmpty() ? Guid.NewGuid() : schemaDataDescriptor.UId;
				packageSchemaData.SetColumnValue("UId", uId);
			}
			// Name, install type and the IsChanged and IsLocked flags are rewritten on both new
			// and existing records; package, schema and UId are set only on creation.
			packageSchemaData.SetColumnValue("Name", schemaDataName);
			packageSchemaData.SetColumnValue("InstallType", schemaDataDescriptor.InstallType);
			packageSchemaData.SetColumnValue("IsChanged", true);
			packageSchemaData.SetColumnValue("IsLocked", true);
			packageSchemaData.Save(true);
			return packageSchemaData.GetTypedColumnValue<Guid>("Id");
		}

		/// <summary>
		/// Chooses how data is stored based on the query's root schema: a localizable schema takes
		/// the per-culture path, and any other schema is read once and serialized straight into the
		/// record.
		/// </summary>
		private void LoadDataFromQuery(Entity schemaData, EntitySchemaQuery query, IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns, string serializedFilters) {
			EntitySchema schema = query.GetSchema();
			if (schema.IsLocalizable) {
				LoadDataFromQueryLcz(schemaData, query, descriptorColumns, schema, serializedFilters);
			}
			else {
				EntityCollection entities = query.GetEntityCollection(_userConnection);
				LoadDataFromEntities(schemaData, entities, descriptorColumns, serializedFilters);
			}
		}

		/// <summary>
		/// Runs the query once per culture. For example, with three cultures the query executes
		/// three times and writes three culture rows, while the main Data blob is written only on
		/// the default-culture pass, and only if the default culture is among those returned.
		/// </summary>
		private void LoadDataFromQueryLcz(Entity schemaData, EntitySchemaQuery esq, IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns, EntitySchema schema, 
			string serializedFilters) {
			IEnumerable<PackageSchemaDataColumnDescriptor> columnDescriptorsForLcz =
					FilterDescriptorColumns(schema, descriptorColumns, true);
			DeletePackageDataLcz(schemaData.PrimaryColumnValue);
			// With fallback to the default localization turned off, a culture with no translation
			// reads as null, so each culture row stores only its own values.
			esq.UseDefLocalizationOnNulls = false;
			foreach (Guid cultureId in AppCultureProvider.GetAllCultures().Select(culture => culture.Id)) {
				esq.SetLocalizationCultureId(cultureId);
				EntityCollection localizableEntities = esq.GetEntityCollection(_userConnection);
				if (cultureId == AppCultureProvider.GetDefaultCultureId()) {
					// The non-localizable columns go into the main record only once, from the
					// default-culture result, because their values do not depend on the culture.
					IEnumerable<PackageSchemaDataColumnDescriptor> columnDescriptorsForLookups =
						FilterDescriptorColumns(schema, descriptorColumns, false);
					LoadDataFromEntities(schemaData, localizableEntities, columnDescriptorsForLookups, serializedFilters);
				}
				LoadDataFromEntitiesLcz(schemaData.PrimaryColumnValue, cultureId, localizableEntities, columnDescriptorsForLcz);
			}
		}

		private void LoadDataFromEntities(Entity schemaData, EntityCollection entities, IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns, string serializedFilters) {
			// When the global re-encryption setting is on and the entities are system setting
			// values, secure values are re-encrypted to TripleDES before they are serialized.
			if (GlobalAppSettings.ReEncryptSecureSettingsValuesInPackageData) {
				var isSysSettingsValue = PackageSchemaDataUtilities.GetIsSysSettingsValueData(entities);
				if (isSysSettingsValue) {
					PackageSchemaDataUtilities.EncryptSecureSysSettingValuesToTripleDes(entities);
				}
			}
			// Filters are stored as UTF-8 bytes, and a null filter string is stored as an empty
			// byte array.
			schemaData.SetBytesValue("FilterData", Encoding.UTF8.GetBytes(serializedFilters ?? string.Empty));
			// The record is saved inside the using block, so the stream passed to SetStreamValue
			// is still open when the save runs. NeedInstall is reset to false because the stored
			// data was just captured from this database.
			using (var stream = new MemoryStream()) {
				PackageSchemaDataUtilities.Serialize(stream, entities, descriptorColumns);
				schemaData.SetStreamValue("Data", stream);
				schemaData.SetColumnValue("NeedInstall", false);
				schemaData.Save(true);
			}
		}

		/// <summary>
		/// Adds one culture row per call. Old rows are removed earlier by DeletePackageDataLcz, not
		/// here. A separate serializer with SerializeColumnName switched on is used, so column
		/// names are written into the culture data.
		/// </summary>
		private void LoadDataFromEntitiesLcz(Guid sysSchemaDataId, Guid cultureId, EntityCollection lczEntityCollection, 
			IEnumerable<PackageSchemaDataColumnDescriptor> descriptorLczColumns) {
			SysPackageDataLcz packageData = new SysPackageDataLcz(_userConnection);
			packageData.SetColumnValue("SysPackageSchemaDataId", sysSchemaDataId);
			packageData.SetColumnValue("SysCultureId", cultureId);
			var utilities = new PackageSchemaDataUtilities(_userConnection) {
				SerializeColumnName = true
			};
			using (var stream = new MemoryStream()) {
				utilities.Serialize(stream, lczEntityCollection, descriptorLczColumns);
				packageData.SetStreamValue("Data", stream);
				packageData.Save(true);
			}
		}

		/// <summary>
		/// Two storages are loaded with the same options. resultPackageStorage is edited in memory,
		/// while operationPackageStorage keeps the database state until the result is composed into
		/// it and saved. Validation runs before any metadata is written, so a failed validation
		/// throws with the database unchanged.
		/// </summary>
		private void MovePackageElements(Guid sourcePackageUId, Guid targetPackageUId, Func<Descriptor, bool> elementPredicate,
			bool validate) {
			ValidateUtilities.CheckArgumentEmpty(sourcePackageUId, "sourcePackageUId");
			ValidateUtilities.CheckArgumentEmpty(targetPackageUId, "targetPackageUId");
			PackageLoadOptions loadOptions = new PackageLoadOptions {
				LoadPackagesDependencies = true,
				LoadSchemas = true,
				LoadResources = true,
				LoadReferenceAssemblies = true,
				LoadSqlScripts = true,
				LoadPackageData = true,
				LoadFileContent = true,
				LoadPackagesWithoutDescriptors = false,
				LoadSchemaProperties = false
			};
			PackageInstallOptions movePackagesInstallOptions = new PackageInstallOptions(false) {
				SaveSchemaResources = true
			};
			var resultPackageStorage = new PackageDBStorage(AppConnection, WorkspaceId) {
				LoadOptions = loadOptions
			};
			var operationPackageStorage = new PackageDBStorage(AppConnection, WorkspaceId) {
				LoadOptions = loadOptions,
				PackageInstallOptions = movePackagesInstallOptions
			};
			resultPackageStorage.Load();
			operationPackageStorage.Load();
			Package sourcePackage = resultPackageStorage.GetPackageByUId(sourcePackageUId);
			Package targetPackage = resultPackageStorage.GetPackageByUId(targetPackageUId);
			// The schemas to move are captured before the descriptor move, because
			// MovePackageElementsDescriptors removes them from sourcePackage and MoveSchemas still
			// needs them afterwards.
			SchemaDescriptor[] schemaDescriptorsToMove =
				sourcePackage.Schemas.Where<SchemaDescriptor>(elementPredicate).ToArray();
			MovePackageElementsDescriptors(sourcePackage, targetPackage, elementPredicate, resultPackageStorage.SchemaUIdToIdMap);
			IPackageContentProvider resultContentProvider = resultPackageStorage.GetPackageContentProvider();
			// Built from the result storage's content provider plus the source and target
			// packages; it is passed both to validation and to the final save.
			var movedContentProvider = new MovePackageContentProvider(resultContentProvider, sourcePackage,
				targetPackage);
			if (validate) {
				var validationOptions = new PackageValidationOptions
				{
					ValidateHierarchy = true,
					ValidateElementsHierarchy = true,
					ValidateSchemas = true,
					ValidateSchemaData = true,
					ValidateSqlScripts = true,
					ValidateHierarchyOnly = GlobalAppSettings.FeatureValidateOnlyHierarchyDuringMovingPackageElements
				};
				ValidatePackages(resultPackageStorage, validationOptions, movedContentProvider, resultContentProvider);
			}
			// Saves schema metadata directly under the target package UId before the storages are
			// composed.
			MoveSchemas(sourcePackage, targetPackage, schemaDescriptorsToMove);
			var composer = new PackageStorageComposer(SourceControlUtilities.CreateDescriptorComparer(AppConnection));
			// Merges the edited storage into the operation storage without reloading it,
			// overwriting that storage's differing state and ignoring local changes to schema
			// resources.
			composer.Compose(resultPackageStorage, operationPackageStorage, new ComposeOptions {
				LoadBeforeCompose = false,
				IgnoreSchemaResourcesLocalChanges = true,
				OverwriteTargetStorageChanges = true
			});
			// The target package is processed first when saving, ahead of every other package in
			// the storage.
			operationPackageStorage.PackagesProcessingOrderFunction = packages =>
				GetOrderedPackages(packages, targetPackage.Name);
			operationPackageStorage.Save(movedContentProvider);
		}
		
		/// <summary>
		/// Последовательно вызывает валидаторы сущностей пакетов в рамках выбранного хранилища пакетов и набора опций.
		/// </summary>
		/// <param name="packageStorage">Хранилище пакетов.</param>
		/// <param name="validationOptions">Опции валидации.</param>
		/// <param name="contentProviders">Провайдеры контента пакетов.</param>
		private void ValidatePackages(PackageStorage packageStorage, PackageValidationOptions validationOptions,
			params IPackageContentProvider[] contentProviders) {
			// Failures are gathered through the validator's event for the duration of one Validate
			// call. The handler is detached in finally, so a cached validator does not keep adding
			// messages to this collection on later calls.
			var validationMessages = new Collection<ItemValidationMessage>();
			void OnItemValidationCheckFail(object sender, ItemValidationCheckFailEventArgs e) => validationMessages.Add(e.ValidationMessage);
			PackageValidator.ItemValidationCheckFail += OnItemValidationCheckFail;
			try {
				if (!PackageValidator.Validate(packageStorage, validationOptions, contentProviders)) {
					// Only Error-type messages are reported, one per line as "[Type] [Name]:
					// Message". They follow the localized header in the exception text and are
					// also exposed through ValidationMessages.
					ItemValidationMessage[] errorMessages =
						validationMessages.Where(m => m.Message.MessageType == MessageType.Error).ToArray();
					var message = String.Join(Environment.NewLine,
						errorMessages.Select(m => String.Format("[{0}] [{1}]: {2}", m.Item.Type, m.Item.Name, m.Message.Message)));
					var exceptionMessage = new LocalizableString("DorraVex.Core",
						"PackageElementUtilities.PackageElementsMoveValidationError");
					throw new PackageStorageValidationException(
						$"{exceptionMessage}{Environment.NewLine}{message}") {
							ValidationMessages = errorMessages
						};
				}
			} finally {
				PackageValidator.ItemValidationCheckFail -= OnItemValidationCheckFail;
			}
		}

		/// <summary>
		/// Сохраняет скрипт БД при установке и обновлении пакетов.
		/// </summary>
		/// <param name="sysSqlScript">Описание сущности SqlScript из пакета.</param>
		/// <param name="dependsOnScripts">Описания скриптов, от которых зависит текущий.</param>
		/// <returns>Id сохраненной сущности SqlScript.</returns>
		private Guid SaveSqlScript(SysPackageSqlScript sysSqlScript, ICollection<SqlScriptDescriptor> dependsOnScripts) {
			// The script is saved first so that its Id exists. Its dependency rows are then
			// replaced: all old rows are deleted and the current list is inserted, so an empty
			// list leaves the script with no dependencies.
			sysSqlScript.Save();
			Guid id = sysSqlScript.GetTypedColumnValue<Guid>("Id");
			DeleteOldDependScripts(id);
			if (dependsOnScripts.Any()) {
				AddDependScripts(id, dependsOnScripts);
			}
			return id;
		}

		private void AddDependScripts(Guid scriptId, ICollection<SqlScriptDescriptor> dependsOnScripts) {
			// Builds the rows to insert: the constant script id paired with the Id of each
			// SysPackageSqlScript whose UId is in the list. A dependency UId with no matching row
			// contributes nothing.
			var dependsOnScriptsSelect = new Select(_userConnection)
				.Column(Column.Parameter(scriptId)).As("SysSqlScriptId")
				.Column("Id").As("DependOnSqlScriptId")
				.From("SysPackageSqlScript")
				.Where("UId").In(
					dependsOnScripts.Select(script => Column.Parameter(script.UId)).ToArray()) as Select;
			// Inserts all dependency pairs with one INSERT ... SELECT rather than one insert per
			// dependency.
			new InsertSelect(_userConnection)
				.Into("SysSqlScriptDependency")
				.Set("SysSqlScriptId", "DependOnSqlScriptId")
				.FromSelect(dependsOnScriptsSelect)
				.Execute();
		}

		/// <summary>
		/// Удаляет зависимости у переданного скрипта БД.
		/// </summary>
		/// <param name="scriptId">Id скрипта БД.</param>
		private void DeleteOldDependScripts(Guid scriptId) {
			new Delete(_userConnection)
				.From("SysSqlScriptDependency")
				.Where("SysSqlScriptId")
				.IsEqual(Column.Parameter(scriptId))
				.Execute();
		}

		private void LockInSourceControlStorage(PackageElementInfo elementInfo) {
		}

		/// <summary>
		/// Создает запрос на выборку идентификатора элемента пакета по его названию.
		/// </summary>
		/// <param name="packageUId">Идентификатор пакета.</param>
		/// <param name="packageElementName">Название элемента пакета.</param>
		/// <param name="packageElementType">Тип элемента пакета.</param>
		private Select CreatePackageElementIdSelect(Guid packageUId, string packageElementName, PackageStorageObjectType packageElementType) {
			// Resolves an element's Id from package UId, current workspace and element name.
			// ElementExists runs it as a scalar query, and DeletePackageElementInternal embeds it
			// as a subquery.
			string sourceSchemaName = GetPackageElementSchemaName(packageElementType);
			return new Select(_userConnection)
				.Column(sourceSchemaName, "Id")
				.From(sourceSchemaName)
				.InnerJoin("SysPackage").As("Package")
					.On("Package", "Id")
					.IsEqual(sourceSchemaName, "SysPackageId")
				.Where("Package", "UId").In(Column.Parameter(packageUId))
					.And("Package", "SysWorkspaceId")
					.IsEqual(Column.Parameter(WorkspaceId))
					.And(sourceSchemaName, "Name")
					.IsEqual(Column.Parameter(packageElementName)) as Select;
		}

		/// <summary>
		/// Возвращает информацию об элементе пакета.
		/// </summary>
		/// <param name="elementUId">Идентификатор элемента пакета.</param>
		/// <param name="elementType">Тип элемента пакета.</param>
		/// <returns>Информация об элементе пакета.</returns>
		private PackageElementInfo FindPackageElementInfo(Guid elementUId, PackageStorageObjectType elementType) {
			// Returns null when no element with that UId exists in a package of the current
			// workspace; otherwise the first row found fills all identifying fields.
			PackageElementInfo result = null;
			string schemaName = GetPackageElementSchemaName(elementType);
			(new Select(_userConnection)
					.Top(1)
					.Column(schemaName, "Id")
					.Column(schemaName, "Name")
					.Column("Package", "UId").As("PackageUId")
					.Column("Package", "Name").As("PackageName")
				.From(schemaName)
				.InnerJoin("SysPackage").As("Package")
				.On("Package", "Id")
				.IsEqual(schemaName, "SysPackageId")
				.And("Package", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.And(schemaName, "UId").IsEqual(Column.Parameter(elementUId)) as Select)
				.ExecuteReader((IDataReader dr) => {
					result = new PackageElementInfo {
						ElementUId = elementUId,
						ElementId = dr.GetColumnValue<Guid>("Id"),
						Type = elementType,
						ElementName = dr.GetColumnValue<string>("Name"),
						PackageUId = dr.GetColumnValue<Guid>("PackageUId"),
						PackageName = dr.GetColumnValue<string>("PackageName")
					};
				});
			return result;
		}

		/// <summary>
		/// Возвращает уникальный идентификатор SQL-скрипта пакета.
		/// </summary>
		/// <param name="sqlScriptName">Название SQL-скрипта.</param>
		/// <param name="packageUId">Идентификатор пакета.</param>
		private Guid GetSqlScriptUId(string sqlScriptName, Guid packageUId) {
			// Looks up a script's UId by name within one package of the current workspace;
			// DeleteSqlScript treats an empty result as not found.
			string sourceSchemaName = "SysPackageSqlScript";
			return (new Select(_userConnection)
					.Column(sourceSchemaName, "UId")
					.From(sourceSchemaName)
					.InnerJoin("SysPackage").As("Package")
						.On("Package", "Id")
						.IsEqual(sourceSchemaName, "SysPackageId")
					.Where("Package", "UId").In(Column.Parameter(packageUId))
						.And("Package", "SysWorkspaceId")
						.IsEqual(Column.Parameter(WorkspaceId))
						.And(sourceSchemaName, "Name")
						.IsEqual(Column.Parameter(sqlScriptName)) as Select)
						.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Удаляет вершину репозитория по её идентификатору <paramref name="elementInfo"/>.
		/// При удалении схемы процесса удаляются также её дочерние схемы.
		/// </summary>
		/// <param name="elementInfo">Информация об элементе пакета.</param>
		/// <returns>Результат удаления вершины репозитория.</returns>
		private DeleteResult Delete(PackageElementInfo elementInfo) {
			// Checks run in a fixed order and throw before anything is removed: foreign package,
			// then schema dependents for BusinessModel, then dependent scripts for Script. Schemas
			// are then removed through their schema manager and every other type through a direct
			// SQL delete.
			PackageStorageObjectType type = elementInfo.Type;
			string elementName = elementInfo.ElementName;
			Guid packageUId = elementInfo.PackageUId;
			if (GetIsPackageForeignByUId(packageUId)) {
				string exceptionMessage = new LocalizableString("DorraVex.Core",
					"WorkspaceUtilities.Exception.PackageIsForeign");
				throw new ForeignPackageException(string.Format(exceptionMessage, elementName));
			}

			// GetSchemaDependentObjects is used only for a yes/no answer here; any returned row
			// blocks the deletion.
			if (type == PackageStorageObjectType.BusinessModel) {
				IEnumerable<string> dependentObjects = GetSchemaDependentObjects(packageUId, elementName);
				if (dependentObjects.Any()) {
					string exceptionStringFormat = new LocalizableString("DorraVex.Core",
						"PackageElementUtilities.Exception.HasDependentObjects");
					string exceptionMessage = string.Format(exceptionStringFormat,
						elementName);
					throw new InvalidObjectStateException(exceptionMessage);
				}
			}

			if (type == PackageStorageObjectType.Script) {
				bool hasDependants = GetSqlScriptDependentObjects(packageUId, elementName);
				if (hasDependants) {
					string exceptionStringFormat = new LocalizableString("DorraVex.Core",
						"PackageSqlScriptUtilities.Exception.HasSqlScriptDependants");
					string exceptionMessage = string.Format(exceptionStringFormat,
						elementName);
					throw new InvalidObjectStateException(exceptionMessage);
				}
			}
			if (type == PackageStorageObjectType.BusinessModel) {
				List<PackageElementInfo> packageElementsInfo = new List<PackageElementInfo>();
				string managerName = _workspaceUtilities.FindManagerName(_userConnection, packageUId, elementName);
				ISchemaManager manager = _userConnection.GetSchemaManager(managerName);
				// Only process schema managers have child items; for any other manager the list
				// holds just the element itself.
				ProcessSchemaManager processSches = manager as ProcessSchemaManager;
				if (processSches != null) {
					Guid schemaId = _workspaceUtilities.GetSchemaId(_userConnection, packageUId, elementName);
					List<ISchemaManagerItem<ProcessSchema>> childItems =
						processSches.GetItemsFromMetaDataByParentId(_userConnection, schemaId);
					packageElementsInfo.AddRange(childItems.Select(a => new PackageElementInfo {
						ElementUId = a.UId,
						Type = type,
						ElementName = a.Name,
						PackageUId = a.PackageUId
					}));
				}
				// The element is added after its children, so child process schemas are removed
				// before their parent.
				packageElementsInfo.Add(elementInfo);
				foreach (PackageElementInfo itemInfo in packageElementsInfo) {
					LockInSourceControlStorage(itemInfo);
					manager.RemoveItemByUId(itemInfo.ElementUId, _userConnection);
				}
				// The count is the number of items removed through the manager; for example, a
				// process schema with two child schemas gives 3.
				return new DeleteResult(packageElementsInfo.Count);
			}
			LockInSourceControlStorage(elementInfo);
			// Non-schema types report the number of rows deleted, which is 0 when no element with
			// that name exists in the package.
			return new DeleteResult(DeletePackageElementInternal(packageUId, elementName, type));
		}

		/// <summary>
		/// Проверяет уникальность имени модели данных пакета в различных схемах.
		/// </summary>
		/// <param name="schemaDataName">Имя модели данных.</param>
		/// <param name="schemaDataUId">Уникальный индентификатор данных.</param>
		/// <param name="packageUId">Уникальный идентификатор пакета</param>
		/// <returns>Результат проверки.</returns>
		protected virtual bool GetIsSchemaDataNameAlreadyExist(string schemaDataName, Guid schemaDataUId, Guid packageUId)
		{
			// Counts other records with the same name in the same package and workspace. Records
			// with the given UId are excluded, so saving a record under its own current name is
			// not a conflict.
			var packageCount = (new Select(_userConnection)
				.Column(Func.Count(Column.Asterisk()))
				.From("SysPackageSchemaData")
				.InnerJoin("SysPackage")
					.On("SysPackageSchemaData", "SysPackageId")
					.IsEqual("SysPackage", "Id")
				.Where("SysPackageSchemaData", "Name")
					.IsEqual(Column.Parameter(schemaDataName))
					.And("SysPackage", "UId").IsEqual(Column.Parameter(packageUId))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
					.And("SysPackageSchemaData", "UId").IsNotEqual(Column.Parameter(schemaDataUId)) as Select).ExecuteScalar<int>();
			if (packageCount > 0)
			{
				return true;
			}
			return false;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Удаляет элемент пакета <paramref name="packageElementName"/> указанного типа <paramref name="packageElementType"/>.
		/// </summary>
		/// <param name="packageUId">Идентификатор пакета.</param>
		/// <param name="packageElementName">Название элемента пакета.</param>
		/// <param name="packageElementType">Тип элемента пакета.</param>
		/// <returns>Количество удаленных записей.</returns>
		internal virtual int DeletePackageElementInternal(Guid packageUId, string packageElementName, PackageStorageObjectType packageElementType) {
			// Deletes rows whose Id equals the id subquery for that package, name and workspace,
			// and returns the affected row count.
			string sourceSchemaName = GetPackageElementSchemaName(packageElementType);
			Select packageElementIdSelect = CreatePackageElementIdSelect(packageUId, packageElementName, packageElementType);
			return new Delete(_userConnection)
				.From(sourceSchemaName)
				.Where("Id").IsEqual(packageElementIdSelect).Execute();
		}

		/// <summary>
		/// Определяет, существует ли элемент пакета <paramref name="packageElementName"/> указанного типа <paramref name="packageElementType"/>.
		/// </summary>
		/// <param name="packageUId">Идентификатор пакета.</param>
		/// <param name="packageElementName">Название элемента пакета.</param>
		/// <param name="packageElementType">Тип элемента пакета.</param>
		internal virtual bool ElementExists(Guid packageUId, string packageElementName, PackageStorageObjectType packageElementType) {
			Select packageElementIdSelect = CreatePackageElementIdSelect(packageUId, packageElementName, packageElementType);
			Guid packageElementId = packageElementIdSelect.ExecuteScalar<Guid>();
			// The id query's scalar result is tested for emptiness; a non-empty id means the
			// element exists.
			return packageElementId.IsNotEmpty();
		}

		/// <summary>
		/// Возвращает список названий объектов, зависящих от текущей схемы.
		/// Смотрим по типам объектов: схемы-наследники, данные пакетов, ссылки из других схем.
		/// </summary>
		/// <param name="packageUId">Идентификатор пакета.</param>
		/// <param name="name">Имя схемы.</param>
		internal virtual IEnumerable<string> GetSchemaDependentObjects(Guid packageUId, string name) {
			// Unions three checks on the named schema: it has child schemas whose ParentId points
			// at it, it is the root of some package schema data, or another schema references it
			// through SysEntitySchemaReference (self-references are excluded). Each branch selects
			// the inspected schema's own package and schema name, so a non-empty result only shows
			// that some dependency exists.
			var result = new List<string>();
			Query childSchemaSelect = new Select(_userConnection)
				.Distinct()
				.Column("SysPackage", "Name").As("PackageName")
				.Column("SysSchema", "Name").As("SchemaName")
				.From("SysSchema")
				.InnerJoin("SysPackage")
					.On("SysPackage", "Id")
					.IsEqual("SysSchema", "SysPackageId")
				.InnerJoin("SysSchema").As("ChildSchema")
					.On("ChildSchema", "ParentId")
					.IsEqual("SysSchema", "Id")
				.Where("SysPackage", "UId")
					.IsEqual(Column.Parameter(packageUId))
					.And("SysPackage", "SysWorkspaceId")
					.IsEqual(Column.Parameter(WorkspaceId))
					.And("SysSchema", "Name").IsEqual(Column.Parameter(name));
			Query detailsSelect = new Select(_userConnection)
				.Distinct()
				.Column("SysPackage", "Name")
				.Column("SysSchema", "Name")
				.From("SysSchema")
				.InnerJoin("SysPackage")
					.On("SysPackage", "Id")
					.IsEqual("SysSchema", "SysPackageId")
				.InnerJoin("SysPackageSchemaData")
					.On("SysPackageSchemaData", "SysSchemaId")
					.IsEqual("SysSchema", "Id")
				.Where("SysPackage", "UId").IsEqual(Column.Parameter(packageUId))
					.And("SysPackage", "SysWorkspaceId")
					.IsEqual(Column.Parameter(WorkspaceId))
					.And("SysSchema", "Name").IsEqual(Column.Parameter(name));
			Query esqDependencySelect = new Select(_userConnection)
				.Distinct()
				.Column("SysPackage", "Name")
				.Column("SysSchema", "Name")
				.From("SysSchema")
				.InnerJoin("SysPackage")
					.On("SysPackage", "Id")
					.IsEqual("SysSchema", "SysPackageId")
				.InnerJoin("SysEntitySchemaReference")
					.On("SysEntitySchemaReference", "ReferenceSchemaId")
					.IsEqual("SysSchema", "Id")
				.Where("SysEntitySchemaReference", "SysSchemaId").IsNotEqual("SysSchema", "Id")
				.And("SysPackage", "UId").IsEqual(Column.Parameter(packageUId))
				.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.And("SysSchema", "Name").IsEqual(Column.Parameter(name));
			Select select = childSchemaSelect
				.Union(detailsSelect)
				.Union(esqDependencySelect) as Select;
			// The union takes its column names from the first select, which is why "SchemaName"
			// can be read even though the other two branches have no aliases.
			select.ExecuteReader((IDataReader dataReader) => {
				var dependObject = dataReader.GetColumnValue<string>("SchemaName");
				result.Add(dependObject);
			});
			return result;
		}

		/// <summary>
		/// Проверяет наличие зависимостей от схемы SQL-скрипта.
		/// </summary>
		/// <param name="packageUId">Идентификатор.</param>
		/// <param name="sqlScriptName">Название SQL-скрипта.</param>
		internal virtual bool GetSqlScriptDependentObjects(Guid packageUId, string sqlScriptName) {
			// Counts dependency rows whose DependOnSqlScriptId is the named script, meaning other
			// scripts depend on it. Any count above zero blocks deletion of the script.
			Query dependsOnSqlScriptsSelect = new Select(_userConnection)
				.Column(Func.Count("Dependency", "SysSqlScriptId"))
				.From("SysSqlScriptDependency").As("Dependency")
				.InnerJoin("SysPackageSqlScript").As("Script")
					.On("Script", "Id").IsEqual("Dependency", "DependOnSqlScriptId")
				.InnerJoin("SysPackage").As("Package")
					.On("Package", "Id").IsEqual("Script", "SysPackageId")
				.Where("Package", "UId").IsEqual(Column.Parameter(packageUId))
					.And("Package", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
					.And("Script", "Name").IsEqual(Column.Parameter(sqlScriptName));
			return (dependsOnSqlScriptsSelect as Select).ExecuteScalar<int>() > 0;
		}

		/// <summary>
		/// This and the following lookups delegate to static WorkspaceUtilities with the current
		/// connection; being virtual, each can be overridden in a derived class.
		/// </summary>
		internal virtual Guid GetSchemaIdByUId(Guid schemaUId) {
			return WorkspaceUtilities.GetSchemaIdByUId(schemaUId, _userConnection);
		}

		internal virtual Guid GetSchemaUIdById(Guid schemaId) {
			return WorkspaceUtilities.GetSchemaUIdById(schemaId, _userConnection);
		}

		internal virtual string GetPackageNameByUId(Guid packageUId) {
			return WorkspaceUtilities.GetPackageNameByUId(_userConnection, packageUId);
		}

		internal virtual Guid GetPackageIdByUId(Guid packageUId) {
			return WorkspaceUtilities.GetPackageIdByUId(packageUId, _userConnection);
		}

		internal virtual Guid GetPackageUIdById(Guid packageId) {
			return WorkspaceUtilities.GetPackageUIdById(packageId, _userConnection);
		}

		internal virtual Guid FindSchemaDataIdByUId(Guid schemaDataUId) {
			return WorkspaceUtilities.FindSchemaDataIdByUId(schemaDataUId, _userConnection);
		}

		internal virtual Guid GetSchemaDataIdByUId(Guid schemaDataUId) {
			return WorkspaceUtilities.GetSchemaDataIdByUId(schemaDataUId, _userConnection);
		}

		internal virtual Guid GetSchemaDataUIdById(Guid schemaDataId) {
			return WorkspaceUtilities.GetSchemaDataUIdById(schemaDataId, _userConnection);
		}

		internal virtual Guid GetSqlScriptIdByUId(Guid uid) {
			return WorkspaceUtilities.GetSqlScriptIdByUId(uid, _userConnection);
		}

		internal virtual Guid GetAssemblyIdByUId(Guid uid) {
			return WorkspaceUtilities.GetAssemblyIdByUId(uid, _userConnection);
		}

		internal virtual bool GetIsPackageForeignByUId(Guid packageUId) {
			return WorkspaceUtilities.GetIsPackageForeignByUId(_userConnection, packageUId);
		}

		internal virtual bool GetIsSchemaDataNameCorrect(string schemaDataName, Guid elementUId, Guid sysPackageId) {
			// The name must be a valid identifier and unique in the package. The package Id is
			// converted to a UId because the uniqueness query filters on SysPackage.UId.
			return schemaDataName.IsValidIdentifier() && !GetIsSchemaDataNameAlreadyExist(schemaDataName,
					elementUId, GetPackageUIdById(sysPackageId));
		}

		/// <summary>
		/// A new locker is created on each call, one class per supported element type; other types
		/// throw UnsupportedTypeException.
		/// </summary>
		internal virtual PackageElementLocker GetPackageElementLocker(PackageStorageObjectType packageElementType) {
			switch (packageElementType) {
				case PackageStorageObjectType.BusinessModel:
					return new SchemaLocker(_userConnection);
				case PackageStorageObjectType.Assembly:
					return new AssemblyLocker(_userConnection);
				case PackageStorageObjectType.Script:
					return new SqlScriptLocker(_userConnection);
				case PackageStorageObjectType.SchemaData:
					return new SchemaDataLocker(_userConnection);
				default:
					throw new UnsupportedTypeException(packageElementType.ToString());
			}
		}

		/// <summary>
		/// Collects schema column UIds from the query columns the same way GetColumnUIds does, then
		/// loads with no filters, so FilterData ends up as an empty byte array.
		/// </summary>
		internal void LoadData(Guid sysSchemaDataId, EntitySchemaQuery query) {
			Collection<Guid> schemaColumns = new Collection<Guid>();
			EntitySchema entitySchema = query.GetSchema();
			foreach (var queryColumn in query.Columns) {
				var entitySchemaColumn = entitySchema.Columns.FindByName(queryColumn.Name);
				if (entitySchemaColumn != null) {
					schemaColumns.Add(entitySchemaColumn.UId);
				}
			}
			LoadData(sysSchemaDataId, query, schemaColumns, null);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Сохраняет скрипт БД при установке и обновлении пакетов.
		/// </summary>
		/// <param name="sqlScriptId">Id сохраняемого скрипта.</param>
		/// <param name="packageElement">Описание сущности из пакета.</param>
		/// <returns>true при успешном сохранении.</returns>
		internal bool SavePackageSqlScript(Guid sqlScriptId, Entity packageElement) {
			// Returns false when the script cannot be locked or no row with sqlScriptId exists.
			// Otherwise the row is marked changed, its ModifiedOn is set in the current user's
			// time, and the result of Save is returned.
			if (!TryLockElementBeforeSave(sqlScriptId, PackageStorageObjectType.Script)) {
				return false;
			}
			bool result = false;
			if (packageElement.FetchFromDB(sqlScriptId, true)) {
				packageElement.SetColumnValue("IsChanged", true);
				packageElement.SetColumnValue("ModifiedOn", _userConnection.CurrentUser.GetCurrentDateTime());
				result = packageElement.Save();
			}
			return result;
		}

		/// <summary>
		/// Сохраняет данные колонки схемы данных пакета.
		/// </summary>
		/// <param name="schemaDataId">Идентификатор данных схемы.</param>
		/// <param name="columnUId">Уникальный идентификатор колонки.</param>
		/// <param name="isForceUpdate">Признак принудительного обновления.</param>
		/// <param name="isKey">Признак первичного ключа.</param>
		/// <param name="sysPackageSchemaDataColumn">Колонка схемы данных пакета.</param>
		/// <param name="entitySchemaColumn">Колонка сущности.</param>
		/// <returns>true при успешном сохранении.</returns>
		internal bool SavePackageSchemaDataColumn(Guid schemaDataId, Guid columnUId, bool isForceUpdate, bool isKey,
				SysPackageSchemaDataColumn sysPackageSchemaDataColumn, EntitySchemaColumn entitySchemaColumn) {
			// Updates or creates the single column row identified by the schema data id and the
			// column UId. Name and value type are filled only when an entity schema column is
			// supplied; the key and force-update flags are always overwritten.
			if (!TryLockElementBeforeSave(schemaDataId, PackageStorageObjectType.SchemaData)) {
				return false;
			}
			var filters = new Dictionary<string, object>
				{
					{"SysPackageSchemaData", schemaDataId},
					{"PackageSchemaColumnUId", columnUId}
				};
			if (!sysPackageSchemaDataColumn.FetchFromDB(filters, true)) {
				sysPackageSchemaDataColumn.SetDefColumnValues();
				sysPackageSchemaDataColumn.SysPackageSchemaDataId = schemaDataId;
				sysPackageSchemaDataColumn.PackageSchemaColumnUId = columnUId;
			}
			sysPackageSchemaDataColumn.IsForceUpdate = isForceUpdate;
			sysPackageSchemaDataColumn.IsKey = isKey;
			if (entitySchemaColumn != null) {
				sysPackageSchemaDataColumn.ColumnName = entitySchemaColumn.Name;
				sysPackageSchemaDataColumn.DataValueTypeUId = entitySchemaColumn.DataValueTypeUId;
			}
			return sysPackageSchemaDataColumn.Save();
		}

		/// <summary>
		/// Переносит все элементы пакета в другой пакет.
		/// </summary>
		/// <param name="sourcePackageUId">Уникальный идентификатор пакета с элементами для переноса.</param>
		/// <param name="targetPackageUId">Уникальный идентификатор пакета, в который будут перенесены элементы.</param>
		/// <param name="validate">Флаг проведения валидации полученных данных.</param>
		/// <exception cref="PackageStorageValidationException">
		/// Данные пакетов не проходят валидацию.
		/// </exception>
		internal void MoveAllPackageElements(Guid sourcePackageUId, Guid targetPackageUId, bool validate = true) {
			ValidateUtilities.CheckArgumentEmpty(sourcePackageUId, "sourcePackageUId");
			ValidateUtilities.CheckArgumentEmpty(targetPackageUId, "targetPackageUId");
			// A predicate that always returns true selects every descriptor in the source package.
			MovePackageElements(sourcePackageUId, targetPackageUId, _ => true, validate);
		}

		/// <summary>
		/// Переносит элементы пакета из одного в другой.
		/// </summary>
		/// <param name="uids">Перечень уникальных идентификаторов элементов для переноса </param>
		/// <param name="sourcePackageUId">Уникальный идентификатор пакета с элементом для переноса.</param>
		/// <param name="targetPackageUId">Уникальный идентификатор пакета, в который будет перенесен элемент <paramref name="uids"/>.</param>
		/// <param name="validate">Флаг проведения валидации полученных данных.</param>
		/// <exception cref="PackageStorageValidationException">
		/// Данные пакетов не проходят валидацию.
		/// </exception>
		internal void MovePackageElements(IEnumerable<Guid> uids, Guid sourcePackageUId, Guid targetPackageUId,
			bool validate = true) {
			// The uids sequence is enumerated once for each descriptor tested by the predicate.
			ValidateUtilities.CheckArgumentNullOrEmpty(uids, "uids");
			ValidateUtilities.CheckArgumentEmpty(sourcePackageUId, "sourcePackageUId");
			ValidateUtilities.CheckArgumentEmpty(targetPackageUId, "targetPackageUId");
			MovePackageElements(sourcePackageUId, targetPackageUId, a => uids.Contains(a.UId), validate);
		}

		/// <summary>
		/// Проверяет корректность объектов в целевых пакетах.
		/// </summary>
		/// <param name="validationMessages">Сообщения валидации.</param>
		public bool ValidateWorkspace(out Collection<ItemValidationMessage> validationMessages) {
			// Validates the whole loaded storage without content providers. All messages are
			// returned, not just errors. If Validate throws, the exception propagates and the
			// handler is still detached.
			var messages = new Collection<ItemValidationMessage>();
			void OnItemValidationCheckFail(object sender, ItemValidationCheckFailEventArgs e) => messages.Add(e.ValidationMessage);
			PackageStorage packageStorage = PackageStorageFactory.Create();
			packageStorage.Load();
			PackageValidator.ItemValidationCheckFail += OnItemValidationCheckFail;
			try {
				var validationOptions = new PackageValidationOptions
				{
					ValidateHierarchy = true,
					ValidateElementsHierarchy = true,
					ValidateSchemas = true,
					ValidateSchemaData = true,
					ValidateSqlScripts = true,
				};
				bool result = PackageValidator.Validate(packageStorage, validationOptions);
				validationMessages = messages;
				return result;
			} finally {
				PackageValidator.ItemValidationCheckFail -= OnItemValidationCheckFail;
			}
		}

		/// <inheritdoc cref="IPackageElementUtilities.MoveAllPackageElements(Guid, Guid, bool)"/>
		void IPackageElementUtilities.MoveAllPackageElements(Guid sourcePackageUId, Guid targetPackageUId, bool validate) {
			MoveAllPackageElements(sourcePackageUId, targetPackageUId, validate);
		}

		/// <inheritdoc cref="IPackageElementUtilities.MovePackageElements(IEnumerable{Guid}, Guid, Guid, bool)"/>
		void IPackageElementUtilities.MovePackageElements(IEnumerable<Guid> uids, Guid sourcePackageUId,
			Guid targetPackageUId, bool validate) {
			MovePackageElements(uids, sourcePackageUId, targetPackageUId, validate);
		}

		/// <summary>
		/// Удаляет скрипт SQL из пакета.
		/// </summary>
		/// <param name="packageUId">Идентификатор пакета.</param>
		/// <param name="sqlScriptName">Имя скриптта SQL.</param>
		/// <exception cref="ForeignPackageException">
		/// Пакет, из которого удаляется скрипт SQL, является внешним.
		/// </exception>
		public void DeleteSqlScript(Guid packageUId, string sqlScriptName) {
			ValidateUtilities.CheckArgumentEmpty(packageUId, "packageUId");
			ValidateUtilities.CheckArgumentNullOrEmpty(sqlScriptName, "sqlScriptName");
			// The method returns without deleting anything when the script name is not found in
			// the package. Otherwise Delete applies its foreign-package and dependent-script
			// checks and throws if either fails.
			Guid uid = GetSqlScriptUId(sqlScriptName, packageUId);
			if (uid.IsEmpty()) {
				return;
			}
			PackageElementInfo packageElementInfo = new PackageElementInfo() {
				ElementUId = uid,
				ElementName = sqlScriptName,
				PackageUId = packageUId,
				Type = PackageStorageObjectType.Script
			};
			Delete(packageElementInfo);
		}

		/// <summary>
		/// Удаляет данные пакета.
		/// </summary>
		/// <param name="packageSchemaDataName">Имя пакета схемы данных.</param>
		/// <param name="packageUId">Уникальный идентификатор пакета.</param>
		public bool DeletePackageSchemaData(string packageSchemaDataName, Guid packageUId) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageSchemaDataName, "packageSchemaDataName");
			ValidateUtilities.CheckArgumentEmpty(packageUId, "packageUId");
			// Finds the record by name and by the package's row Id. Returns false when no record
			// matches; otherwise it returns the result of Delete.
			var filters = new Dictionary<string, object> {
				["Name"] = packageSchemaDataName,
				["SysPackage"] = GetPackageIdByUId(packageUId)
			};
			var sysPackageSchemaData = new SysPackageSchemaData(_userConnection);
			return sysPackageSchemaData.FetchFromDB(filters, true) && sysPackageSchemaData.Delete();
		}

		/// <inheritdoc cref="IPackageElementUtilities.Delete(Guid, PackageStorageObjectType)"/>
		DeleteResult IPackageElementUtilities.Delete(Guid uId, PackageStorageObjectType type) {
			// Empty UIds and unsupported types are rejected before any lookup; a supported element
			// that is not found reports zero rows affected.
			ValidateUtilities.CheckArgumentEmpty(uId, "uId");
			ValidateUtilities.CheckArgumentNull(type, "type");
			CheckDeleteSupportedElementTypes(type);
			PackageElementInfo packageElementInfo = FindPackageElementInfo(uId, type);
			if (packageElementInfo != null) {
				return Delete(packageElementInfo);
			}
			return new DeleteResult(0);
		}

		/// <summary>
		/// Сохраняет SQL-скрипт.
		/// </summary>
		/// <param name="sqlScript">SQL-скрипт.</param>
		/// <param name="sqlScriptText">Текст SQL-скрипта.</param>
		/// <returns>Идентификатор сохраненного SQL-скрипта.</returns>
		public Guid SaveSqlScript(SqlScriptDescriptor sqlScript, string sqlScriptText) {
			// The caller must have the right to modify package elements. The script is locked only
			// when a row with its UId already exists; a failed lock returns Guid.Empty and nothing
			// is saved.
			if (!_userConnection.DBSecurityEngine.GetCanModifyPackageElement()) {
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core",
					"PackageSqlScriptEdit.Exception.NotEnoughRightsForModifying"), sqlScript.Name));
			}
			Guid sqlScriptId = WorkspaceUtilities.FindSqlScriptIdByUId(sqlScript.UId, _userConnection);

			if (!TryLockElementBeforeSave(sqlScriptId, PackageStorageObjectType.Script)) {
				return Guid.Empty;
			}
			Guid packageId = WorkspaceUtilities.GetPackageIdByUId(sqlScript.Package.UId, _userConnection);
			var sysSqlScript = new SysPackageSqlScript(_userConnection);
			// A script with no existing row is created with defaults, its package and the
			// descriptor's UId; an existing row keeps those values.
			if (!sysSqlScript.FetchFromDB(sqlScriptId, true)) {
				sysSqlScript.SetDefColumnValues();
				sysSqlScript.SetColumnValue("SysPackageId", packageId);
				sysSqlScript.SetColumnValue("UId", sqlScript.UId);
			}
			DBEngineType engineType = sqlScript.DBEngineType;
			// A script is marked for installation only when its DB engine matches the current
			// connection's engine; a script for another engine is stored but not flagged to
			// install here.
			bool needInstall = engineType == _userConnection.DBEngine.DBEngineType;
			sysSqlScript.SetColumnValue("Name", sqlScript.Name);
			sysSqlScript.SetColumnValue("DBEngineType", engineType);
			sysSqlScript.SetColumnValue("InstallType", sqlScript.InstallType);
			// The body is stored as UTF-8 bytes.
			sysSqlScript.SetBytesValue("Body", Encoding.UTF8.GetBytes(sqlScriptText));
			sysSqlScript.SetColumnValue("IsChanged", true);
			sysSqlScript.SetColumnValue("IsLocked", true);
			sysSqlScript.SetColumnValue("NeedInstall", needInstall);
			return SaveSqlScript(sysSqlScript, sqlScript.DependsOnScripts);
		}

		/// <summary>
		/// The UId is resolved by name within the package; a new name gives an empty UId, so
		/// SavePackageSchemaDataInfo creates the record with a fresh one. The query runs once, and
		/// its entities feed the column rows and the data. The entity overload of LoadData never
		/// takes the per-culture path.
		/// </summary>
		public virtual Guid SavePackageSchemaData(string schemaDataName, Guid packageId, EntitySchemaQuery query,
			string serializedFilters, List<string> forceUpdateColumns = null) {
			Guid schemaDataUId = FindSchemaDataUIdByName(packageId, schemaDataName);
			var schemaDataDescriptor = new PackageSchemaDataDescriptor {
				InstallType = SysPackageSchemaDataInstallType.Default,
				Name = schemaDataName,
				Schema = new SchemaDescriptor(query.RootSchema.UId, query.RootSchema.Name),
				UId = schemaDataUId
			};

			Guid schemaDataId = SavePackageSchemaDataInfo(schemaDataDescriptor, packageId);
			EntityCollection entities = query.GetEntityCollection(_userConnection);
			EntitySchema entitySchema = entities.Schema;
			Collection<Guid> schemaColumns = GetColumnUIds(query, entitySchema);
			// Column rows must be written before LoadData, which reads the stored descriptor
			// columns to decide what to serialize.
			SavePackageSchemaDataColumns(schemaDataId, schemaColumns, entitySchema, forceUpdateColumns);
			LoadData(schemaDataId, entities, schemaColumns, serializedFilters);
			return schemaDataId;
		}

		public PackageSchemaDataDescriptor GetPackageSchemaDataByUId(Guid uId) {
			return _schemaDataProvider.GetPackageSchemaDataByUId(uId);
		}

		public virtual Guid SavePackageSchemaData(PackageSchemaDataDescriptor schemaDataDescriptor,
			EntityCollection entities, string serializedFilters) {
			// Column UIds and force-update names come from the descriptor instead of from a query;
			// force-update columns are matched by name when the column rows are written.
			Guid packageId = GetPackageIdByUId(schemaDataDescriptor.Package.UId);
			Guid schemaDataId = SavePackageSchemaDataInfo(schemaDataDescriptor, packageId);
			EntitySchema entitySchema = entities.Schema;
			IEnumerable<Guid> schemaColumns = schemaDataDescriptor.Columns.Select(c => c.ColumnUId).ToList();
			List<string> forceUpdateColumns = schemaDataDescriptor.Columns.Where(c => c.IsForceUpdate).Select(c => c.ColumnName).ToList();
			SavePackageSchemaDataColumns(schemaDataId, schemaColumns, entitySchema, forceUpdateColumns);
			LoadData(schemaDataId, entities, schemaColumns, serializedFilters);
			return schemaDataId;
		}

		/// <summary>
		/// Сохраняет данные пакета схемы данных.
		/// </summary>
		/// <param name="schemaDataName">Имя данных схемы.</param>
		/// <param name="packageId">Идентификатор пакета.</param>
		/// <param name="query">Запрос.</param>
		/// <returns>Идентификатор данных пакета схемы.</returns>
		public Guid SavePackageSchemaData(string schemaDataName, Guid packageId, EntitySchemaQuery query) {
			// Same as the fuller overload, with no serialized filters and no force-update columns.
			return SavePackageSchemaData(schemaDataName, packageId, query, null, null);
		}

		/// <summary>
		/// Сохраняет данные пакета схемы данных.
		/// </summary>
		/// <param name="schemaDataDescriptor">Описание данных пакета.</param>
		/// <param name="query">Запрос.</param>
		/// <returns>Идентификатор данных пакета схемы.</returns>
		public Guid SavePackageSchemaData(PackageSchemaDataDescriptor schemaDataDescriptor, EntitySchemaQuery query) {
			// An empty name is replaced with a unique one based on the schema name. This path runs
			// the permission and foreign-package checks, then loads through the query overload of
			// LoadData, which can write per-culture rows. Column rows are not rewritten here.
			if (String.IsNullOrEmpty(schemaDataDescriptor.Name)) {
				schemaDataDescriptor.Name = GetUniqueSchemaDataName(schemaDataDescriptor);
			}
			Guid schemaDataId = SavePackageSchemaDataInfo(schemaDataDescriptor);
			LoadData(schemaDataId, query);
			return schemaDataId;
		}

		/// <summary>
		/// Сохраняет информацию о данных пакета.
		/// </summary>
		/// <param name="schemaDataDescriptor">Описатель данных пакета.</param>
		public Guid SavePackageSchemaDataInfo(PackageSchemaDataDescriptor schemaDataDescriptor) {
			// Throws SecurityException without modify rights and ValidateException for a foreign
			// package; after both checks the private save does the locking and name validation.
			if (!_userConnection.DBSecurityEngine.GetCanModifyPackageElement()) {
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core",
					"DBSecurityEngine.Exception.CurrentUserCannotExecuteAdminOperation"), "CanManageSolution"));
			}
			if (GetIsPackageForeignByUId(schemaDataDescriptor.Package.UId)) {
				throw new ValidateException(String.Format(new LocalizableString("DorraVex.Core",
					"WorkspaceUtilities.Exception.PackageIsForeign"), schemaDataDescriptor.Name));
			}
			Guid packageId = GetPackageIdByUId(schemaDataDescriptor.Package.UId);
			return SavePackageSchemaDataInfo(schemaDataDescriptor, packageId);
		}

		/// <summary>
		/// Сохраняет информацию о колонках данных пакета.
		/// </summary>
		/// <param name="schemaDataId">Идентификатор данных схемы.</param>
		/// <param name="schemaColumns">Колонки.</param>
		/// <param name="entitySchema">сущность.</param>
		/// <param name="forceUpdateColumns">Имена колонок с признаком принудительного обновления.</param>
		public void SavePackageSchemaDataColumns(Guid schemaDataId, IEnumerable<Guid> schemaColumns, EntitySchema entitySchema, List<string> forceUpdateColumns = null) {
			// All old column rows are deleted, then one row is inserted per UId. A single entity
			// is reused: it is reset, given a new Id and set to the New state so that each Save
			// inserts rather than updates. Name, type and force-update are filled only for UIds
			// found in entitySchema.
			DeletePackageSchemaDataColumns(schemaDataId);
			var packageData = new SysPackageSchemaDataColumn(_userConnection);
			Guid primaryColumnUId = Guid.Empty;
			if (entitySchema != null && entitySchema.PrimaryColumn != null) {
				primaryColumnUId = entitySchema.PrimaryColumn.UId;
			}
			foreach (Guid schemaColumn in schemaColumns) {
				packageData.SetDefColumnValues();
				packageData.Id = Guid.NewGuid();
				packageData.StoringState = StoringObjectState.New;
				packageData.SysPackageSchemaDataId = schemaDataId;
				packageData.PackageSchemaColumnUId = schemaColumn;
				// Only the schema's primary column becomes a key. With a null schema or no primary
				// column, primaryColumnUId stays empty and no column is marked as key.
				packageData.IsKey = primaryColumnUId == schemaColumn;
				EntitySchemaColumn entitySchemaColumn = entitySchema?.Columns.FindByUId(schemaColumn);
				if (entitySchemaColumn != null) {
					packageData.ColumnName = entitySchemaColumn.Name;
					packageData.DataValueTypeUId = entitySchemaColumn.DataValueTypeUId;
					// Force-update is matched by column name; for example, forceUpdateColumns
					// ["Name"] with columns Id and Name gives one row where Id has IsKey set and
					// one where Name has IsForceUpdate set.
					packageData.IsForceUpdate = forceUpdateColumns?.Contains(entitySchemaColumn.Name) ?? false;
				}
				packageData.Save();
			}
		}

		public void SavePackageSchemaDataColumns(Guid schemaDataId, IEnumerable<SchemaDataColumn> schemaDataColumns, EntitySchema entitySchema)
		{
			// Same delete-then-insert scheme, except that the key and force-update flags come from
			// the caller. The schema column is dereferenced without a null check, so entitySchema
			// is required and every listed UId is expected in it.
			DeletePackageSchemaDataColumns(schemaDataId);
			var packageData = new SysPackageSchemaDataColumn(_userConnection);
			foreach (var schemaDataColumn in schemaDataColumns)
			{
				Guid schemaColumn = schemaDataColumn.UId;
				packageData.SetDefColumnValues();
				packageData.Id = Guid.NewGuid();
				packageData.StoringState = StoringObjectState.New;
				packageData.SysPackageSchemaDataId = schemaDataId;
				packageData.PackageSchemaColumnUId = schemaColumn;
				packageData.IsKey = schemaDataColumn.IsKey;
				packageData.IsForceUpdate = schemaDataColumn.IsForceUpdate;
				var entitySchemaColumn = entitySchema.Columns.GetByUId(schemaColumn);
				packageData.ColumnName = entitySchemaColumn.Name;
				packageData.DataValueTypeUId = entitySchemaColumn.DataValueTypeUId;
				packageData.Save();
			}
		}

		/// <summary>
		/// Starts from the schema's name and appends an increasing counter until no other record in
		/// the package has that name. For example, base "City" with "City" and "City1" taken tries
		/// City, City1, City2 and returns City2. The result is also written back into
		/// descriptor.Name.
		/// </summary>
		public string GetUniqueSchemaDataName(PackageSchemaDataDescriptor descriptor) {
			string schemaName = GetSchemaName(descriptor.Schema.UId);
			string schemaDataName = schemaName;
			var postfix = 1;
			while (GetIsSchemaDataNameAlreadyExist(schemaDataName, descriptor.UId, descriptor.Package.UId)) {
				schemaDataName = $"{schemaName}{postfix++}";
			}
			descriptor.Name = schemaDataName;
			return schemaDataName;
		}

		/// <summary>
		/// Пробует заблокировать элемент пакета или набор элементов.
		/// </summary>
		/// <param name="packageElementsInfo">Информация об элементах, которые необходимо заблокировать.</param>
		/// <param name="foreignLockedPackageElements"> Список элементов, заблокированных в других пакетах.</param>
		/// <param name="message">Сообщение о причине неудачи.</param>
		/// <returns>Флаг, показывающий, были ли заблокированы элементы.</returns>
		public bool TryLockPackageElements(Collection<PackageElementInfo> packageElementsInfo, out Dictionary<string, string> foreignLockedPackageElements,
			out string message) {
			// The foreign-locked dictionary is always returned new and empty; success and message
			// come from InternalTryLockPackageElements.
			var lockedPackageElements = new Dictionary<string, string>();
			foreignLockedPackageElements = lockedPackageElements;
			return InternalTryLockPackageElements(packageElementsInfo, out message);
		}

		/// <summary>
		/// Does nothing when no record has sysSchemaDataId. Only stored descriptor columns whose
		/// UId is in columnUIds are serialized, so a requested UId that has no saved column row is
		/// ignored.
		/// </summary>
		public void LoadData(Guid sysSchemaDataId, EntitySchemaQuery query, IEnumerable<Guid> columnUIds, string serializedFilters) {
			SysPackageSchemaData packageData = _schemaDataProvider.FindSysPackageSchemaData(sysSchemaDataId);
			if (packageData == null) {
				return;
			}
			IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns = 
				GetPackageSchemaDataByUId(packageData.UId).Columns.Where(a => columnUIds.Contains(a.ColumnUId));
			LoadDataFromQuery(packageData, query, descriptorColumns, serializedFilters);
		}

		/// <summary>
		/// Same column selection as the query overload, but the data is always serialized in one
		/// pass without per-culture rows, even for a localizable schema.
		/// </summary>
		public void LoadData(Guid sysSchemaDataId, EntityCollection entities, IEnumerable<Guid> columnUIds, string serializedFilters) {
			SysPackageSchemaData packageData = _schemaDataProvider.FindSysPackageSchemaData(sysSchemaDataId);
			if (packageData == null) {
				return;
			}
			IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns =
				GetPackageSchemaDataByUId(packageData.UId).Columns.Where(a => columnUIds.Contains(a.ColumnUId));
			LoadDataFromEntities(packageData, entities, descriptorColumns, serializedFilters);
		}

		public bool TryLockElementBeforeSave(Guid elementId, PackageStorageObjectType packageElementType) {
			// An empty id means the element has not been saved yet, so there is nothing to lock
			// and the save may proceed.
			if (elementId.IsEmpty()) {
				return true;
			}
			try {
				return TryLockElement(elementId, packageElementType);
			} catch (SvnLockException) {
				// The locker's own message is replaced with a generic localized one, so callers
				// see the same text whatever caused the lock failure.
				throw new SvnLockException(new LocalizableString("DorraVex.Core",
					"SqlScriptUtilities.Message.SvnProcessWasBroken"));
			}
		}

		#endregion

		#region Methods : Obsolete

		/// <summary>
		/// Пробует заблокировать элемент пакета или набор элементов.
		/// </summary>
		/// <param name="packageName">Имя пакета с элементами для блокировки.</param>
		/// <param name="packageElementNames">Имена элементов, которые необходимо заблокировать.</param>
		/// <param name="message">Сообщение о причине неудачи.</param>
		/// <param name="foreignLockedPackageElements"> Список элементов, заблокированных в других пакетах.</param>
		/// <returns>Флаг, показывающий, были ли заблокированы элементы.</returns>
		[Obsolete("7.16.1 | Method is not in use and will be removed in upcoming builds.")]
		public bool TryLockPackageElements(string packageName, Dictionary<PackageStorageObjectType,
			IEnumerable<string>> packageElementNames, out string message, out Dictionary<string, string> foreignLockedPackageElements) {
			if (String.IsNullOrEmpty(packageName)) {
				throw new ArgumentNullOrEmptyException("packageName");
			}
			// A foreign package fails with a localized message naming the package, without trying
			// any locks; otherwise the names are turned into element info and locked as a group.
			if (CollectionUtilities.IsNullOrEmpty(packageElementNames)) {
				throw new ArgumentNullOrEmptyException("packageElements");
			}
			var lockedPackageElements = new Dictionary<string, string>();
			foreignLockedPackageElements = lockedPackageElements;
			if (WorkspaceUtilities.GetIsPackageForeignByName(_userConnection, packageName)) {
				message = string.Format(new LocalizableString("DorraVex.Core",
					"WorkspaceUtilities.Exception.PackageIsForeign"), packageName);
				return false;
			}
			Collection<PackageElementInfo> packageElementsInfo =
				WorkspaceUtilities.BuildPackageElementInfoCollection(packageName, packageElementNames);
			return InternalTryLockPackageElements(packageElementsInfo, out message);
		}

		/// <summary>
		/// Получает значение, указывающее, содержит ли элемент пакета <paramref name="elementName"/> типа <paramref name="type"/> FOREIGN-блокировку.
		/// </summary>
		/// <param name="packageName">Имя пакета-владельца элемента.</param>
		/// <param name="elementName">Имя элемента.</param>
		/// <param name="type">Тип элемента пакета.</param>
		/// <param name="errorMessage">Сообщение об ошибке.</param>
		/// <returns>Значение, указывающее, содержит ли элемент пакета FOREIGN-блокировку.</returns>
		[Obsolete("7.16.1 | Method is not in use and will be removed in upcoming builds.")]
		public bool TryGetIsPackageElementHasForeignLock(string packageName, string elementName, PackageStorageObjectType type,
			out bool hasForeignLock, out string errorMessage)
		{
			// The return value tells whether the check finished, and the answer is in
			// hasForeignLock. Each caught exception type maps to its own error message and a false
			// result, and any other exception falls through to its plain message.
			hasForeignLock = false;
			errorMessage = null;
			try
			{
				PackageElementLocker locker = GetPackageElementLocker(type);
				hasForeignLock = locker.GetIsPackageElementHasForeignLock(packageName, elementName, type);
			}
			catch (DirectoryNotFoundException)
			{
				errorMessage = new LocalizableString("DorraVex.WebApp",
					"WorkspaceExplorerModule.Message.WorkingCopyPathDirectoryNotFound");
				return false;
			}
			catch (SourceControlOperationIllegalUrlException ex)
			{
				errorMessage = ex.Message;
				return false;
			}
			catch (SourceControlSecurityException)
			{
				errorMessage = new LocalizableString("DorraVex.WebApp", "WorkspaceExplorerModule.Message.SvnProcessWasBroken");
				return false;
			}
			catch (SecurityException)
			{
				errorMessage = new LocalizableString("DorraVex.WebApp", "WorkspaceExplorerModule.Message.SvnProcessWasBroken");
				return false;
			}
			catch (PackageDBStorageSqlScriptException ex)
			{
				errorMessage = string.Format(new LocalizableString("DorraVex.WebApp",
						"WorkspaceExplorerModule.Error.ErrorInSqlScript.Message"), ex.SqlScriptName) + ex.Message;
				return false;
			}
			catch (SourceControlOutOfDateException ex)
			{
				errorMessage = string.Format(new LocalizableString("DorraVex.WebApp",
					"WorkspaceExplorerModule.Message.SourceControlOperationException"), ex.Message);
				return false;
			}
			catch (SourceControlOperationException ex)
			{
				errorMessage = string.Format(new LocalizableString("DorraVex.WebApp",
					"WorkspaceExplorerModule.Message.SourceControlOperationException"), ex.Message);
				return false;
			}
			catch (IOException ex)
			{
				errorMessage = string.Format(new LocalizableString("DorraVex.WebApp",
					"WorkspaceExplorerModule.Error.CannotAccessFile.Message"), ex.Message);
				return false;
			}
			catch (SvnLockException ex)
			{
				// For a lock conflict the message names the locked schema and the user holding the
				// lock, both taken from the exception.
				errorMessage = string.Format(new LocalizableString(
						"DorraVex.Core", "SvnLockMessage.ItemIsLocked"),
					ex.SchemaName, ex.UserName);
				return false;
			}
			catch (Exception excpt)
			{
				errorMessage = excpt.Message;
				return false;
			}
			return true;
		}


		#endregion

		/// <summary>
		/// Представляет результат удаления элемента пакета.
		/// </summary>
		internal class DeleteResult
		{
			#region Constructors: Public

			/// <summary>
			/// Создает результат удаления элемента.
			/// </summary>
			/// <param name="rowsAffected">Количество удаленных записей.</param>
			public DeleteResult(int rowsAffected) {
				// For schema deletion this is the number of items removed through the schema
				// manager, not a database row count.
				RowsAffected = rowsAffected;
			}

			#endregion

			#region Properties: Public

			/// <summary>
			/// Количество удаленных записей.
			/// </summary>
			public int RowsAffected { get; }

			#endregion
		}

		/// <summary>
		/// Immutable per-column settings read by the SavePackageSchemaDataColumns overload that
		/// takes caller-supplied key and force-update flags.
		/// </summary>
		public class SchemaDataColumn
		{
			public SchemaDataColumn(Guid uId, bool isForceUpdate, bool isKey)
			{
				UId = uId;
				IsForceUpdate = isForceUpdate;
				IsKey = isKey;
			}

			public Guid UId { get; }
			public bool IsForceUpdate { get; }
			public bool IsKey { get; }
		}
	}
}
