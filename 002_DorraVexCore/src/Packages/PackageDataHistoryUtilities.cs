namespace DorraVex.Core.Packages
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using global::Common.Logging;

	#endregion
	/// <inheritdoc cref="Packages.IPackageDataHistoryUtilities" />
	internal class PackageDataHistoryUtilities : IPackageDataHistoryUtilities
	{
		#region Constants: Private

		/// <summary>
		/// Название параметра запроса идентификатора схемы.
		/// </summary>
		private const string SysSchemaIdParameterName = "SysSchemaId";

		/// <summary>
		/// Название параметра запроса уникального идентификатора схемы.
		/// </summary>
		private const string SysSchemaUIdParameterName = "SysSchemaUId";

		/// <summary>
		/// Название параметра запроса имени схемы.
		/// </summary>
		private const string SysSchemaNameParameterName = "SysSchemaName";

		/// <summary>
		/// Название параметра запроса идентификатора пакета.
		/// </summary>
		private const string SysPackageIdParameterName = "SysPackageId";

		/// <summary>
		/// Название параметра запроса идентификатора записи.
		/// </summary>
		private const string RecordIdParameterName = "RecordId";

		/// <summary>
		/// Имя типа Guid для параметров запроса.
		/// </summary>
		private const string GuidTypeName = "Guid";

		/// <summary>
		/// Имя типа ShortText для параметров запроса.
		/// </summary>
		private const string ShortTextName = "ShortText";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Контекст пользователя.
		/// </summary>
		private readonly DorraVex.Core.UserConnection _userConnection;

		/// <summary>
		/// Исполнитель запросов.
		/// </summary>
		private readonly DorraVex.Core.DB.IQueryExecutor _queryExecutor;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует  новый экземпляр класса <see cref="PackageDataHistoryUtilities"/>.
		/// </summary>
		/// <param name="userConnection">Контекст пользователя.</param>
		/// <param name="queryExecutor">Исполнитель запросов.</param>
		internal PackageDataHistoryUtilities(DorraVex.Core.UserConnection userConnection, DorraVex.Core.DB.IQueryExecutor queryExecutor) {
			DorraVex.Common.ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			DorraVex.Common.ValidateUtilities.CheckArgumentNull(queryExecutor, "queryExecutor");
			_userConnection = userConnection;
			_queryExecutor = queryExecutor;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Created on first use by SchemaUIdToIdMap; holds the schema UId to Id lookups made by
		/// GetSchemaId for this instance only.
		/// </summary>
		private Dictionary<Guid, Guid> _schemaUIdToIdMap;

		/// <summary>
		/// Сопоставление уникальных идентификаторов схем и идентификаторов схем.
		/// </summary>
		private Dictionary<Guid, Guid> SchemaUIdToIdMap => _schemaUIdToIdMap ?? (_schemaUIdToIdMap = new Dictionary<Guid, Guid>());

		#endregion

		#region Methods: Private

		/// <summary>
		/// Выполняет инициализацию запроса загрузки установленного пакета данных.
		/// </summary>
		/// <returns>Запрос загрузки установленного пакета данных.</returns>
		private DB.Insert InitializeSysInstalledPackageDataInsert() {
			// The same parameter names double as column names, so renaming a constant changes both
			// the column written and the parameter bound.
			var insert = new Insert(_userConnection)
				.Into("SysInstalledPackageData")
				.Set(SysSchemaIdParameterName, new QueryParameter(SysSchemaIdParameterName, null, GuidTypeName))
				.Set(SysPackageIdParameterName, new QueryParameter(SysPackageIdParameterName, null, GuidTypeName))
				.Set(RecordIdParameterName, new QueryParameter(RecordIdParameterName, null, GuidTypeName));
			insert.InitializeParameters();
			return insert;
		}

		/// <summary>
		/// Выполняет инициализацию запроса идентификатор схемы для указанного рабочего пространства.
		/// </summary>
		/// <returns>Запрос идентификатора схемы широкое рабочее пространство.</returns>
		private DB.Select InitializeSysSchemaIdSelect() {
			// Filtering by the current workspace makes the same schema UId map to different Ids in
			// different workspaces.
			var select = new Select(_userConnection)
				.Column("Id")
				.From("VwSysSchemaInWorkspace")
				.Where("UId").IsEqual(new QueryParameter(SysSchemaUIdParameterName, null))
				.And("SysWorkspaceId").IsEqual(Column.Parameter(_userConnection.Workspace.Id)) as Select;
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Получает идентификатор схемы по уникальному идентификатору схемы.
		/// </summary>
		/// <param name="schemaUId">Уникальный идентификатор схемы.</param>
		/// <returns>Идентификатор схемы.</returns>
		private Guid GetSchemaId(Guid schemaUId) {
			// A cached Guid.Empty counts as a miss, so a schema UId that resolved to no row in the
			// current workspace is queried again on every call rather than served from the map.
			SchemaUIdToIdMap.TryGetValue(schemaUId, out Guid schemaId);
			if (schemaId.IsNotEmpty()) {
				return schemaId;
			}
			var select = InitializeSysSchemaIdSelect();
			select.SetParameterValue(SysSchemaUIdParameterName, schemaUId);
			schemaId = _queryExecutor.ExecuteScalar<Guid>(select);
			// The map lives as long as this instance, so a schema added to the workspace after the
			// first lookup is still seen here under the old value until a new instance is created.
			SchemaUIdToIdMap[schemaUId] = schemaId;
			return schemaId;
		}

		/// <summary>
		/// Получает имена схем, в которых установлены данные пакета.
		/// </summary>
		/// <param name="packageId">Идентификатор пакета.</param>
		private List<string> GetInstalledDataSchemaNames(Guid packageId) {
			var schemaNames = new List<string>();
			var select = InitializeInstalledDataSchemaNamesSelect();
			select.SetParameterValue(SysPackageIdParameterName, packageId);
			// The whole reader is handed to GetAllColumnValues, which collects the Name column of
			// every row; the query is Distinct, so each schema name appears once.
			_queryExecutor.ExecuteReader(select, (IDataReader reader) => {
				schemaNames.AddRange(reader.GetAllColumnValues<string>("Name"));
			});
			return schemaNames;
		}

		/// <summary>
		/// Инициализирует запрос на получение имен схем в которых установлены данные указанного пакета.
		/// </summary>
		/// <returns>Запрос выборки имен схемы.</returns>
		private DB.Select InitializeInstalledDataSchemaNamesSelect() {
			// A package with no installed records yields no rows, so the result is an empty list
			// and uninstalling then does nothing.
			var select = new Select(_userConnection).Distinct()
				.Column("SysSchema", "Name")
				.From("SysPackage")
					.InnerJoin("SysInstalledPackageData").On("SysInstalledPackageData", SysPackageIdParameterName).IsEqual("SysPackage", "Id")
					.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysInstalledPackageData", SysSchemaIdParameterName)
				.Where("SysPackage", "Id").IsEqual(new QueryParameter(SysPackageIdParameterName, null, GuidTypeName)) as Select;
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Получает признак, что схема является FK.
		/// </summary>
		/// <param name="entitySchema">Схема.</param>
		/// <param name="allSchemas">Список где нужно проверить является ли схема FK.</param>
		private bool GetIsSchemaFk(EntitySchema entitySchema, IEnumerable<EntitySchema> allSchemas) =>
			allSchemas.Count(s => s.Columns.Select(c => c.ReferenceSchemaUId).Contains(entitySchema.UId)) > 0;

		/// <summary>
		/// Получает список схем для удаления данных пакета из системы в том порядке в котором схемы можно очищать от данных.
		/// </summary>
		/// <param name="schemaNames">Имена схем.</param>
		/// <returns>Список схем для удаления данных.</returns>
		private List<EntitySchema> GetOrderedSchemasForPackageDataUninstalling(IEnumerable<string> schemaNames) {
			// Names with no schema item, or whose schema cannot be initialized, are dropped
			// silently and their records are never deleted.
			var schemaList = new List<EntitySchema>();
			var result = new List<EntitySchema>();
			schemaNames.ForEach((schemaName) => {
				var entitySchemaItem = _userConnection.EntitySchemaManager.FindItemByName(schemaName);
				if (entitySchemaItem == null) {
					return;
				}
				var entitySchema = _userConnection.EntitySchemaManager.InitializeSafeSchema(entitySchemaItem);
				if (entitySchema != null) {
					schemaList.Add(entitySchema);
				}
			});
			// Each pass takes every schema that no remaining schema references and removes it from
			// the list. Example: A references B, B references C; pass one takes A, pass two B,
			// pass three C. The loop stops when a pass finds nothing, which happens at the end or
			// on a reference cycle.
			int allowedSchemaCount = schemaList.Count;
			while (allowedSchemaCount > 0) {
				var allowedToCleanupSchemas = GetAllowedToCleanupSchemas(schemaList);
				allowedSchemaCount = allowedToCleanupSchemas.Count;
				// With a zero count the continue re-checks the while condition, which is now
				// false, so this ends the loop.
				if (allowedSchemaCount <= 0) {
					continue;
				}
				result.AddRange(allowedToCleanupSchemas);
				RemoveAllowedSchemasFromCurrentList(allowedToCleanupSchemas, schemaList);
			}
			// Schemas caught in a reference cycle are never chosen by a pass; they are appended
			// last in their remaining order, and their deletes may fail on the foreign keys.
			result.AddRange(schemaList);
			return result;
		}

		/// <summary>
		/// Удаляет из текущего списка схем схемы, от данных которых можно избавится.
		/// </summary>
		/// <param name="allowedToCleanupSchemas">Не участвующие в ссылках схемы.</param>
		/// <param name="entitySchemaList">Текущий список схем.</param>
		private void RemoveAllowedSchemasFromCurrentList(List<EntitySchema> allowedToCleanupSchemas, List<EntitySchema> entitySchemaList) {
			entitySchemaList.RemoveRange(allowedToCleanupSchemas);
		}

		/// <summary>
		/// Получает список схем, в которых не найдено FK идешников.
		/// </summary>
		/// <param name="entitySchemaList">Текущий список схем.</param>
		private List<EntitySchema> GetAllowedToCleanupSchemas(List<EntitySchema> entitySchemaList) {
			var result = new List<EntitySchema>();
			entitySchemaList.ForEach((EntitySchema entitySchema) => {
				// Only other schemas count, so a schema that references itself can still be
				// cleaned in the first pass.
				if (!GetIsSchemaFk(entitySchema, entitySchemaList.Where(es => es.UId != entitySchema.UId))) {
					result.Add(entitySchema);
				};
			});
			return result;
		}

		/// <summary>
		/// Выполняет инициализацию запроса получения базы данных пакета.
		/// </summary>
		/// <returns>Запрос загрузки установленного пакета данных.</returns>
		private DB.Select InitializeInstalledPackageSchemaDataSelect() {
			var select = new Select(_userConnection)
				.Column(RecordIdParameterName)
				.From("SysInstalledPackageData")
					.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysInstalledPackageData", SysSchemaIdParameterName)
				.Where("SysInstalledPackageData", SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null, GuidTypeName))
				.And("SysSchema", "Name").IsEqual(new QueryParameter(SysSchemaNameParameterName, null, ShortTextName)) as Select;
			select.InitializeParameters();
			return select;
		}

		/// <summary>
		/// Очищает данные пакета для схемы.
		/// </summary>
		/// <param name="packageId">Идентификатор пакета.</param>
		/// <param name="schemaName">Имя схемы.</param>
		private void DeletePackageSchemaData(Guid packageId, string schemaName) {
			// One Delete and one parameter object are reused for every record; only the parameter
			// value changes per row.
			var recordIdParameter = new QueryParameter(RecordIdParameterName, null, GuidTypeName);
			var delete = (Delete)new Delete(_userConnection).From(schemaName).Where("Id").IsEqual(recordIdParameter);
			delete.InitializeParameters();
			var select = InitializeInstalledPackageSchemaDataSelect();
			select.Parameters.GetByName(SysPackageIdParameterName).Value = packageId;
			select.Parameters.GetByName(SysSchemaNameParameterName).Value = schemaName;
			_queryExecutor.ExecuteReader(select, (IDataReader reader) => {
				while (reader.Read()) {
					recordIdParameter.Value = reader.GetColumnValue<Guid>(RecordIdParameterName);
					// A failed delete is logged and skipped, so one record still referenced
					// elsewhere does not stop the rest of the package's data from being removed.
					try {
						_queryExecutor.Execute(delete);
					} catch (DbException e) {
						var deletingFailed = string.Format(
							new LocalizableString("DorraVex.Core", "PackageDataHistoryUtilities.Logging.RecordDeletingFailed"),
							recordIdParameter.Value,
							schemaName);
						_log.Info(deletingFailed, e);
						continue;
					}
				}
			});
		}

		/// <summary>
		/// Выполняет инициализацию запроса удаления данных установленного пакета по идентификатору схемы и идентификатору пакета.
		/// </summary>
		/// <returns>Запрос удаления установленного пакета данных.</returns>
		private DB.Delete InitializeInstalledPackageDataDelete() {
			var delete = (Delete)new Delete(_userConnection)
				.From("SysInstalledPackageData")
				.Where(SysPackageIdParameterName).IsEqual(new QueryParameter(SysPackageIdParameterName, null, GuidTypeName));
			delete.InitializeParameters();
			return delete;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="IPackageDataHistoryUtilities.SaveNewRecordHistory(Guid, Guid, Guid)" />
		public void SaveNewRecordHistory(Guid recordId, Guid packageId, Guid schemaUId) {
			var schemaId = GetSchemaId(schemaUId);
			var insert = InitializeSysInstalledPackageDataInsert();
			insert.SetParameterValue(SysSchemaIdParameterName, schemaId);
			insert.SetParameterValue(SysPackageIdParameterName, packageId);
			insert.SetParameterValue(RecordIdParameterName, recordId);
			_queryExecutor.Execute(insert);
		}

		/// <inheritdoc cref="IPackageDataHistoryUtilities.UninstallPackageData(Guid)" />
		public void UninstallPackageData(Guid packageId) {
			var installedDataSchemaNames = GetInstalledDataSchemaNames(packageId);
			var orderedSchemas = GetOrderedSchemasForPackageDataUninstalling(installedDataSchemaNames);
			// Order matters: referencing schemas are cleared before the schemas they point to, so
			// foreign keys do not block the deletes.
			foreach (EntitySchema entitySchema in orderedSchemas) {
				DeletePackageSchemaData(packageId, entitySchema.Name);
			}
			// The history rows are dropped even when some record deletes failed and were only
			// logged, so those records are no longer tracked for this package.
			if (installedDataSchemaNames.Any()) {
				var delete = InitializeInstalledPackageDataDelete();
				delete.SetParameterValue(SysPackageIdParameterName, packageId);
				_queryExecutor.Execute(delete);
			}
		}
		#endregion

		#region Fields: Private
		private static readonly ILog _log = LogManager.GetLogger(typeof(PackageDataHistoryUtilities));
		#endregion
	}
}
