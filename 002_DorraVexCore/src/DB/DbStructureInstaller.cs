/*
 * Generates and runs database structure changes for entity schemas, then records each schema's
 * outcome on its SysSchema rows by setting LastError and StructureModifiedOn. InstallSchemas takes
 * schema descriptors and follows one of two paths: a name-based path when the
 * UpdateDbStructureOnceForEachSchemaName setting is on, or a UId-based path otherwise.
 * InstallRequiredSchemas reads the UIds flagged NeedUpdateStructure in the current workspace and
 * feeds them into that same method. InstallSystemSchemas and CreateLocalizationSchemas run their
 * own loops over schema manager items. The SysSchema queries are built lazily once, cached in
 * fields and reused by overwriting their named parameters. Subscribers follow progress through the
 * add, success and error events.
 */
namespace DorraVex.Core.DB
{
	#region Using

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB.DbStructureReader;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using global::Common.Logging;

	#endregion

	/// <summary>
	/// Database structure installation tools.
	/// </summary>
	internal class DbStructureInstaller : IDbStructureInstaller
	{
		#region Events

		/// <summary>
		/// DB script actions added event.
		/// </summary>
		public event EventHandler<SchemaDBActionsAddedEventArgs> SchemaDbActionsAdded;

		/// <summary>
		/// The handler is copied into a local before the null check, so a subscriber removed
		/// between the check and the call cannot cause a null invocation.
		/// </summary>
		private void OnSchemaDbActionsAdded(Guid uid, string name, SchemaDBActionsAddingResult result, string packageName,
			TimeSpan duration) {
			var handler = SchemaDbActionsAdded;
			if (handler == null) {
				return;
			}
			var args = new SchemaDBActionsAddedEventArgs(uid, name, result, packageName, duration);
			handler(this, args);
		}

		/// <summary>
		/// Log structure installation errors event.
		/// </summary>
		public event EventHandler<InstallErrorEventArgs> InstallError;

		/// <summary>
		/// The name-based install path passes Guid.Empty as uid because it only knows schemas by
		/// name there.
		/// </summary>
		private void OnInstallError(Guid uid, string name, string packageName, Exception exception, PackageInstallOperationType operationType) {
			var args = new InstallErrorEventArgs(uid, name, packageName, exception, operationType);
			InstallError?.Invoke(this, args);
		}

		/// <summary>
		/// Structure installation start event.
		/// </summary>
		public event EventHandler<InstallStartEventArgs> InstallStart;

		private void OnInstallStart(PackageInstallOperationType operationType) {
			var args = new InstallStartEventArgs(operationType);
			InstallStart?.Invoke(this, args);
		}

		/// <summary>
		/// Log structure successfull installation event
		/// </summary>
		public event EventHandler<InstallSuccessEventArgs> InstallSuccess;

		private void OnInstallSuccess(Guid uid, string name, PackageInstallOperationType operationType, string packageName) {
			var args = new InstallSuccessEventArgs(uid, name, operationType, packageName);
			InstallSuccess?.Invoke(this, args);
		}

		/// <summary>
		/// Raised only by the name-based install path, right before the collected DB actions are
		/// executed.
		/// </summary>
		public event EventHandler<EventArgs> ExecutingDBMetaAction;
		private void OnExecutingDBMetaAction() {
			ExecutingDBMetaAction?.Invoke(this, new EventArgs());
		}

		#endregion

		#region Constants

		private const string ResourceManagerName = "DorraVex.Core";
		/// <summary>
		/// These names are shared between the query builders below and the methods that assign
		/// parameter values through GetByName, so a name changed in one place must be changed in
		/// the other.
		/// </summary>
		private const string UIdParameterName = "UIdParam";
		private const string NameParameterName = "Name";
		private const string SchemaManagerParameterName = "SchemaManager";
		private const string LastErrorParameterName = "LastError";
		private const string SysSchemaSchemaName = "SysSchema";
		private const string StructureModifiedOnParameterName = "StructureModifiedOn";
		private const string SysPackageSchemaName = "SysPackage";

		#endregion

		#region Fields:Private

		/// <summary>
		/// Supplies the workspace, schema managers, DB engine and meta script used by every method
		/// here.
		/// </summary>
		private readonly UserConnection _userConnection;
		/// <summary>
		/// Each cached query is built on first access through its property and then reused. Callers
		/// overwrite its parameter values before every execution, so two calls running at once on
		/// one instance would share those values.
		/// </summary>
		private Select _requiredSchemasDbStructureSelect;
		private Update _schemaLastErrorByUIdUpdate;
		private Update _schemaLastErrorByNameUpdate;
		private Select _packageIdSubSelect;
		private DbStructureReader.IDbStructureReader _dbStructureReader;
		private Update _schemaDbStructureSuccessUpdate;
		private Update _schemaDbStructureSuccessUpdateByName;
		/// <summary>
		/// Created lazily from the connection; the setter lets another executor be supplied in its
		/// place.
		/// </summary>
		private IQueryExecutor _queryExecutor;
		/// <summary>
		/// Created lazily from the application connection unless a value is assigned first.
		/// </summary>
		private WorkspaceUtilities _workspaceUtilities;
		#endregion

		/// <summary>
		/// Monitor logs.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger<PackageInstallUtilities>();

		#region Constructors:Public

		/// <summary>
		/// A null connection is rejected at construction, because every member here dereferences
		/// it.
		/// </summary>
		public DbStructureInstaller(UserConnection userConnection) {
			_userConnection = userConnection ?? throw new ArgumentNullException(nameof(userConnection));
		}
		#endregion

		#region Properties:Private

		/// <summary>
		/// The lazy pattern used by the following properties: the Initialize method fills the field
		/// once, and later reads return the same query.
		/// </summary>
		private Select RequiredSchemasDbStructureSelect {
			get {
				if (_requiredSchemasDbStructureSelect == null) {
					InitializeRequiredSchemasDbStructureSelect();
				}
				return _requiredSchemasDbStructureSelect;
			}
		}

		private Update SchemaLastErrorByUIdUpdate {
			get {
				if (_schemaLastErrorByUIdUpdate == null) {
					InitializeSchemaLastErrorByUIdUpdate();
				}
				return _schemaLastErrorByUIdUpdate;
			}
		}

		private Update SchemaLastErrorByNameUpdate {
			get {
				if (_schemaLastErrorByNameUpdate == null) {
					InitializeSchemaLastErrorByNameUpdate();
				}
				return _schemaLastErrorByNameUpdate;
			}
		}

		private Select PackageIdSubSelect {
			get {
				if (_packageIdSubSelect == null) {
					InitializePackageIdSubSelect();
				}
				return _packageIdSubSelect;
			}
		}

		/// <summary>
		/// Read live from the connection each time, but the cached queries copy its value into a
		/// parameter when they are built. A workspace change after that point does not reach those
		/// queries.
		/// </summary>
		private Guid WorkspaceId {
			get {
				return _userConnection.Workspace.Id;
			}
		}

		/// <summary>
		/// Created on first use with the connection's DB engine and kept for the lifetime of this
		/// instance.
		/// </summary>
		private DbStructureReader.IDbStructureReader DbStructureReader {
			get {
				return _dbStructureReader ?? (_dbStructureReader = new DbStructureReader.DbStructureReader(_userConnection,
					_userConnection.DBEngine));
			}
		}

		private Update SchemaDbStructureSuccessUpdate {
			get {
				if (_schemaDbStructureSuccessUpdate == null) {
					InitializeSchemaDbStructureSuccessUpdate();
				}
				return _schemaDbStructureSuccessUpdate;
			}
		}

		private Update SchemaDbStructureSuccessUpdateByName {
			get {
				if (_schemaDbStructureSuccessUpdateByName == null) {
					InitializeSchemaDbStructureSuccessUpdateByName();
				}
				return _schemaDbStructureSuccessUpdateByName;
			}
		}

		internal IQueryExecutor QueryExecutor {
			get {
				return _queryExecutor ?? (_queryExecutor = new QueryExecutor(_userConnection));
			}
			set {
				_queryExecutor = value;
			}
		}

		internal WorkspaceUtilities WorkspaceUtilities {
			get => _workspaceUtilities ?? (_workspaceUtilities = new WorkspaceUtilities(_userConnection.AppConnection));
			set => _workspaceUtilities = value;
		}

		#endregion

		#region Methods:Private

		/// <summary>
		/// Collects the packages of every manager item with this exact name. Example: a schema X
		/// present in packages A and B gives "A, B"; no match gives an empty string.
		/// </summary>
		private string GetPackageNamesContainsSchema(string schemaName) {
			return string.Join(", ", _userConnection.EntitySchemaManager.AllItems.Where(i => i.Name == schemaName)
				.Select(i => i.PackageName));
		}

		/// <summary>
		/// Null, virtual and DB-view schemas get no structure actions; every install path uses this
		/// check to sort a schema into the skipped list.
		/// </summary>
		private bool CanGanerateDbActions(EntitySchema entitySchema) {
			return entitySchema != null && !entitySchema.IsVirtual && !entitySchema.IsDBView;
		}

		/// <summary>
		/// Mutates the schema instance in place, turning DBLevel requirements into
		/// ApplicationLevel. Each install path calls it just before actions are generated, so the
		/// scripts are built without any DBLevel column requirement.
		/// </summary>
		private void ClearSchemaColumnsDbLevelRequirementType(EntitySchema schema) {
			foreach (EntitySchemaColumn column in schema.Columns) {
				if (column.RequirementType == EntitySchemaColumnRequirementType.DBLevel) {
					column.RequirementType = EntitySchemaColumnRequirementType.ApplicationLevel;
				}
			}
		}

		/// <summary>
		/// Reports whether the meta script added anything by comparing counts. Example: 5 actions
		/// before and 8 after gives true; an unchanged 5 gives false, which the name-based path
		/// treats as skipped.
		/// </summary>
		private bool AddEntitySchemasSavingActions(DBMetaActionCollection actions, EntitySchema schema, bool forceUpdateStructure) {
			int actionCount = actions.Count;
			actions.UserConnection.DBMetaScript.AddEntitySchemaWithAdditionalSchemasSavingActions(actions, schema, forceUpdateStructure);
			return actions.Count > actionCount;
		}

		/// <summary>
		/// Stores the message cut to at most 500 characters on the row with this UId, limited to
		/// packages of the current workspace.
		/// </summary>
		private void WriteSchemaDbStructureLastError(Guid uid, Exception e) {
			QueryParameterCollection parameters = SchemaLastErrorByUIdUpdate.Parameters;
			parameters.GetByName(UIdParameterName).Value = uid;
			parameters.GetByName(LastErrorParameterName).Value = StringUtilities.Truncate(e.Message, 500);
			QueryExecutor.Execute(SchemaLastErrorByUIdUpdate);
		}

		/// <summary>
		/// The name variant filters on ManagerName (default EntitySchemaManager) instead of the
		/// workspace package list, so it updates the matching rows in every package.
		/// </summary>
		private void WriteSchemaDbStructureLastError(string name, Exception e) {
			QueryParameterCollection parameters = SchemaLastErrorByNameUpdate.Parameters;
			parameters.GetByName(NameParameterName).Value = name;
			parameters.GetByName(LastErrorParameterName).Value = StringUtilities.Truncate(e.Message, 500);
			QueryExecutor.Execute(SchemaLastErrorByNameUpdate);
		}

		/// <summary>
		/// Built fresh on each call because the NOT IN list changes. It sets the current time and a
		/// null LastError on all SysSchema rows in workspace packages except the listed UIds; a
		/// null or empty list clears every such row.
		/// </summary>
		private void ClearSchemaDbStructureLastError(Collection<Guid> uids) {
			Update updateQuery = new Update(_userConnection, SysSchemaSchemaName)
				.Set(StructureModifiedOnParameterName,
					new QueryParameter(StructureModifiedOnParameterName, _userConnection.CurrentUser.GetCurrentDateTime(), "DateTime"))
				.Set(LastErrorParameterName, Column.Parameter(null, "Text"))
				.Where("SysPackageId").In(PackageIdSubSelect) as Update;
			if (uids != null && uids.Count > 0) {
				updateQuery.And("UId").Not().In(Column.Parameters(uids));
			}
			updateQuery.Execute();
		}

		/// <summary>
		/// Selects UIds from VwSysEntitySchemaInWorkspace that are flagged NeedUpdateStructure in
		/// the current workspace; InstallRequiredSchemas consumes the result.
		/// </summary>
		private void InitializeRequiredSchemasDbStructureSelect() {
			_requiredSchemasDbStructureSelect = new Select(_userConnection)
				.Column("UId")
				.From("VwSysEntitySchemaInWorkspace")
				.Where("SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.And("NeedUpdateStructure").IsEqual(Column.Parameter(true)) as Select;
			_requiredSchemasDbStructureSelect.InitializeParameters();
		}

		/// <summary>
		/// Update by UId whose LastError and UId parameters are left null here and filled by
		/// WriteSchemaDbStructureLastError before each run.
		/// </summary>
		private void InitializeSchemaLastErrorByUIdUpdate() {
			_schemaLastErrorByUIdUpdate = new Update(_userConnection, SysSchemaSchemaName)
				.Set(LastErrorParameterName, new QueryParameter(LastErrorParameterName, null, "Text"))
				.Where("SysPackageId").In(PackageIdSubSelect)
				.And("UId").IsEqual(new QueryParameter(UIdParameterName, null, "Guid")) as Update;
			_schemaLastErrorByUIdUpdate.InitializeParameters();
		}

		/// <summary>
		/// Name-based error update; its SchemaManager parameter keeps its built-in default, and
		/// only Name and LastError are set per call.
		/// </summary>
		private void InitializeSchemaLastErrorByNameUpdate() {
			_schemaLastErrorByNameUpdate = new Update(_userConnection, SysSchemaSchemaName)
				.Set(LastErrorParameterName, new QueryParameter(LastErrorParameterName, null, "Text"))
				.Where(NameParameterName).IsEqual(new QueryParameter(NameParameterName, null, "Text"))
				.And("ManagerName").IsEqual(new QueryParameter(SchemaManagerParameterName, "EntitySchemaManager")) as Update;
			_schemaLastErrorByNameUpdate.InitializeParameters();
		}

		/// <summary>
		/// Subquery of package Ids in the current workspace; the UId-based and success updates use
		/// it to keep changes inside this workspace.
		/// </summary>
		private void InitializePackageIdSubSelect() {
			_packageIdSubSelect = new Select(_userConnection).Column("Id").From(SysPackageSchemaName)
				.Where(SysPackageSchemaName, "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId)) as Select;
			_packageIdSubSelect.InitializeParameters();
		}

		/// <summary>
		/// Success update keyed by UId: it sets a null LastError and leaves StructureModifiedOn to
		/// be filled by ClearSchemaLastError.
		/// </summary>
		private void InitializeSchemaDbStructureSuccessUpdate() {
			_schemaDbStructureSuccessUpdate = new Update(_userConnection, SysSchemaSchemaName)
				.Set(StructureModifiedOnParameterName, new QueryParameter(StructureModifiedOnParameterName, null, "DateTime"))
				.Set(LastErrorParameterName, Column.Parameter(null, "Text"))
				.Where("SysPackageId").In(PackageIdSubSelect)
				.And("UId").IsEqual(new QueryParameter(UIdParameterName, null, "Guid")) as Update;
			_schemaDbStructureSuccessUpdate.InitializeParameters();
		}

		/// <summary>
		/// Same success update keyed by schema name, still limited to workspace packages.
		/// </summary>
		private void InitializeSchemaDbStructureSuccessUpdateByName() {
			_schemaDbStructureSuccessUpdateByName = new Update(_userConnection, SysSchemaSchemaName)
				.Set(StructureModifiedOnParameterName, new QueryParameter(StructureModifiedOnParameterName, null, "DateTime"))
				.Set(LastErrorParameterName, Column.Parameter(null, "Text"))
				.Where("SysPackageId").In(PackageIdSubSelect)
				.And(NameParameterName).IsEqual(new QueryParameter(NameParameterName, null, "Text")) as Update;
			_schemaDbStructureSuccessUpdateByName.InitializeParameters();
		}

		/// <summary>
		/// The global setting decides whether the table check goes through the schema comparer or
		/// the cached structure reader.
		/// </summary>
		private bool IsSchemaExist(string schemaName) {
			if (!GlobalAppSettings.UseDbStructureReader) {
				return EntitySchemaComparer.GetTableExists(schemaName, _userConnection);
			}
			return DbStructureReader.IsTableExist(schemaName);
		}

		/// <summary>
		/// Loads a runtime instance for each name and skips resource initialization when the global
		/// setting asks for that. A failing name is recorded, reported with its package names and
		/// then either skipped or rethrown, depending on continueIfError.
		/// </summary>
		private List<EntitySchema> GetEntitySchemaInstancesByNames(IEnumerable<string> schemaNames, Collection<string> errorEntitySchemaNames, bool continueIfError, out bool hasErrors) {
			EntitySchemaManager schemaManager = _userConnection.EntitySchemaManager;
			List<EntitySchema> schemas = new List<EntitySchema>();
			hasErrors = false;
			foreach (string schemaName in schemaNames) {
				try {
					ISchemaManagerItem<EntitySchema> schemaManagerItem = schemaManager.GetItemByName(schemaName);
					EntitySchema schema = schemaManager.GetRuntimeInstanceFromMetadata(schemaManagerItem.UId,
						!GlobalAppSettings.SkipInitInstanceResourcesOnUpdateDbStructure);
					schemas.Add(schema);
				} catch (Exception ex) {
					hasErrors = true;
					errorEntitySchemaNames.Add(schemaName);
					string packageName = GetPackageNamesContainsSchema(schemaName);
					OnInstallError(Guid.Empty, schemaName, packageName, ex, PackageInstallOperationType.SchemaDBStructure);
					if (!continueIfError) {
						throw;
					}
				}
			}
			return schemas;
		}

		/// <summary>
		/// Expands each schema into its own name plus its localization, record-rights and
		/// track-changes schema names where present. On non-Oracle engines this list prefills the
		/// meta info cache.
		/// </summary>
		private List<string> GetNamesWithAdditionalSchemaNames(IEnumerable<EntitySchema> entitySchemas) {
			List<string> schemaNames = new List<string>();
			foreach (EntitySchema schema in entitySchemas) {
				schemaNames.Add(schema.Name);
				if (schema.IsLocalizable) {
					schemaNames.Add(schema.LocalizationSchemaName);
				}
				EntitySchema securitySchema = _userConnection.DBSecurityEngine.GetRecordRightsSchema(schema);
				if (securitySchema != null) {
					schemaNames.Add(securitySchema.Name);
				}
				if (schema.IsTrackChangesInDB) {
					schemaNames.Add(schema.GetTrackChangesInDBSchemaName());
				}
			}
			return schemaNames;
		}

		// Install structure of receiving by name schemas.
		private bool InstallSchemasBySchemaName(IEnumerable<string> schemaNames, ActionsConfig actionsConfig, bool continueIfError = true, bool forceUpdateStructure = false) {
			// Empty input returns success at once, with no action collection, events or SysSchema
			// updates.
			if (schemaNames.Any() == false) {
				return true;
			}
			bool hasErrors = false;
			DBMetaActionCollection actions = _userConnection.DBMetaScript.CreateDbMetaActionCollection();
			Collection<string> errorEntitySchemaNames = new Collection<string>();
			Collection<string> skippedEntitySchemaNames = new Collection<string>();
			// The handler is the local function at the end of this method. It captures hasErrors
			// and errorEntitySchemaNames, so a failure during Execute changes the return value,
			// and the finally block removes it.
			actions.ActionExecuteError += DbMetaActionExecuteError;

			List<EntitySchema> entitySchemas = GetEntitySchemaInstancesByNames(schemaNames, errorEntitySchemaNames, continueIfError,
				out bool hasGetEntitySchemaInstancesErrors);
			// Links lookup columns to already loaded instances before any actions are generated;
			// see PrepareLookupColumnReferenceSchemas.
			if (GlobalAppSettings.UseCachedReferenceSchemas) {
				PrepareLookupColumnReferenceSchemas(entitySchemas);
			}
			hasErrors = hasErrors || hasGetEntitySchemaInstancesErrors;
			// The meta info cache is filled before generation, keyed by UIds on Oracle and by the
			// expanded name list elsewhere, and it is always cleared in the finally block.
			if (GlobalAppSettings.UseCachedDbMetaProperties) {
				if (_userConnection.DBEngine.DBEngineType == DBEngineType.Oracle) {
					IEnumerable<Guid> schemaUIds = entitySchemas.Select(schema => schema.UId);
					_userConnection.DBMetaScript.InitializeDbMetaInfoCache(schemaUIds);
				} else {
					List<string> schemaNamesWithAdditionalSchemaNames = GetNamesWithAdditionalSchemaNames(entitySchemas);
					_userConnection.DBMetaScript.InitializeDbMetaInfoCache(schemaNamesWithAdditionalSchemaNames);
				}
			}
			try {
				foreach (EntitySchema schema in entitySchemas) {
					string schemaName = schema.Name;
					string packageName = GetPackageNamesContainsSchema(schemaName);
					try {
						Stopwatch stopwatch = Stopwatch.StartNew();
						// Schemas that cannot produce actions are marked skipped and continue
						// before any add event is raised.
						if (!CanGanerateDbActions(schema)) {
							skippedEntitySchemaNames.Add(schemaName);
							continue;
						}
						ClearSchemaColumnsDbLevelRequirementType(schema);
						bool wasAdded = AddEntitySchemasSavingActions(actions, schema, forceUpdateStructure);
						stopwatch.Stop();
						// A schema with no new actions counts as skipped, so it is cleared in
						// finally but gets no success event.
						if (!wasAdded) {
							skippedEntitySchemaNames.Add(schemaName);
						}
						SchemaDBActionsAddingResult result = wasAdded ? SchemaDBActionsAddingResult.Added : SchemaDBActionsAddingResult.Skipped;
						OnSchemaDbActionsAdded(schema.UId, schema.Name, result, packageName, stopwatch.Elapsed);
					} catch (Exception ex) {
						hasErrors = true;
						errorEntitySchemaNames.Add(schemaName);
						OnInstallError(Guid.Empty, schemaName, packageName, ex, PackageInstallOperationType.SchemaDBStructure);
						if (!continueIfError) {
							throw;
						}
					}
				}
				OnExecutingDBMetaAction();
				// All collected actions run in one batch, and execution failures arrive through
				// DbMetaActionExecuteError.
				actions.Execute(actionsConfig);
			} finally {
				if (GlobalAppSettings.UseCachedDbMetaProperties) {
					_userConnection.DBMetaScript.ClearDbMetaInfoCache();
				}
				// Success is the input names minus failed and skipped ones, and Except also
				// removes duplicates. This runs in finally, so it happens even when an exception
				// is propagating.
				foreach (string schemaName in schemaNames.Except(errorEntitySchemaNames).Except(skippedEntitySchemaNames)) {
					OnInstallSuccess(Guid.Empty, schemaName, PackageInstallOperationType.SchemaDBStructure, GetPackageNamesContainsSchema(schemaName));
					ClearSchemaLastError(schemaName);
				}
				// Skipped schemas still get a null LastError and a fresh StructureModifiedOn, but
				// no success event.
				foreach (string schemaName in skippedEntitySchemaNames) {
					ClearSchemaLastError(schemaName);
				}
				actions.ActionExecuteError -= DbMetaActionExecuteError;
			}
			return !hasErrors;

			// Sets Continue from continueIfError, so execution stops at the first failing action
			// when that flag is false. The package name is reported empty, and the error is
			// written by schema name.
			void DbMetaActionExecuteError(object sender, DBMetaActionExecuteErrorEventArgs eventArgs) {
				EntitySchema errorSchema = eventArgs.Action.EntitySchema;
				DBMetaActionExecuteException exception = eventArgs.Exception;
				_log.Error(exception);
				eventArgs.Continue = continueIfError;
				hasErrors = true;
				if (errorSchema != null) {
					errorEntitySchemaNames.Add(errorSchema.Name);
					OnInstallError(Guid.Empty, errorSchema.Name, string.Empty, exception, PackageInstallOperationType.SchemaDBStructure);
					WriteSchemaDbStructureLastError(errorSchema.Name, exception);
				}
			}
		}

		/// <summary>
		/// Keeps one instance per UId. Example: schemas A and B both look up C, which is not in the
		/// list; A's column loads C and adds it to the map, and B's column reuses it. Duplicate
		/// UIds in the input make ToDictionary throw.
		/// </summary>
		private void PrepareLookupColumnReferenceSchemas(List<EntitySchema> entitySchemas) {
			Dictionary<Guid, EntitySchema> entityDict = entitySchemas.ToDictionary(entity => entity.UId, entity => entity);
			foreach (EntitySchema schema in entitySchemas) {
				foreach (EntitySchemaColumn schemaColumn in schema.Columns) {
					if (schemaColumn.IsLookupType && GuidUtilities.IsNotEmpty(schemaColumn.ReferenceSchemaUId)) {
						if (entityDict.ContainsKey(schemaColumn.ReferenceSchemaUId)) {
							schemaColumn.ReferenceSchema = entityDict[schemaColumn.ReferenceSchemaUId];
						} else {
							schemaColumn.ReferenceSchema = _userConnection.EntitySchemaManager.GetRuntimeInstanceFromMetadata(
							schemaColumn.ReferenceSchemaUId, !GlobalAppSettings.SkipInitInstanceResourcesOnUpdateDbStructure);
							entityDict.Add(schemaColumn.ReferenceSchemaUId, schemaColumn.ReferenceSchema);
						}
					}
				}
			}
		}

		#endregion

		#region Methods:Public

		/// <summary>
		/// The name-based branch ignores batchExecute and forceUpdateStructure and always passes
		/// false for the latter. The UId branch builds actions per schema and runs them either in
		/// one batch or after each schema.
		/// </summary>
		public bool InstallSchemas(IEnumerable<SchemaDescriptor> schemaDescriptors,
			ActionsConfig actionsConfig, bool continueIfError = true, bool batchExecute = true, bool forceUpdateStructure = false) {
			if (GlobalAppSettings.UpdateDbStructureOnceForEachSchemaName) {
				IEnumerable<string> schemaNames = schemaDescriptors.Select(x => x.Name).Distinct();
				return InstallSchemasBySchemaName(schemaNames, actionsConfig, continueIfError, false);
			}
			bool hasErrors = false;
			DBMetaActionCollection actions = _userConnection.DBMetaScript.CreateDbMetaActionCollection();
			Collection<Guid> errorEntitySchemaUIds = new Collection<Guid>();
			Collection<Guid> skippedEntitySchemaUIds = new Collection<Guid>();
			// A deferred query over the descriptors; it is enumerated again by the loop and by the
			// Except in the finally block.
			IEnumerable<Guid> schemaUIds = schemaDescriptors.Select(descriptor => descriptor.UId);
			// Each failing UId is reported and written once. If First finds no descriptor, or a
			// report fails, the catch raises an error event with whatever is known and rethrows
			// when continueIfError is false.
			actions.ActionExecuteError += (sender, eventArgs) => {
				SchemaDescriptor schemaDescriptor = null;
				try {
					eventArgs.Continue = continueIfError;
					hasErrors = true;
					EntitySchema schema = eventArgs.Action.EntitySchema;
					if (schema != null) {
						Guid schemaUId = schema.UId;
						var exception = eventArgs.Exception;
						if (!errorEntitySchemaUIds.Contains(schemaUId)) {
							errorEntitySchemaUIds.Add(schemaUId);
							schemaDescriptor = schemaDescriptors.First(descriptor => descriptor.UId == schemaUId);
							OnInstallError(schemaDescriptor.UId, schemaDescriptor.Name, schemaDescriptor.Package.Name, exception, PackageInstallOperationType.SchemaDBStructure);
							WriteSchemaDbStructureLastError(schemaUId, exception);
						}
						_log.Error(exception);
					}
				} catch (Exception ex) {
					OnInstallError(schemaDescriptor?.UId ?? Guid.Empty, schemaDescriptor?.Name, schemaDescriptor?.Package?.Name, ex, PackageInstallOperationType.SchemaDBStructure);
					if (!continueIfError) {
						throw;
					}
				}
			};
			EntitySchemaManager schemaManager = _userConnection.EntitySchemaManager;
			try {
				foreach (Guid schemaUId in schemaUIds) {
					try {
						EntitySchema schema = schemaManager.GetInstanceFromMetaData(schemaUId);
						string packageName = schemaManager.GetItemByRealUId(schemaUId).PackageName;
						// A non-generatable schema has its LastError cleared right away and is
						// excluded from the success list.
						if (!CanGanerateDbActions(schema)) {
							ClearSchemaLastError(schemaUId);
							skippedEntitySchemaUIds.Add(schemaUId);
							continue;
						}
						ClearSchemaColumnsDbLevelRequirementType(schema);
						Stopwatch stopwatch = Stopwatch.StartNew();
						// Unlike the name-based path, the result is not checked, so the event
						// always says Added.
						AddEntitySchemasSavingActions(actions, schema, forceUpdateStructure);
						stopwatch.Stop();
						OnSchemaDbActionsAdded(schema.UId, schema.Name, SchemaDBActionsAddingResult.Added, packageName, stopwatch.Elapsed);
						// With batchExecute false, each schema's actions run and are cleared
						// immediately, so an execution error stays tied to the schema that was
						// just added.
						if (!batchExecute) {
							actions.Execute(actionsConfig);
							actions.Clear();
						}
					} catch (Exception e) {
						hasErrors = true;
						WriteSchemaDbStructureLastError(schemaUId, e);
						SchemaDescriptor schemaDescriptor = schemaDescriptors.First(descriptor => descriptor.UId == schemaUId);
						if (!errorEntitySchemaUIds.Contains(schemaUId)) {
							errorEntitySchemaUIds.Add(schemaUId);
						}
						OnInstallError(schemaDescriptor.UId, schemaDescriptor.Name, schemaDescriptor.Package.Name, e, PackageInstallOperationType.SchemaDBStructure);
						if (!continueIfError) {
							throw;
						}
					}
				}
				if (batchExecute) {
					actions.Execute(actionsConfig);
				}
			} finally {
				// Runs in finally. Every UId not marked failed or skipped has its LastError
				// cleared and gets a success event with the manager item's name and package.
				foreach (Guid schemaUId in schemaUIds.Except(errorEntitySchemaUIds).Except(skippedEntitySchemaUIds)) {
					ClearSchemaLastError(schemaUId);
					ISchemaManagerItem<EntitySchema> schemaManagerItem = schemaManager.GetItemByRealUId(schemaUId);
					OnInstallSuccess(schemaUId, schemaManagerItem.Name, PackageInstallOperationType.SchemaDBStructure, schemaManagerItem.PackageName);
				}
			}
			return !hasErrors;
		}

		/// <summary>
		/// Install structure of receiving by UIds schemas.
		/// </summary>
		/// <param name="schemaUIds">Schema UIds list.</param>
		/// <param name="continueIfError">Continue schema structure installation if error occurs.</param>
		/// <param name="actionsConfig">Options of DB script execution.</param>
		/// <returns>Status of successful installation.</returns>
		public bool InstallSchemas(IEnumerable<Guid> schemaUIds, bool continueIfError,
			ActionsConfig actionsConfig = ActionsConfig.Default) {
			// Builds descriptors from the UIds and runs the descriptor overload in batch mode
			// without forced updates.
			var schemaDescriptors = PackageInstallUtilities.CreateSchemaDescriptors(schemaUIds, _userConnection);
			return InstallSchemas(schemaDescriptors, actionsConfig, continueIfError, true, false);
		}


		/// <summary>
		/// Install structure of receiving by UIds system schemas.
		/// </summary>
		/// <param name="continueIfError">Continue schema structure installation if error occurs.</param>
		/// <returns>Status of successful installation.</returns>
		public bool InstallSystemSchemas(bool continueIfError = true) {
			// Only base structure actions are generated here, one per system manager item, and the
			// start event is raised before anything else.
			SystemEntitySchemaManager systemSchemaManager = _userConnection.SystemEntitySchemaManager;
			bool hasErrors = false;
			DBMetaActionCollection actions = new DBMetaActionCollection(_userConnection);
			Collection<Guid> errorEntitySchemaUIds = new Collection<Guid>();
			Collection<Guid> skippedEntitySchemaUIds = new Collection<Guid>();
			OnInstallStart(PackageInstallOperationType.SchemaDBStructure);
			// Records each failing UId once, writes its LastError and reports it with the package
			// of its schema manager item.
			actions.ActionExecuteError += (sender, eventArgs) => {
				eventArgs.Continue = continueIfError;
				hasErrors = true;
				EntitySchema schema = eventArgs.Action.EntitySchema;
				if (schema != null) {
					Guid schemaUId = schema.UId;
					if (!errorEntitySchemaUIds.Contains(schemaUId)) {
						errorEntitySchemaUIds.Add(schemaUId);
						WriteSchemaDbStructureLastError(schemaUId, eventArgs.Exception);
						OnInstallError(schemaUId, schema.Name, schema.SchemaManagerItem.PackageName,
							eventArgs.Exception, PackageInstallOperationType.SchemaDBStructure);
					}
				}
			};
			// Starts as an empty list, so the finally block can still enumerate it if GetItems
			// throws.
			IEnumerable<ISchemaManagerItem<EntitySchema>> schemaManagerItems = new List<ISchemaManagerItem<EntitySchema>>();
			try {
				schemaManagerItems = systemSchemaManager.GetItems();
				foreach (ISchemaManagerItem<EntitySchema> schemaManagerItem in schemaManagerItems) {
					Stopwatch stopwatch = Stopwatch.StartNew();
					EntitySchema schema = schemaManagerItem.Instance;
					Guid schemaUId = schema.UId;
					if (!CanGanerateDbActions(schema)) {
						skippedEntitySchemaUIds.Add(schemaUId);
						continue;
					}
					ClearSchemaColumnsDbLevelRequirementType(schema);
					try {
						actions.UserConnection.DBMetaScript.AddEntitySchemaBaseStructureSavingActions(actions, schema);
						stopwatch.Stop();
						OnSchemaDbActionsAdded(schemaUId, schema.Name, SchemaDBActionsAddingResult.Added, string.Empty, stopwatch.Elapsed);
					} catch (Exception ex) {
						hasErrors = true;
						OnInstallError(schemaUId, schema.Name, schema.SchemaManagerItem.PackageName, ex, PackageInstallOperationType.SchemaDBStructure);
						WriteSchemaDbStructureLastError(schemaUId, ex);
						if (!continueIfError) {
							throw;
						}
					}
				}
				// Runs with the collection's default configuration, since this method takes no
				// ActionsConfig.
				actions.Execute();
			} finally {
				// The bulk clear runs only with a DB connection. It excludes failed UIds only, so
				// skipped schemas and every other workspace package row are cleared too.
				if (!_userConnection.AppConnection.WithoutConnectionToDB) {
					ClearSchemaDbStructureLastError(errorEntitySchemaUIds);
				}
				// A deferred query, evaluated by the foreach below, that reports success for items
				// neither failed nor skipped.
				var query = schemaManagerItems.Where(schema => !errorEntitySchemaUIds.Contains(schema.Instance.UId)
					&& !skippedEntitySchemaUIds.Contains(schema.Instance.UId))
					.Select(schema => new {
						UId = schema.Instance.UId,
						Name = schema.Instance.Name,
						PackageName = schema.PackageName
					});
				foreach (var item in query) {
					OnInstallSuccess(item.UId, item.Name, PackageInstallOperationType.SchemaDBStructure, item.PackageName);
				}
			}
			return !hasErrors;
		}

		/// <summary>
		/// Install structure of only schemas, which has flag NeedUpdateStructure.
		/// </summary>
		/// <param name="continueIfError">Continue schema structure installation if error occurs.</param>
		/// <returns>Status of successful installation.</returns>
		public bool InstallRequiredSchemas(bool continueIfError = true) {
			Collection<Guid> schemaUIds = new Collection<Guid>();
			// Reads every flagged UId first, then installs them with the default actions config in
			// batch mode.
			RequiredSchemasDbStructureSelect.ExecuteReader(dataReader => {
				schemaUIds.Add(DBUtilities.GetColumnValue<Guid>(dataReader, "UId"));
			});
			var schemaDescriptors = PackageInstallUtilities.CreateSchemaDescriptors(schemaUIds, _userConnection);
			return InstallSchemas(schemaDescriptors, ActionsConfig.Default, continueIfError, true, false);
		}

		/// <summary>
		/// Create structure of localization schemas.
		/// </summary>
		/// <returns>Flag of includes actions in the collection.</returns>
		public bool CreateLocalizationSchemas(ActionsConfig actionsConfig) {
			// Each schema gets its own action collection, executed at once, so one failure neither
			// blocks nor rolls back the others. Errors are reported and skipped, and the method
			// always returns true.
			DBMetaScript dbMetaScript = _userConnection.DBMetaScript;
			EntitySchemaManager schemaManager = _userConnection.EntitySchemaManager;
			foreach (ISchemaManagerItem<EntitySchema> item in schemaManager.GetItems()) {
				Stopwatch stopwatch = Stopwatch.StartNew();
				EntitySchema schema = schemaManager.GetInstanceFromMetaData(item.UId);
				// The localization schema is requested for every item, before the localizable
				// check decides whether it is used.
				EntitySchema localSchema = schema.GetLocalizationSchema(true);
				// A table is created only for a localizable, non-view, non-virtual schema whose
				// localization table is missing; any other case is reported as Skipped under the
				// base schema's name.
				if (!schema.IsDBView && !schema.IsVirtual && schema.IsLocalizable && !IsSchemaExist(localSchema.Name)) {
					var actions = new DBMetaActionCollection(_userConnection);
					try {
						dbMetaScript.AddEntitySchemaSavingActions(actions, localSchema, false);
						actions.Execute(actionsConfig);
					} catch (Exception ex) {
						OnInstallError(schema.UId, localSchema.Name, item.PackageName, ex, PackageInstallOperationType.SchemaDBStructure);
						continue;
					} finally {
						stopwatch.Stop();
					}
					// Reached only after a successful execution; the catch continues past it, and
					// finally has already stopped the stopwatch.
					OnSchemaDbActionsAdded(schema.UId, localSchema.Name, SchemaDBActionsAddingResult.Added, item.PackageName, stopwatch.Elapsed);
				} else {
					stopwatch.Stop();
					OnSchemaDbActionsAdded(schema.UId, schema.Name, SchemaDBActionsAddingResult.Skipped, item.PackageName, stopwatch.Elapsed);
				}
			}
			return true;
		}

		/// <summary>
		/// Clears schema last error.
		/// </summary>
		/// <param name="schemaUId">Schema UId.</param>
		public void ClearSchemaLastError(Guid schemaUId) {
			// Marks the schema's row in workspace packages as current: a null LastError and the
			// user's current time in StructureModifiedOn.
			QueryParameterCollection parameters = SchemaDbStructureSuccessUpdate.Parameters;
			parameters.GetByName(UIdParameterName).Value = schemaUId;
			parameters.GetByName(StructureModifiedOnParameterName).Value = _userConnection.CurrentUser.GetCurrentDateTime();
			QueryExecutor.Execute(SchemaDbStructureSuccessUpdate);
		}

		/// <summary>
		/// Clears schema last error.
		/// </summary>
		/// <param name="schemaName">Schema name.</param>
		public void ClearSchemaLastError(string schemaName) {
			// Same update by name, limited to workspace packages, unlike the name-based error
			// write.
			QueryParameterCollection parameters = SchemaDbStructureSuccessUpdateByName.Parameters;
			parameters.GetByName(NameParameterName).Value = schemaName;
			parameters.GetByName(StructureModifiedOnParameterName).Value = _userConnection.CurrentUser.GetCurrentDateTime();
			QueryExecutor.Execute(SchemaDbStructureSuccessUpdateByName);
		}

		#endregion
	}

}
