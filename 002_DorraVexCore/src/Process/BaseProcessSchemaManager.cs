/*
 * Manages process schemas as version groups, where each group is a root schema plus the items
 * whose ParentUId points at it. It chooses the active version of each group and writes each
 * schema's start signal events and flow schema to the database whenever its sources load. Before a
 * process is removed, it clears the process's runtime data from the database. Loading sources runs
 * ActualizeSchemaInfo, which registers start events, saves the flow schema and raises
 * ProcessInfoActualized. _activeVersionItemsCache maps a root UId to the active version UId, and
 * handlers that ResubscribeOnEvents attaches during Initialize drop an entry whenever an item in
 * that group is added, removed, re-versioned or actualized. Several SQL query objects are built on
 * first use, kept in fields, and get fresh parameter values before each execution.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DI;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Store;
	using global::Common.Logging;
	using Newtonsoft.Json;

	/// <summary>
	/// Represents a base class of the schema manager of process flow.
	/// </summary>
	public abstract class BaseProcessSchemaManager<TBaseProcessSchema> : FileSystemEnabledSchemaManager<TBaseProcessSchema>,
		IBaseProcessSchemaManager
		where TBaseProcessSchema : BaseProcessSchema, ISchemaManagerSchema<TBaseProcessSchema>, ICloneable
	{

		#region Constants: Private

		/// <summary>
		/// "Id" serves both as a column name and as a parameter name in the queries below, and
		/// GuidTypeName is the data value type given to every Guid parameter.
		/// </summary>
		private const string GuidTypeName = "Guid";
		private const string IdParameterName = "Id";
		private const string SysSchemaIdParameterName = "SysSchemaId";

		#endregion

		#region Constants: Protected

		/// <summary>
		/// Matched against SysSchemaProperty.Name in the max version query, so only properties
		/// named this way are counted.
		/// </summary>
		protected const string VersionPropertyName = "Version";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Keyed by root schema UId, with the active version's UId as the value. It is filled only
		/// on the package order path of GetActiveVersionItem. One entry is dropped per group
		/// change, and the whole cache is cleared in InitializeItems or in Initialize, depending on
		/// FeatureOptimizeManagersSynchronization.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, Guid> _activeVersionItemsCache =
			new ConcurrentDictionary<Guid, Guid>();

		/// <summary>
		/// These query objects are built once with whichever connection first asks for them and are
		/// then reused. Callers overwrite the parameter values right before each execution.
		/// </summary>
		private Delete _sysEntityPrcStartEventByIdDelete;
		private Select _sysEntityPrcStartEventSelect;
		private Delete _intermediateEventsByProcessSchemaIdDelete;
		/// <summary>
		/// Holds rendered SQL text rather than a query object. It is rebuilt only while it is null
		/// or empty.
		/// </summary>
		private string _sysProcessDataHierarchicalSelectText;
		private Select _sysEntityCommonPrcElSelect;
		private Select _maxVersionProcessSchemaSelect;

		/// <summary>
		/// Each of these is resolved or built on first access through the matching property below,
		/// and then kept for the manager's lifetime.
		/// </summary>
		private IBaseProcessSchemaSettingsHelper _baseProcessSchemaSettingsHelper;
		private IProcessLogStorage _processLogStorage;
		private ISysProcessElementToDoHelper _processElementToDoHelper;
		private ISysPrcPersistentStoreHelper _persistentStoreHelper;
		private IFlowSchemaStorage _flowSchemaStorage;

		#endregion


		#region Properties: Protected

		/// <summary>
		/// Creates the interpretation validator.
		/// </summary>
		protected abstract IInterpretationValidator<TBaseProcessSchema> CreateInterpretationValidator(UserConnection userConnection);

		/// <summary>
		/// Gets the process log object.
		/// </summary>
		protected virtual ILog Log => CommonProcessUtilities.ProcessDesignLog;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// On first read this builds a BaseProcessSchemaSettingsHelper over AppConnection and wraps
		/// it in a caching helper that uses the shared local cache. A value assigned through the
		/// setter replaces the built one and is returned from then on.
		/// </summary>
		internal IBaseProcessSchemaSettingsHelper BaseProcessSchemaSettingsHelper {
			get {
				if (_baseProcessSchemaSettingsHelper == null) {
					var appConnection = AppConnection;
					var baseProcessSchemaSettingsHelper = new BaseProcessSchemaSettingsHelper(appConnection);
					ISynchronizedLocalCache cache = CachingProcessSchemaSettingsHelper.GetCache();
					_baseProcessSchemaSettingsHelper = new CachingProcessSchemaSettingsHelper(baseProcessSchemaSettingsHelper, cache);
				}
				return _baseProcessSchemaSettingsHelper;
			}
			set => _baseProcessSchemaSettingsHelper = value;
		}

		/// <summary>
		/// Resolved from CoreApiContainer on first access and cached. Because it is virtual, a
		/// subclass can supply another storage.
		/// </summary>
		internal virtual IProcessLogStorage ProcessLogStorage =>
			_processLogStorage ?? (_processLogStorage = CoreApiContainer.Resolve<IProcessLogStorage>());

		internal virtual ISysProcessElementToDoHelper ProcessElementToDoHelper =>
			_processElementToDoHelper ?? (_processElementToDoHelper = CoreApiContainer.Resolve<ISysProcessElementToDoHelper>());

		internal virtual ISysPrcPersistentStoreHelper PersistentStoreHelper =>
			_persistentStoreHelper ?? (_persistentStoreHelper = CoreApiContainer.Resolve<ISysPrcPersistentStoreHelper>());

		/// <summary>
		/// Unlike the helpers above, this one also has a setter, so an assigned storage is used
		/// instead of the container's.
		/// </summary>
		internal IFlowSchemaStorage FlowSchemaStorage {
			get => _flowSchemaStorage ?? (_flowSchemaStorage = CoreApiContainer.Resolve<IFlowSchemaStorage>());
			set => _flowSchemaStorage = value;
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the process is enabled.
		/// </summary>
		public event EventHandler<BaseProcessItemModificationEventArgs<TBaseProcessSchema>> ProcessEnabled;

		/// <summary>
		/// Client event handler.
		/// </summary>
		protected virtual void OnProcessEnabled(BaseProcessItemModificationEventArgs<TBaseProcessSchema> e) {
			// With no subscribers, the null-conditional call does nothing.
			ProcessEnabled?.Invoke(this, e);
		}

		/// <summary>
		/// Occurs when the process is disabled.
		/// </summary>
		public event EventHandler<BaseProcessItemModificationEventArgs<TBaseProcessSchema>> ProcessDisabled;

		/// <summary>
		/// Client event handler.
		/// </summary>
		protected virtual void OnProcessDisabled(BaseProcessItemModificationEventArgs<TBaseProcessSchema> e) {
			ProcessDisabled?.Invoke(this, e);
		}

		/// <summary>
		/// Occurs when the active version of the process is changed.
		/// </summary>
		public event EventHandler<BaseProcessItemModificationEventArgs<TBaseProcessSchema>> ProcessVersionChanged;

		/// <summary>
		/// Client event handler.
		/// </summary>
		protected virtual void OnProcessVersionChanged(BaseProcessItemModificationEventArgs<TBaseProcessSchema> e) {
			ProcessVersionChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Occurs when the process schema info is actualized.
		/// </summary>
		public event EventHandler<BaseProcessSchemaModificationEventArgs<TBaseProcessSchema>> ProcessInfoActualized;

		/// <summary>
		/// Client event handler.
		/// </summary>
		protected virtual void OnProcessInfoActualized(BaseProcessSchemaModificationEventArgs<TBaseProcessSchema> e) {
			ProcessInfoActualized?.Invoke(this, e);
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// When FeatureOptimizeManagersSynchronization is on, the cache is cleared each time items
		/// are reinitialized. When the feature is off, Initialize clears it instead, so exactly one
		/// of the two places does the clearing.
		/// </summary>
		protected override bool InitializeItems() {
			bool result = base.InitializeItems();
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				_activeVersionItemsCache.Clear();
			}
			return result;
		}

		/// <summary>
		/// Overridden with an empty body, so saving a process schema writes no metadata difference
		/// package.
		/// </summary>
		protected override void SaveMetaDataDifferencePackage(TBaseProcessSchema schema, SysSchema sysSchema,
			string schemaMetaData, UserConnection userConnection, bool isNew) { }

		/// <summary>
		/// Every load of a schema's sources also runs ActualizeSchemaInfo after the base load. As a
		/// result, loading sources writes start events and the flow schema to the database and
		/// raises ProcessInfoActualized.
		/// </summary>
		protected override EntityCollection GetSchemaSources(TBaseProcessSchema schema,
				Guid schemaId, UserConnection connection) {
			EntityCollection result = base.GetSchemaSources(schema, schemaId, connection);
			ActualizeSchemaInfo(schema, schemaId, connection);
			return result;
		}

		/// <summary>
		/// Process schemas take no localizable values from a parent schema.
		/// </summary>
		protected override LocalizableValueCollection GetParentSchemaLocalizableValues(TBaseProcessSchema schema) => null;

		protected override ISchemaManagerItem<TBaseProcessSchema> CreateItem() {
			return new BaseProcessSchemaManagerItem<TBaseProcessSchema>(this);
		}

		/// <summary>
		/// The cast expects the item type that CreateItem produces. UseInstanceFromMetaData decides
		/// whether the instance is taken from metadata by UId or created by the base from the
		/// assembly.
		/// </summary>
		protected override TBaseProcessSchema CreateSchemaInstance(ISchemaManagerItem schemaManagerItem, Assembly assembly) {
			var item = (BaseProcessSchemaManagerItem<TBaseProcessSchema>)schemaManagerItem;
			return item.UseInstanceFromMetaData
				? FindInstanceFromMetaData(schemaManagerItem.UId)
				: base.CreateSchemaInstance(schemaManagerItem, assembly);
		}

		/// <summary>
		/// The base item's Id and its instance's Id are both overwritten with the primary key of
		/// the first loaded row. This happens only when the base returned an item, so the
		/// collection is assumed to be non-empty then.
		/// </summary>
		protected override ISchemaManagerItem<TBaseProcessSchema> DeriveSchemaManagerItem(UserConnection userConnection, EntityCollection schemas) {
			ISchemaManagerItem<TBaseProcessSchema> item = base.DeriveSchemaManagerItem(userConnection, schemas);
			if (item != null) {
				Guid schemaId = schemas.First.Value.PrimaryColumnValue;
				item.Id = schemaId;
				item.Instance.Id = schemaId;
			}
			return item;
		}

		#region Methods: Protected

		/// <summary>
		/// Synchronizes with DB <paramref name="schema"/> object that describes schema.
		/// </summary>
		/// <param name="schema">Schema object.</param>
		/// <param name="schemaId">Schema id.</param>
		/// <param name="connection">Connection.</param>
		protected virtual void ActualizeSchemaInfo(TBaseProcessSchema schema, Guid schemaId, UserConnection connection) {
			// Database writes come first. GetItemById then throws ItemNotFoundException if
			// schemaId is not among the manager's items, and by that point start events and the
			// flow schema have already been saved.
			RegisterStartSignalEvents(schemaId, schema);
			SaveFlowSchema(schema, connection);
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemById(schemaId);
			// The event carries the group's active version. OnItemChanged handles this event and
			// drops the group's cache entry, so the next lookup recomputes it.
			ISchemaManagerItem<TBaseProcessSchema> activeVersionItem = GetActiveVersionItem(item);
			var eventArgs = new BaseProcessSchemaModificationEventArgs<TBaseProcessSchema> {
				Schema = schema,
				ActiveVersionItem = activeVersionItem
			};
			OnProcessInfoActualized(eventArgs);
		}

		/// <summary>
		/// Saves the flow schema in the DB.
		/// </summary>
		/// <param name="schema">Schema object.</param>
		/// <param name="userConnection">Connection.</param>
		protected virtual void SaveFlowSchema(TBaseProcessSchema schema, UserConnection userConnection) {
			// The flow schema is generated from the current schema state and saved under the
			// current user's contact id.
			SysUserInfo userInfo = userConnection.CurrentUser;
			FlowSchema flowSchema = schema.GenerateFlowSchema();
			schema.SaveFlowSchema(userInfo.ContactId, flowSchema);
			// Invalidate is called on the registered item for this UId, if there is one, after the
			// save.
			ISchemaManagerItem<TBaseProcessSchema> item = FindItemByUId(schema.UId);
			item?.Invalidate();
		}

		/// <summary>
		/// Builds a query over VwSysProcessElementLog for one process log that pairs each
		/// SchemaElementUId with a count of primary keys, named ExecuteCount.
		/// GetProcessStatisticInfo turns the result into a dictionary.
		/// </summary>
		protected virtual EntitySchemaQuery GetProcessStatisticInfoQuery(Guid sysProcessLogId, UserConnection userConnection) {
			EntitySchema esq = userConnection.EntitySchemaManager.GetInstanceByName("VwSysProcessElementLog");
			var entitySchemaQuery = new EntitySchemaQuery(esq);
			entitySchemaQuery.AddColumn("SchemaElementUId");
			entitySchemaQuery.AddColumn(entitySchemaQuery.CreateAggregationFunction(AggregationTypeStrict.Count, esq.PrimaryColumn.Name))
				.Name = "ExecuteCount";
			entitySchemaQuery.Filters.Add(entitySchemaQuery.CreateFilterWithParameters(FilterComparisonType.Equal,
				"SysProcess", sysProcessLogId));
			// Element log rows whose Id appears in SysPrcElMILog or SysPrcElMIHistoryLog are left
			// out of the count.
			var currentLogItemsFilters = new EntitySchemaQueryFilterCollection(entitySchemaQuery, LogicalOperationStrict.And) {
				entitySchemaQuery.CreateNotExistsFilter("[SysPrcElMILog:Id].Id"),
				entitySchemaQuery.CreateNotExistsFilter("[SysPrcElMIHistoryLog:Id].Id")
			};
			entitySchemaQuery.Filters.Add(currentLogItemsFilters);
			return entitySchemaQuery;
		}

		/// <summary>
		/// Empty virtual hook. BeforeRemoveProcess calls it as the final removal step, after all
		/// other cleanup.
		/// </summary>
		protected virtual void RemoveProcessRights(Guid processSchemaId) {

		}

		/// <summary>
		/// Serializes with the manager's metadata serializer into memory and returns the bytes.
		/// Both the serializer and the stream are disposed before returning.
		/// </summary>
		protected byte[] GetSchemaMetaData(UserConnection userConnection, TBaseProcessSchema schema) {
			using (IMetaDataSerializer serializer = GetMetaDataSerializer(userConnection)) {
				using (var stream = new MemoryStream()) {
					serializer.Serialize(schema, stream);
					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Copies identity, naming and package from the manager item. For a non-root item, ParentId
		/// is looked up from the parent's UId in the system connection's workspace. A root item's
		/// ParentId is left as it was.
		/// </summary>
		protected void AssignSysSchemaProperties(SysSchema sysSchema, ISchemaManagerItem<TBaseProcessSchema> managerItem,
				Guid packageId) {
			sysSchema.Id = managerItem.Id;
			sysSchema.UId = managerItem.UId;
			sysSchema.ManagerName = Name;
			sysSchema.Name = managerItem.Name;
			sysSchema.SetColumnValue("Caption", managerItem.Caption);
			sysSchema.Description = managerItem.Description;
			sysSchema.SysPackageId = packageId;
			if (!IsRootSchema(managerItem)) {
				sysSchema.ParentId = GetSchemaIdBySchemaUId(managerItem.ParentUId, SystemUserConnectionInject.Workspace.Id);
			}
			sysSchema.IsLocked = true;
			sysSchema.IsChanged = true;
		}

		/// <summary>
		/// Resources are saved against managerItem.Id, under the package that
		/// managerItem.PackageUId resolves to on this connection.
		/// </summary>
		protected void SaveSysSchemaResources(UserConnection userConnection, TBaseProcessSchema schema,
				ISchemaManagerItem<TBaseProcessSchema> managerItem) {
			Dictionary<string, LocalizableValueCollection> resources = GetSchemaResources(schema);
			Guid packageId = WorkspaceUtilities.GetPackageIdByUId(managerItem.PackageUId, userConnection);
			SaveSchemaResourcesInDB(managerItem, resources, managerItem.Id, packageId, userConnection);
		}

		/// <summary>
		/// Fills the design instance from the source's metadata and then overrides its identity. It
		/// resets Version to 0, sets the parent to DefSchema (which makes the copy a root) and
		/// marks it active. The copy is then added to the manager and saved. On any exception, the
		/// design item is removed if it was registered, and the original exception is rethrown.
		/// </summary>
		protected virtual ISchemaManagerItem<TBaseProcessSchema> SaveClonedSchema(UserConnection userConnection,
				ISchemaManagerItem<TBaseProcessSchema> sourceItem,
				ISchemaManagerItem<TBaseProcessSchema> designItem) {
			try {
				TBaseProcessSchema schema = designItem.Instance;
				CloneSchemaUsingMetaData(userConnection, designItem, sourceItem);
				schema.Id = designItem.Id;
				schema.UId = designItem.UId;
				schema.RealUId = designItem.RealUId;
				schema.PackageUId = designItem.PackageUId;
				schema.Name = designItem.Name;
				schema.Caption = designItem.Caption;
				// CreatedInVersion records the version of the executing assembly, not the source
				// schema's value.
				schema.CreatedInVersion = AssemblyUtilities.GetExecutingAssemblyVersion().ToString();
				schema.Version = 0;
				// IsRootSchema treats a ParentUId equal to DefSchema.UId as root, so the copy
				// starts its own version group instead of joining the source's group.
				schema.ParentSchemaUId = DefSchema.UId;
				schema.IsActiveVersion = true;
				ISchemaManagerItem<TBaseProcessSchema> result = AddSchema(schema);
				result.Assign(designItem);
				schema.SchemaManagerItem = designItem;
				SaveSchema(designItem, userConnection, false, false);
				return result;
			} catch {
				// Cleanup runs only if the item was actually registered. The bare throw keeps the
				// original exception and its stack trace.
				if (FindItemByUId(designItem.UId) != null) {
					Remove(designItem);
				}
				throw;
			}
		}

		/// <summary>
		/// The rights check runs before anything is read. The source is loaded from metadata, and a
		/// new design item is created with a fresh Guid as its UId. That item receives a clone of
		/// the source instance plus the caller's name, caption and package before SaveClonedSchema
		/// runs. GetCopiedSchemaInstance lets a subclass choose what to return.
		/// </summary>
		protected TBaseProcessSchema CreateSchemaCopy(UserConnection userConnection, Guid sourceSchemaUId, string name, string caption,
				Guid packageUId) {
			CheckOperationUserRights(userConnection);
			ISchemaManagerItem<TBaseProcessSchema> sourceItem = GetItemFromMetaData(sourceSchemaUId, userConnection);
			ISchemaManagerItem<TBaseProcessSchema> designItem = CreateSchema(name, default(TBaseProcessSchema), userConnection,
				Guid.NewGuid(), false);
			// This clone is the instance that CloneSchemaUsingMetaData later refills from the
			// source's serialized metadata.
			var designProcess = (TBaseProcessSchema)sourceItem.Instance.Clone();
			designItem.Instance = designProcess;
			designItem.Name = name;
			designItem.Caption = caption;
			designItem.PackageUId = packageUId;
			ISchemaManagerItem<TBaseProcessSchema> resultItem = SaveClonedSchema(userConnection, sourceItem, designItem);
			return GetCopiedSchemaInstance(resultItem);
		}

		/// <summary>
		/// Resolves the item for schemaUId, then returns the item of its group root. For a root
		/// item, that is the same item again.
		/// </summary>
		private protected ISchemaManagerItem<TBaseProcessSchema> GetRootItem(Guid schemaUId) {
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemByUId(schemaUId);
			Guid rootSchemaUId = GetRootSchemaUId(item);
			return GetItemByUId(rootSchemaUId);
		}

		/// <summary>
		/// An item is a root when its ParentUId is empty or equals DefSchema.UId. For example, an
		/// item whose ParentUId is DefSchema.UId is a root, while an item whose ParentUId is
		/// another process's UId is a version under that process.
		/// </summary>
		private protected bool IsRootSchema(ISchemaManagerItem item) {
			if (item.ParentUId.IsNotEmpty()) {
				return item.ParentUId.Equals(DefSchema.UId);
			}
			return true;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Produces compact JSON using the shared process serializer settings. This string is
		/// stored as ChangedColumns on entity start events.
		/// </summary>
		private static string SerializeChangedColumnsCondition(Collection<string> entityChangedColumns) {
			return JsonConvert.SerializeObject(entityChangedColumns, Formatting.None, CommonProcessUtilities.JsonSerializerSettings);
		}

		private static ISysEntityPrcStartEventsHelper GetSysEntityPrcStartEventsHelper() {
			return CoreApiContainer.Resolve<ISysEntityPrcStartEventsHelper>();
		}

		/// <summary>
		/// An IsActiveVersion value in ExtraProperties takes precedence. Without one, the flag
		/// comes from SafeInstance, and a null instance counts as inactive.
		/// </summary>
		private static bool GetIsActiveVersionSchemaProperty(ISchemaManagerItem<TBaseProcessSchema> item) {
			const string isActiveVersionPropertyName = "IsActiveVersion";
			bool isActiveVersion;
			if (!item.ExtraProperties.TryFindValueByName(isActiveVersionPropertyName, out isActiveVersion)) {
				var schema = (BaseProcessSchema)item.SafeInstance;
				if (schema == null) {
					return false;
				}
				return schema.IsActiveVersion;
			}
			return isActiveVersion;
		}

		/// <summary>
		/// A new Select is built on every call instead of being cached, because GetParentSchemas
		/// appends further And conditions to the object it gets back. The manager's Name is bound
		/// as a parameter, so only this manager's schemas match.
		/// </summary>
		private Select GetProcessSchemaSelect(UserConnection userConnection) {
			Select result = (Select)new Select(userConnection)
				.Column(IdParameterName)
				.Column("UId")
				.Column("Name")
				.Column("ManagerName")
				.Column("MetaData")
				.From("VwSysSchemaInWorkspace")
				.Where("UId").IsEqual(new QueryParameter("SchemaUId", null, GuidTypeName))
				.And("ManagerName").IsEqual(Column.Parameter(Name));
			result.InitializeParameters();
			return result;
		}

		/// <summary>
		/// For a record-change start, the change type comes from EntitySignal and random-signal
		/// waiting is turned off. Filters and changed columns are stored only when their flags are
		/// set, and empty strings are stored otherwise.
		/// </summary>
		private void AssignEntityStartEvent(SysEntityPrcStartEvent sysEntityPrcStartEvent, IProcessSchemaSignalEvent schemaStartSignalMetaInfo) {
			sysEntityPrcStartEvent.EntitySchemaUId = schemaStartSignalMetaInfo.EntitySchemaUId;
			sysEntityPrcStartEvent.RecordChangeType = (int)schemaStartSignalMetaInfo.EntitySignal;
			sysEntityPrcStartEvent.WaitingRandomSignal = false;
			sysEntityPrcStartEvent.Signal = string.Empty;
			sysEntityPrcStartEvent.ConditionData = schemaStartSignalMetaInfo.HasEntityFilters
				? schemaStartSignalMetaInfo.EntityFilters
				: string.Empty;
			sysEntityPrcStartEvent.ChangedColumns = schemaStartSignalMetaInfo.HasEntityColumnChange
				? SerializeChangedColumnsCondition(schemaStartSignalMetaInfo.EntityChangedColumns)
				: string.Empty;
		}

		/// <summary>
		/// For a named-signal start, the entity schema is set to null, the change type to 0, and
		/// the filter and column fields to empty strings, so no record-change data remains from an
		/// earlier kind.
		/// </summary>
		private void AssignRandomStartEvent(SysEntityPrcStartEvent sysEntityPrcStartEvent,
				IProcessSchemaSignalEvent schemaStartSignalMetaInfo) {
			sysEntityPrcStartEvent.WaitingRandomSignal = true;
			sysEntityPrcStartEvent.Signal = schemaStartSignalMetaInfo.Signal;
			sysEntityPrcStartEvent.SetColumnValue("EntitySchemaUId", null);
			sysEntityPrcStartEvent.RecordChangeType = 0;
			sysEntityPrcStartEvent.ConditionData = string.Empty;
			sysEntityPrcStartEvent.ChangedColumns = string.Empty;
		}

		/// <summary>
		/// Loads only the Id and ProcessSchemaElementUId of the existing start events for one
		/// schema, as SysEntityPrcStartEvent entities. RegisterStartSignalEvents treats any of
		/// these rows that remain NotChanged after initialization as stale.
		/// </summary>
		private EntityCollection FetchSysEntityPrcStartEvents(UserConnection userConnection, Guid processSchemaId) {
			Select selectFromDbSql = GetSysEntityPrcStartEventSelect(userConnection);
			QueryParameterCollection sqlScriptParameters = selectFromDbSql.Parameters;
			sqlScriptParameters.GetByName(SysSchemaIdParameterName).Value = processSchemaId;
			EntitySchema entitySchema =
				userConnection.SystemEntitySchemaManager.GetInstanceByName("SysEntityPrcStartEvent");
			EntityCollection result = new EntityCollection(userConnection, entitySchema);
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = selectFromDbSql.ExecuteReader(dbExecutor)) {
					result.Load(reader);
				}
			}
			return result;
		}

		/// <summary>
		/// Matches an existing row by ProcessSchemaElementUId. If none matches, a new entity is
		/// created on the system connection and added to the collection, so the save loop picks it
		/// up.
		/// </summary>
		private SysEntityPrcStartEvent ForceGetSysEntityPrcStartEvent(EntityCollection sysEntityPrcStartEvents,
				IProcessSchemaSignalEvent schemaStartSignalMetaInfo) {
			var result = sysEntityPrcStartEvents.Find("ProcessSchemaElementUId", schemaStartSignalMetaInfo.UId) as SysEntityPrcStartEvent;
			if (result == null) {
				result = new SysEntityPrcStartEvent(AppConnection.SystemUserConnection);
				sysEntityPrcStartEvents.Add(result);
			}
			return result;
		}

		private Delete GetSysEntityPrcStartEventDelete(UserConnection userConnection) {
			if (_sysEntityPrcStartEventByIdDelete == null) {
				_sysEntityPrcStartEventByIdDelete = (Delete)new Delete(userConnection)
					.From("SysEntityPrcStartEvent")
					.Where(IdParameterName).IsEqual(new QueryParameter(IdParameterName, null, GuidTypeName));
				_sysEntityPrcStartEventByIdDelete.InitializeParameters();
			}
			return _sysEntityPrcStartEventByIdDelete;
		}

		private Select GetSysEntityPrcStartEventSelect(UserConnection userConnection) {
			if (_sysEntityPrcStartEventSelect == null) {
				_sysEntityPrcStartEventSelect = (Select)new Select(userConnection)
					.Column(IdParameterName)
					.Column("ProcessSchemaElementUId")
					.From("SysEntityPrcStartEvent")
					.Where("ProcessSchemaId").IsEqual(new QueryParameter(SysSchemaIdParameterName, null, GuidTypeName));
				_sysEntityPrcStartEventSelect.InitializeParameters();
			}
			return _sysEntityPrcStartEventSelect;
		}

		/// <summary>
		/// Every start signal the schema reports gets a row, either found or created. Kind-specific
		/// fields are set first, and then the element UId and schema id are set on all rows.
		/// </summary>
		private void InitializeSysEntityPrcStartEvents(Guid processSchemaId, TBaseProcessSchema processSchema,
				EntityCollection sysEntityPrcStartEvents) {
			foreach (IProcessSchemaSignalEvent schemaStartSignalMetaInfo in processSchema.GetStartSignalsMetaInfo()) {
				SysEntityPrcStartEvent sysEntityPrcStartEvent = ForceGetSysEntityPrcStartEvent(sysEntityPrcStartEvents, schemaStartSignalMetaInfo);
				if (schemaStartSignalMetaInfo.WaitingEntitySignal) {
					AssignEntityStartEvent(sysEntityPrcStartEvent, schemaStartSignalMetaInfo);
				} else {
					AssignRandomStartEvent(sysEntityPrcStartEvent, schemaStartSignalMetaInfo);
				}
				sysEntityPrcStartEvent.ProcessSchemaElementUId = schemaStartSignalMetaInfo.UId;
				sysEntityPrcStartEvent.ProcessSchemaId = processSchemaId;
			}
		}

		/// <summary>
		/// Reconciles the database with the schema's start signals under a lock on the system
		/// connection. For example, if the database holds a row for element B and the schema now
		/// has only a signal C, then C is created and saved, while B is never touched, stays
		/// NotChanged and is deleted.
		/// </summary>
		private void RegisterStartSignalEvents(Guid processSchemaId, TBaseProcessSchema schema) {
			UserConnection userConnection = AppConnection.SystemUserConnection;
			lock (userConnection) {
				EntityCollection sysEntityPrcStartEvents = FetchSysEntityPrcStartEvents(userConnection, processSchemaId);
				InitializeSysEntityPrcStartEvents(processSchemaId, schema, sysEntityPrcStartEvents);
				// With no existing rows and no signals there is nothing to write, and the helper
				// cache is not cleared on this path.
				if (sysEntityPrcStartEvents.Count == 0) {
					return;
				}
				IQueryExecutor queryExecutor = CreateQueryExecutor(userConnection);
				foreach (SysEntityPrcStartEvent sysEntityPrcStartEvent in sysEntityPrcStartEvents) {
					if (sysEntityPrcStartEvent.StoringState == StoringObjectState.NotChanged) {
						Delete deleteFromDbSql = GetSysEntityPrcStartEventDelete(userConnection);
						deleteFromDbSql.Parameters.GetByName(IdParameterName).Value = sysEntityPrcStartEvent.PrimaryColumnValue;
						queryExecutor.Execute(deleteFromDbSql);
					} else {
						// Admin rights are switched off for the save of each changed or new row.
						sysEntityPrcStartEvent.UseAdminRights = false;
						sysEntityPrcStartEvent.Save(true, true);
					}
				}
			}
			// Runs after the lock is released, so start event readers reload what was just
			// written.
			GetSysEntityPrcStartEventsHelper().ClearCache();
		}

		/// <summary>
		/// Deletes intermediate events whose element data belongs to process data whose SysSchemaId
		/// equals the ProcessSchemaId parameter. The nested select and the delete are built once
		/// and then reused.
		/// </summary>
		private Delete GetIntermediateEventsByProcessSchemaIdDelete(UserConnection userConnection) {
			if (_intermediateEventsByProcessSchemaIdDelete == null) {
				Select intermediateEventsIdSelect = (Select)new Select(userConnection)
					.Column("SysProcessIntermediateEvent", IdParameterName)
					.From("SysProcessIntermediateEvent")
						.InnerJoin("SysProcessElementData").On("SysProcessElementData", IdParameterName)
						.IsEqual("SysProcessIntermediateEvent", "SysProcessElementId")
						.InnerJoin("SysProcessData").On("SysProcessData", IdParameterName)
						.IsEqual("SysProcessElementData", "SysProcessId")
					.Where("SysProcessData", SysSchemaIdParameterName)
						.IsEqual(new QueryParameter("ProcessSchemaId", null, GuidTypeName));
				_intermediateEventsByProcessSchemaIdDelete = (Delete)new Delete(userConnection)
					.From("SysProcessIntermediateEvent")
					.Where(IdParameterName)
					.In(intermediateEventsIdSelect);
				_intermediateEventsByProcessSchemaIdDelete.InitializeParameters();
			}
			return _intermediateEventsByProcessSchemaIdDelete;
		}

		/// <summary>
		/// Returns the MAX of the Version property across schemas with a given ParentId in one
		/// workspace and package. SysSchemaProperty.Value is cast to text, and that expression is
		/// then cast to integer before the maximum is taken.
		/// </summary>
		private Select GetMaxVersionProcessSchemaSelect(UserConnection userConnection) {
			if (_maxVersionProcessSchemaSelect == null) {
				DataValueTypeManager dataValueTypeManager = userConnection.DataValueTypeManager;
				var integerValueType = (IntegerDataValueType)dataValueTypeManager.GetInstanceByName("Integer");
				var textValueType = (TextDataValueType)dataValueTypeManager.GetInstanceByName("Text");
				QueryColumnExpression propertyValueExpression = Func.Cast("Value", textValueType).GetQueryColumnExpression();
				_maxVersionProcessSchemaSelect = (Select)new Select(userConnection)
					.Column(Func.Max(Func.Cast(propertyValueExpression, integerValueType)))
					.From("VwSysSchemaInWorkspace")
						.InnerJoin("SysSchemaProperty").On("SysSchemaProperty", SysSchemaIdParameterName)
						.IsEqual("VwSysSchemaInWorkspace", IdParameterName)
					.Where("VwSysSchemaInWorkspace", "ParentId").IsEqual(new QueryParameter("ParentId", null, GuidTypeName))
						.And("VwSysSchemaInWorkspace", "SysWorkspaceId").IsEqual(new QueryParameter("SysWorkspaceId", null, GuidTypeName))
						.And("VwSysSchemaInWorkspace", "PackageUId").IsEqual(new QueryParameter("PackageUId", null, GuidTypeName))
						.And("SysSchemaProperty", "Name").IsEqual(Column.Parameter(VersionPropertyName));
				_maxVersionProcessSchemaSelect.InitializeParameters();
			}
			return _maxVersionProcessSchemaSelect;
		}

		/// <summary>
		/// Sets the schema id on the cached delete and runs it through a fresh query executor.
		/// </summary>
		private void RemoveIntermediateEventsByProcessSchemaId(UserConnection userConnection, Guid processSchemaId) {
			Delete deleteFromDbSql = GetIntermediateEventsByProcessSchemaIdDelete(userConnection);
			deleteFromDbSql.Parameters.GetByName("ProcessSchemaId").Value = processSchemaId;
			IQueryExecutor queryExecutor = CreateQueryExecutor(userConnection);
			queryExecutor.Execute(deleteFromDbSql);
		}

		/// <summary>
		/// Renders a hierarchical select that starts from SysProcessData rows whose SysSchemaId
		/// equals the parameter and follows ParentId down to their children, so nested process data
		/// is included. The SQL text is cached, and callers pass SysSchemaId with each execution.
		/// </summary>
		private string GetSysProcessDataHierarchicalSelectText(UserConnection systemUserConnection) {
			if (string.IsNullOrEmpty(_sysProcessDataHierarchicalSelectText)) {
				Select select = new Select(systemUserConnection)
					.Column("SysProcessData", IdParameterName).As(IdParameterName)
					.Column("SysProcessData", "ParentId").As("ParentId")
					.Column("SysProcessData", SysSchemaIdParameterName).As(SysSchemaIdParameterName)
					.From("SysProcessData");
				select.InitializeParameters();
				var queryOptions = new HierarchicalSelectOptions {
					PrimaryColumnName = IdParameterName,
					ParentColumnName = "ParentId",
					SelectType = HierarchicalSelectType.Children
				};
				// The starting condition is pointed at SysSchemaId, so the walk starts from the
				// schema's process data rows instead of from one row Id.
				var hierarchicalSelectIdentifierCondition = queryOptions.StartingPrimaryColumnCondition;
				hierarchicalSelectIdentifierCondition.LeftExpression = new QueryColumnExpression(SysSchemaIdParameterName);
				hierarchicalSelectIdentifierCondition.IsEqual(new QueryParameter(SysSchemaIdParameterName, null, GuidTypeName));
				_sysProcessDataHierarchicalSelectText = systemUserConnection.DBEngine.GetQuerySqlText(select, queryOptions);
			}
			return _sysProcessDataHierarchicalSelectText;
		}

		/// <summary>
		/// For every SysEntityCommonPrcEl row of this element, the process engine's listener is
		/// removed, identified by the row's record id, entity schema UId and change type together
		/// with the element id.
		/// </summary>
		private void RemovePrcElListenersByElementId(UserConnection userConnection, Guid processElementId) {
			DBTypeConverter dbTypeConverter = userConnection.DBTypeConverter;
			Select sysEntityCommonPrcElSelect = GetSysEntityCommonPrcElSelect(userConnection);
			sysEntityCommonPrcElSelect.Parameters.GetByName(IdParameterName).Value = processElementId;
			IQueryExecutor queryExecutor = CreateQueryExecutor(userConnection);
			queryExecutor.ExecuteReader(sysEntityCommonPrcElSelect, reader => {
				while (reader.Read()) {
					userConnection.ProcessEngine.RemoveProcessListener(
						dbTypeConverter.DBValueToGuid(reader["RecordId"]),
						dbTypeConverter.DBValueToGuid(reader["EntitySchemaUId"]),
						processElementId,
						(EntityChangeType)dbTypeConverter.DBValueToInt(reader["RecordChangeType"]),
						null);
				}
			});
		}

		private Select GetSysEntityCommonPrcElSelect(UserConnection userConnection) {
			if (_sysEntityCommonPrcElSelect == null) {
				_sysEntityCommonPrcElSelect = (Select)new Select(userConnection)
					.Column("EntitySchemaUId").Column("RecordId").Column("RecordChangeType")
					.From("SysEntityCommonPrcEl")
					.Where("ProcessElementId").IsEqual(new QueryParameter(IdParameterName, null, GuidTypeName));
				_sysEntityCommonPrcElSelect.InitializeParameters();
			}
			return _sysEntityCommonPrcElSelect;
		}

		/// <summary>
		/// Attached to ItemRemoving. An event without an item is ignored.
		/// </summary>
		private void BeforeRemoveProcess(object sender, SchemaManagerItemBeforeRemoveEventArgs args) {
			ISchemaManagerItem item = args.Item;
			if (item == null) {
				return;
			}
			Guid processSchemaId = item.Id;
			// Before a process is removed, its running instances are marked cancelled, and its
			// record start events, user properties, to-dos, persistent store, runtime data, flow
			// schema and rights are cleared under the system connection.
			ProcessLogStorage.UpdateProcessStatusBySchemaId(processSchemaId, ProcessStatus.Cancelled);
			new Delete(AppConnection.SystemUserConnection).From("SysEntityPrcStartEvent")
				.Where("ProcessSchemaId").IsEqual(Column.Parameter(processSchemaId)).Execute();
			// The helper cache is cleared right after the start event rows are deleted, so lookups
			// stop seeing this process's start events.
			GetSysEntityPrcStartEventsHelper().ClearCache();
			new Delete(AppConnection.SystemUserConnection).From("SysSchemaUserProperty")
				.Where("SysSchemaId").IsEqual(Column.Parameter(processSchemaId)).Execute();
			ProcessElementToDoHelper.DeleteByProcessSchemaId(processSchemaId);
			PersistentStoreHelper.DeleteByProcessSchemaId(processSchemaId);
			RemoveRunningProcessData(AppConnection.SystemUserConnection, processSchemaId);
			FlowSchemaStorage.RemoveFlowSchema(processSchemaId);
			RemoveProcessRights(processSchemaId);
		}

		/// <summary>
		/// A version group holds the root plus every item whose ParentUId is the root's UId, and
		/// only that one level. For example, with root R and versions V1 and V2 that both point at
		/// R, passing V2 yields R, V1 and V2.
		/// </summary>
		private IEnumerable<ISchemaManagerItem<TBaseProcessSchema>> GetAllVersionItems(ISchemaManagerItem<TBaseProcessSchema> managerItem) {
			Guid parentUId = GetRootSchemaUId(managerItem);
			IEnumerable<ISchemaManagerItem<TBaseProcessSchema>> result = Items.GetItems(
				item => item.ParentUId == parentUId || item.UId == parentUId);
			return result;
		}

		/// <summary>
		/// Returns the root schema id for a schema id, and returns an empty id unchanged. When
		/// FeatureUseManagerToFindParentProcessSchemaId is off, ParentId is read from SysSchema and
		/// the input id is used when that value is empty. When the flag is on, manager items are
		/// used instead: an unknown id is returned as is, a root returns its own Id, and a version
		/// returns its parent item's Id.
		/// </summary>
		private Guid GetParentId(UserConnection userConnection, Guid sysSchemaId) {
			if (sysSchemaId.IsEmpty()) {
				return sysSchemaId;
			}
			if (!GlobalAppSettings.FeatureUseManagerToFindParentProcessSchemaId) {
				Guid parentId = Guid.Empty;
				var selectFromDbSql = (Select)(new Select(userConnection)
					.Column("ParentId").From("SysSchema")
					.Where(IdParameterName).IsEqual(new QueryParameter(IdParameterName, sysSchemaId, GuidTypeName)));
				selectFromDbSql.ExecuteReader(delegate (IDataReader dataReader) {
					parentId = dataReader.GetColumnValue<Guid>("ParentId");
				});
				if (parentId.IsEmpty()) {
					parentId = sysSchemaId;
				}
				return parentId;
			}
			ISchemaManagerItem<TBaseProcessSchema> item = FindItemById(sysSchemaId);
			if (item == null) {
				return sysSchemaId;
			}
			ISchemaManagerItem<TBaseProcessSchema> rootItem = IsRootSchema(item) ? item : GetItemByUId(item.ParentUId);
			return rootItem.Id;
		}

		/// <summary>
		/// Sets IsActiveVersion to true on the item whose UId matches and to false on every other
		/// item. For an item being deactivated, a SetSchemaPropertyException that reports the user
		/// property as updated is only logged. Any other failure is logged and rethrown as a
		/// SetSchemaPropertyException whose message names the schema's caption, version and
		/// package.
		/// </summary>
		private void SetActiveVersionItem(IEnumerable<ISchemaManagerItem<TBaseProcessSchema>> managerItems, Guid actualSchemaUId) {
			foreach (ISchemaManagerItem<TBaseProcessSchema> schemaManagerItem in managerItems) {
				bool activeVersion = schemaManagerItem.UId == actualSchemaUId;
				try {
					schemaManagerItem.SetPropertyValue(instance => instance.IsActiveVersion, activeVersion);
				} catch (SetSchemaPropertyException exception) when (!activeVersion && exception.UserPropertyUpdated) {
					Log.Error("SetSchemaPropertyException for inactive schema skipped", exception);
				} catch (Exception exception) {
					Log.Error(exception.Message, exception);
					string errorMsg = new LocalizableString("DorraVex.Core",
						"BaseProcessSchemaManager.Exception.CannotSetActualVersion");
					var schema = (BaseProcessSchema)GetInstanceByUId(schemaManagerItem.UId);
					string packageName = WorkspaceUtilities.GetPackageNameByUId(schema.PackageUId, null);
					throw new SetSchemaPropertyException(string.Format(errorMsg, schema.Caption, schema.Version, packageName),
						exception);
				}
			}
		}

		/// <summary>
		/// Serializes the source to text, replaces the source UId with the design UId, and reads
		/// the result into the design instance. It then initializes localizable values under the
		/// source's resource manager name and clears CreatedInPackageId on every meta item.
		/// </summary>
		private void CloneSchemaUsingMetaData(UserConnection userConnection, ISchemaManagerItem<TBaseProcessSchema> designItem,
				ISchemaManagerItem<TBaseProcessSchema> sourceItem) {
			IMetaDataSerializer metaDataSerializer = GetMetaDataSerializer(userConnection);
			var serializedBuilder = new StringBuilder();
			TBaseProcessSchema sourceSchema = sourceItem.Instance;
			using (var serializeWriter = new StringWriter(serializedBuilder)) {
				metaDataSerializer.Serialize(sourceSchema, serializeWriter);
			}
			// This is a plain text replacement, so every occurrence of the source UId string
			// anywhere in the serialized text is swapped, not only the schema's own UId field.
			serializedBuilder.Replace(sourceSchema.UId.ToString(), designItem.UId.ToString());
			TBaseProcessSchema targetSchema = designItem.Instance;
			using (var reader = new ProcessJsonDataReader(serializedBuilder.ToString())) {
				// The reader advances once with Read and twice with ReadInto before ReadMetaData
				// takes over.
				reader.Read();
				reader.ReadInto();
				reader.ReadInto();
				targetSchema.ReadMetaData(reader);
			}
			targetSchema.InitializeLocalizableValues(sourceSchema.GetResourceManagerName());
			targetSchema.LoadLocalizableValues();
			var metaItems = new Collection<IMetaItem>();
			targetSchema.GetMetaItems(metaItems);
			foreach (IMetaItem metaItem in metaItems) {
				metaItem.CreatedInPackageId = Guid.Empty;
			}
		}

		/// <summary>
		/// Forces a metadata item's Id and its instance's Id to match the registered manager item
		/// with the same UId. A mismatch is logged together with a stack trace first, and an
		/// exception while logging is swallowed so that the ids still get synchronized. Nothing
		/// happens when the UId is not registered.
		/// </summary>
		private void UpdateMetaDataItemId(IManagerItem<TBaseProcessSchema> metaItem) {
			ISchemaManagerItem<TBaseProcessSchema> managerItem = FindItemByUId(metaItem.UId);
			if (managerItem != null) {
				try {
					if (managerItem.Id != metaItem.Id || metaItem.Instance.Id != metaItem.Id)  {
						CommonProcessUtilities.ProcessLog.ErrorFormat(
							"Invalid schema id for {6}! MetaItemUId: {0}, MetaItemId: {1}, MetaItemHash: {2}, ManagerItemHash: {3}, metaItem.Instance.Id: {4}, StackTrace: {5}",
							metaItem.UId, managerItem.Id, metaItem.GetHashCode(), managerItem.GetHashCode(),
							metaItem.Instance.Id, Environment.StackTrace, metaItem.Name);
					}
				} catch (Exception exception) {
					CommonProcessUtilities.ProcessLog.Error("Error while logging UpdateMetaDataItemId", exception);
				}
				metaItem.Id = managerItem.Id;
				metaItem.Instance.Id = metaItem.Id;
			}
		}

		/// <summary>
		/// Sorts by the IsActiveVersion user property, then by the extra property or instance flag,
		/// then by higher package position, higher Version, and finally name ascending, and takes
		/// the first item. For example, if neither item has the user property and both have the
		/// flag, the one at package position 5 wins over the one at 3. First throws on an empty
		/// list, and the only caller passes at least two items.
		/// </summary>
		private ISchemaManagerItem<TBaseProcessSchema> GetActiveVersionItem(IList<ISchemaManagerItem<TBaseProcessSchema>> managerItems) {
			return managerItems
				.OrderByDescending(i => i.UserProperties.FindValueByName("IsActiveVersion", false))
				.ThenByDescending(GetIsActiveVersionSchemaProperty)
				.ThenByDescending(i => i.PackagePosition)
				.ThenByDescending(i => i.FindPropertyValue(x => x.Version))
				.ThenBy(i => i.Name)
				.First();
		}

		/// <summary>
		/// Returns the first item whose IsActiveVersion user property is true. Otherwise it returns
		/// the last item whose extra property, or its instance when that property is null, says
		/// active. For example, if A and B both have the flag, B wins. When no item qualifies, the
		/// passed-in item is returned.
		/// </summary>
		private ISchemaManagerItem<TBaseProcessSchema> GetActiveVersionItemObsolete(ISchemaManagerItem<TBaseProcessSchema> managerItem, 
				IEnumerable<ISchemaManagerItem<TBaseProcessSchema>> managerItems) {
			ISchemaManagerItem<TBaseProcessSchema> result = null;
			foreach (ISchemaManagerItem<TBaseProcessSchema> versionItem in managerItems) {
				if (versionItem.UserProperties.FindValueByName("IsActiveVersion", false)) {
					return versionItem;
				}
				ExtraProperty isActiveVersionExtraProperty = versionItem.ExtraProperties.GetByName("IsActiveVersion");
				bool isActiveVersion = isActiveVersionExtraProperty.Value != null 
					? isActiveVersionExtraProperty.GetValue<bool>() 
					: versionItem.Instance.IsActiveVersion;
				if (isActiveVersion) {
					result = versionItem;
				}
			}
			return result ?? managerItem;
		}

		/// <summary>
		/// Removing the entry keyed by the root UId makes the next lookup for any version in the
		/// group recompute the active item.
		/// </summary>
		private void ClearActiveVersionItemCache(ISchemaManagerItem item) {
			Guid schemaUId = GetRootSchemaUId(item);
			_activeVersionItemsCache.TryRemove(schemaUId, out _);
		}

		/// <summary>
		/// Handles item add and remove. An event without an item is ignored.
		/// </summary>
		private void OnItemChanged(object sender, SchemaManagerItemActionEventArgs args) {
			if (args?.Item == null) {
				return;
			}
			ClearActiveVersionItemCache(args.Item);
		}

		/// <summary>
		/// Finds the registered item by the schema's UId in order to reach its group's root entry.
		/// GetItemByUId runs on every call, with no null check on the arguments.
		/// </summary>
		private void OnItemChanged(object sender, BaseProcessSchemaModificationEventArgs<TBaseProcessSchema> args) {
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemByUId(args.Schema.UId);
			ClearActiveVersionItemCache(item);
		}

		/// <summary>
		/// These subscriptions keep _activeVersionItemsCache in step with item and version changes.
		/// BeforeRemoveProcess is attached to ItemRemoving here as well.
		/// </summary>
		private void ResubscribeOnEvents() {
			// Prevent multiple subscription
			ItemAdded -= OnItemChanged;
			ItemRemoved -= OnItemChanged;
			ProcessVersionChanged -= OnItemChanged;
			ProcessInfoActualized -= OnItemChanged;

			ItemRemoving += BeforeRemoveProcess;
			ItemAdded += OnItemChanged;
			ItemRemoved += OnItemChanged;
			ProcessVersionChanged += OnItemChanged;
			ProcessInfoActualized += OnItemChanged;
		}

		/// <summary>
		/// Returns true when the schema has no real parent, meaning its ParentSchemaUId is empty or
		/// equals DefSchema.UId. Callers look up a parent only when this returns false.
		/// </summary>
		private bool TryGetParentSchemaUId(BaseProcessSchema schema, out Guid parentSchemaUId) {
			parentSchemaUId = schema.ParentSchemaUId;
			return parentSchemaUId.IsEmpty() || parentSchemaUId == DefSchema.UId;
		}

		#endregion

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Ids are synchronized with the registered item after loading. When the item is newly
		/// added to MetaItems, its parameters are synchronized and it is loaded again from the base
		/// and synchronized once more. The first load of a new UId therefore reads the base twice,
		/// and parameters are synchronized again before the item is returned.
		/// </summary>
		internal override ISchemaManagerItem<TBaseProcessSchema> GetItemFromMetaData(Guid schemaUId, UserConnection userConnection,
				bool usePackageHierarchy, Guid sysPackageId, Guid? workspaceId = null, Guid? excludeSchemaUId = null) {
			ISchemaManagerItem<TBaseProcessSchema> item = base.GetItemFromMetaData(schemaUId, userConnection,
				usePackageHierarchy, sysPackageId, workspaceId, excludeSchemaUId);
			if (item != null) {
				UpdateMetaDataItemId(item);
				if (MetaItems.AddIfNotExists(item)) {
					item.Instance.SynchronizeParameters();
					item = base.GetItemFromMetaData(schemaUId, userConnection, usePackageHierarchy, sysPackageId,
						workspaceId, excludeSchemaUId);
					UpdateMetaDataItemId(item);
				}
				item.Instance.SynchronizeParameters();
			}
			return item;
		}

		/// <summary>
		/// When sysPackageId is given, the search is narrowed to that package. Otherwise it is
		/// narrowed to the workspace argument, falling back to the connection's workspace. The rows
		/// are loaded into a SysSchema collection of the system entity schema manager.
		/// </summary>
		internal override EntityCollection GetParentSchemas(Guid schemaUId, UserConnection userConnection,
				bool usePackageHierarchy, Guid sysPackageId, Guid? workspaceId = null) {
			Select selectFromDbSql = GetProcessSchemaSelect(userConnection);
			selectFromDbSql.Parameters.GetByName("SchemaUId").Value = schemaUId;
			if (sysPackageId.IsNotEmpty()) {
				selectFromDbSql.And("VwSysSchemaInWorkspace", "SysPackageId").IsEqual(Column.Parameter(sysPackageId));
			} else {
				Guid sysWorkspaceId = workspaceId ?? userConnection.Workspace.Id;
				selectFromDbSql.And("VwSysSchemaInWorkspace", "SysWorkspaceId").IsEqual(Column.Parameter(sysWorkspaceId));
			}
			var result = new EntityCollection(userConnection, "SysSchema", "SystemEntitySchemaManager");
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = selectFromDbSql.ExecuteReader(dbExecutor)) {
					result.Load(reader, false);
				}
			}
			return result;
		}

		/// <summary>
		/// Virtual hook used by CreateSchemaCopy. By default it returns the saved item's instance.
		/// </summary>
		internal virtual TBaseProcessSchema GetCopiedSchemaInstance(ISchemaManagerItem<TBaseProcessSchema> item) {
			return item.Instance;
		}

		/// <summary>
		/// Linear scan over Items by database Id that returns null when nothing matches.
		/// GetItemById wraps it and throws a localized ItemNotFoundException instead.
		/// </summary>
		internal ISchemaManagerItem<TBaseProcessSchema> FindItemById(Guid id) {
			foreach (ISchemaManagerItem<TBaseProcessSchema> item in Items) {
				if (id.Equals(item.Id)) {
					return item;
				}
			}
			return null;
		}

		internal virtual ISchemaManagerItem<TBaseProcessSchema> GetItemById(Guid id) {
			ISchemaManagerItem<TBaseProcessSchema> item = FindItemById(id);
			if (item == null) {
				string errorMsg = new LocalizableString("DorraVex.Core",
					"ProcessEngine.Exception.ProcessSchemaNotFoundBy.Id");
				throw new ItemNotFoundException(string.Format(errorMsg, id));
			}
			return item;
		}

		/// <summary>
		/// True only when the group's active item has the same Id as the checked item. A lone item,
		/// with no other versions, is always its own active version.
		/// </summary>
		internal bool GetIsActiveVersion(ISchemaManagerItem<TBaseProcessSchema> itemToCheck) {
			ISchemaManagerItem<TBaseProcessSchema> activeVersionItem = GetActiveVersionItem(itemToCheck);
			return itemToCheck.Id == activeVersionItem.Id;
		}

		/// <summary>
		/// Goes up one level only: a version yields its ParentUId, and a root yields its own UId.
		/// </summary>
		internal Guid GetRootSchemaUId(ISchemaManagerItem item) {
			if (!IsRootSchema(item)) {
				return item.ParentUId;
			}
			return item.UId;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Parameters of process schemas are synchronized before the design item is returned. Other
		/// items, and a null item, pass through unchanged.
		/// </summary>
		public override ISchemaManagerItem FindDesignItem(UserConnection userConnection, Guid uid) {
			ISchemaManagerItem item = base.FindDesignItem(userConnection, uid);
			var schema = item?.Instance as BaseProcessSchema;
			if (schema == null) {
				return item;
			}
			schema.SynchronizeParameters();
			return item;
		}

		/// <summary>
		/// Initializes the manger with parameters specified in the configuration file.
		/// </summary>
		/// <param name="provider">Manager provider.</param>
		/// <param name="configuration">Manager configuration.</param>
		public override void Initialize(SchemaManagerProvider provider, SchemaManagerProviderConfigurationElement configuration) {
			// The base initializes first. The cache is cleared here only when
			// FeatureOptimizeManagersSynchronization is off, because InitializeItems handles the
			// other case.
			base.Initialize(provider, configuration);
			if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				_activeVersionItemsCache.Clear();
			}
			ResubscribeOnEvents();
		}

		/// <summary>
		/// A new serializer with default writer settings is created on every call.
		/// </summary>
		public override IMetaDataSerializer GetMetaDataSerializer(UserConnection userConnection) {
			return new ProcessJsonMetaDataSerializer(userConnection, new JsonDataWriterSettings());
		}

		/// <summary>
		/// Returns the process validation result.
		/// </summary>
		/// <param name="process">Process schema.</param>
		/// <param name="userConnection">User connection.</param>
		/// <returns>The process validation result</returns>
		public virtual ProcessValidationResult GetProcessValidationResult(TBaseProcessSchema process, UserConnection userConnection) {
			// A new validator is created for every call and validates the process with the second
			// argument set to true.
			IInterpretationValidator<TBaseProcessSchema> validator = CreateInterpretationValidator(userConnection);
			ProcessValidationResult validationResult = validator.Validate(process, true);
			return validationResult;
		}

		/// <summary>
		/// Delegates to the overload that takes a nullable Guid, passing null.
		/// </summary>
		public ISchemaManagerItem<TBaseProcessSchema> GetItemFromMetaData(Guid schemaUId, UserConnection userConnection) {
			return GetItemFromMetaData(schemaUId, userConnection, default(Guid?));
		}

		/// <summary>
		/// Checks rights and resolves the schema's Id from its UId inside the connection's
		/// workspace by joining SysSchema to SysPackage. It then removes that schema's running
		/// data.
		/// </summary>
		public virtual void RemoveRunningProcessDataByUId(UserConnection userConnection, Guid processSchemaUId) {
			CheckOperationUserRights(userConnection);
			var processSchemaIdSelect = (Select)new Select(userConnection)
				.Column("SysSchema", IdParameterName)
				.From("SysSchema")
				.InnerJoin("SysPackage")
					.On("SysSchema", "SysPackageId").IsEqual("SysPackage", IdParameterName)
				.Where("SysSchema", "UId").IsEqual(Column.Parameter(processSchemaUId))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(userConnection.Workspace.Id));
			Guid processSchemaId = processSchemaIdSelect.ExecuteScalar<Guid>();
			RemoveRunningProcessData(userConnection, processSchemaId);
		}

		/// <summary>
		/// Deletes all bindings for designed scheme.
		/// </summary>
		/// <remarks>
		/// The schema manager must be recalculated after application of the method.
		/// </remarks>
		/// <param name="userConnection">Connection.</param>
		/// <param name="processSchemaId">Schema Id.</param>
		[Obsolete("7.13.4 | Method will be removed in upcoming releases")]
		public virtual void RemoveRunningProcessData(UserConnection userConnection, Guid processSchemaId) {
			// Runs under a lock on the connection. It first deletes intermediate events, then
			// collects every SysProcessData Id in the schema's hierarchy into parameter batches of
			// at most 1000. For each batch, it removes element listeners and then deletes
			// parameter data, element data and process data. Last, it deletes SysPrcParameterPath
			// rows for the schema. If no process data exists, it returns before the parameter path
			// delete.
			List<QueryParameterCollection> sysProcessDataIdSet;
			QueryParameterCollection sysProcessDataIds;
			DBTypeConverter dbTypeConverter;
			lock (userConnection) {
				dbTypeConverter = userConnection.DBTypeConverter;
				var sqlScriptParameters = new QueryParameterCollection {
					new QueryParameter(SysSchemaIdParameterName, processSchemaId, GuidTypeName)
				};
				RemoveIntermediateEventsByProcessSchemaId(userConnection, processSchemaId);
				sysProcessDataIdSet = new List<QueryParameterCollection>();
				sysProcessDataIds = new QueryParameterCollection();
				string sqlText = GetSysProcessDataHierarchicalSelectText(userConnection);
				var queryExecutor = CreateQueryExecutor(userConnection);
				queryExecutor.ExecuteReader(sqlText, sqlScriptParameters, delegate(IDataReader dataReader) {
					// The index is not reset between batches, so parameter names stay unique. For
					// example, 2500 rows produce batches of 1000, 1000 and 500 named Id0 through
					// Id2499.
					int index = 0;
					// The first batch is added before any row is read. A new batch is started only
					// when another row arrives, so the last batch is empty only when no rows were
					// read at all, which is exactly what the check below tests.
					sysProcessDataIdSet.Add(sysProcessDataIds);
					while (dataReader.Read()) {
						if (sysProcessDataIds.Count == 1000) {
							sysProcessDataIds = new QueryParameterCollection();
							sysProcessDataIdSet.Add(sysProcessDataIds);
						}
						string parameterName = IdParameterName + index.ToString(CultureInfo.InvariantCulture);
						sysProcessDataIds.Add(new QueryParameter(parameterName, dbTypeConverter.DBValueToGuid(dataReader[IdParameterName]), GuidTypeName));
						index++;
					}
				});
				if (sysProcessDataIds.Count == 0) {
					return;
				}
				// This pass has to finish before the deletes below, because it reads element data
				// Ids from SysProcessElementData, which the next loop removes.
				foreach (QueryParameterCollection ids in sysProcessDataIdSet) {
					var processElementsDataSelect = (Select)new Select(userConnection)
						.Column(IdParameterName)
						.From("SysProcessElementData")
						.Where("SysProcessId").In(ids);
					queryExecutor.ExecuteReader(processElementsDataSelect, delegate(IDataReader sysProcessElementDataReader) {
						while (sysProcessElementDataReader.Read()) {
							Guid sysProcessElementDataGuid = dbTypeConverter.DBValueToGuid(sysProcessElementDataReader[IdParameterName]);
							RemovePrcElListenersByElementId(userConnection, sysProcessElementDataGuid);
						}
					});
				}
				foreach (QueryParameterCollection ids in sysProcessDataIdSet) {
					// Parameter data and element data go before the process data rows they are tied
					// to through ProcessId and SysProcessId.
					var deletePrcParameterData = (Delete)HintsHelper.WithHints(new Delete(userConnection)
						.From("SysPrcParameterData"), Hints.RowLock)
						.Where("ProcessId").In(ids);
					queryExecutor.Execute(deletePrcParameterData);
					queryExecutor.Execute(new Delete(userConnection).From("SysProcessElementData")
						.Where("SysProcessId").In(ids));
					var deleteProcessData = (Delete)HintsHelper.WithHints(new Delete(userConnection)
						.From("SysProcessData"), Hints.RowLock)
						.Where(IdParameterName).In(ids);
					queryExecutor.Execute(deleteProcessData);
				}
				// sqlScriptParameters holds the single SysSchemaId parameter and is used here as a
				// one-value IN list on SchemaId.
				var deleteParameterPath = (Delete)HintsHelper.WithHints(new Delete(userConnection)
					.From("SysPrcParameterPath"), Hints.RowLock)
					.Where("SchemaId").In(sqlScriptParameters);
				queryExecutor.Execute(deleteParameterPath);
			}
		}

		/// <summary>
		/// Turns on process flow.
		/// </summary>
		/// <param name="userConnection">Connection.</param>
		/// <param name="schemaId">Process Id.</param>
		public virtual void EnableProcess(UserConnection userConnection, Guid schemaId) {
			// The enabled flag is stored on the group's root id, so every version shares it. The
			// event carries the group's active version, and GetItemById throws after the flag is
			// stored if schemaId is not a registered item.
			CheckOperationUserRights(userConnection);
			Guid parentSchemaId = GetParentId(userConnection, schemaId);
			BaseProcessSchemaSettingsHelper.EnableProcess(userConnection, parentSchemaId);
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemById(schemaId);
			ISchemaManagerItem<TBaseProcessSchema> activeVersion = GetActiveVersionItem(item);
			var eventArgs = new BaseProcessItemModificationEventArgs<TBaseProcessSchema> {
				ActiveVersionItem = activeVersion
			};
			OnProcessEnabled(eventArgs);
		}

		/// <summary>
		/// Turns off process flow.
		/// </summary>
		/// <param name="userConnection">Connection.</param>
		/// <param name="schemaId">Process Id</param>
		public virtual void DisableProcess(UserConnection userConnection, Guid schemaId) {
			// The flag is cleared on the root id, but unlike EnableProcess, the event carries the
			// item for the given id rather than the active version.
			CheckOperationUserRights(userConnection);
			Guid parentSchemaUId = GetParentId(userConnection, schemaId);
			BaseProcessSchemaSettingsHelper.DisableProcess(userConnection, parentSchemaUId);
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemById(schemaId);
			var eventArgs = new BaseProcessItemModificationEventArgs<TBaseProcessSchema> {
				ActiveVersionItem = item
			};
			OnProcessDisabled(eventArgs);
		}

		/// <summary>
		/// Determines whether the process flow is running.
		/// </summary>
		/// <param name="schemaId">Process Id.</param>
		/// <returns>Returns true if the process is launched. It returns false otherwise.</returns>
		public virtual bool GetIsProcessEnabled(Guid schemaId) {
			// The lookup uses the system connection and the root id, so every version of a group
			// reports the same value.
			Guid parentSchemaId = GetParentId(AppConnection.SystemUserConnection, schemaId);
			return BaseProcessSchemaSettingsHelper.GetIsProcessEnabled(parentSchemaId);
		}

		/// <summary>
		/// Determines whether the <paramref name="schemaId"/> process is the most recent.
		/// </summary>
		/// <param name="schemaId">Process Id.</param>
		/// <returns>Returns true if the process is the latest. It returns false otherwise.</returns>
		public bool GetIsActiveVersion(Guid schemaId) {
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemById(schemaId);
			return GetIsActiveVersion(item);
		}

		/// <summary>
		/// Gets the latest version of the process <paramref name="parentSchemaId"/>.
		/// </summary>
		/// <param name="userConnection">Connection.</param>
		/// <param name="parentSchemaId">Parent process Id.</param>
		/// <param name="packageUId">Package unique identifier.</param>
		/// <returns>Returns the latest version of the process. It returns 0 if the process is not found.</returns>
		public int GetMaxProcessVersionInPackage(UserConnection userConnection, Guid parentSchemaId, Guid packageUId) {
			// Reuses the cached select and fills its three filter parameters before running it as
			// a scalar integer query.
			Select selectFromDbSql = GetMaxVersionProcessSchemaSelect(userConnection);
			QueryParameterCollection sqlScriptParameters = selectFromDbSql.Parameters;
			sqlScriptParameters.GetByName("ParentId").Value = parentSchemaId;
			sqlScriptParameters.GetByName("SysWorkspaceId").Value = userConnection.Workspace.Id;
			sqlScriptParameters.GetByName("PackageUId").Value = packageUId;
			int maxVersion = selectFromDbSql.ExecuteScalar<int>();
			return maxVersion;
		}

		/// <summary>
		/// Gets the numbers of process elements execution.
		/// </summary>
		/// <param name="processLogRecordId">Process log recod Id.</param>
		/// <param name="userConnection">Connection.</param>
		/// <returns>Dictionary, number of process elements execution.</returns>
		public virtual Dictionary<Guid, int> GetProcessStatisticInfo(Guid processLogRecordId, UserConnection userConnection) {
			// Each row adds one entry. Dictionary.Add throws if the same element UId appears
			// twice.
			EntitySchemaQuery entitySchemaQuery = GetProcessStatisticInfoQuery(processLogRecordId, userConnection);
			EntityCollection entities = entitySchemaQuery.GetEntityCollection(userConnection);
			var countByElement = new Dictionary<Guid, int>();
			foreach (Entity entity in entities) {
				Guid elementId = entity.GetTypedColumnValue<Guid>("SchemaElementUId");
				int executeCount = entity.GetTypedColumnValue<int>("ExecuteCount");
				countByElement.Add(elementId, executeCount);
			}
			return countByElement;
		}

		/// <summary>
		/// Sets the <paramref name="managerItem"/> of the latest version of the process.
		/// </summary>
		/// <param name="managerItem">The process element of the ISchemaManagerItem{TSchema} type.</param>
		public virtual void SetActiveVersionItem(ISchemaManagerItem<TBaseProcessSchema> managerItem) {
			// The flags are written inside a transaction on the system connection. If the private
			// SetActiveVersionItem throws, the commit and the event are skipped and the executor
			// is disposed. ProcessVersionChanged fires only after the commit.
			IEnumerable<ISchemaManagerItem<TBaseProcessSchema>> managerItems = GetAllVersionItems(managerItem);
			using (DBExecutor dbExecutor = AppConnection.SystemUserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				SetActiveVersionItem(managerItems, managerItem.UId);
				dbExecutor.CommitTransaction();
				var eventArgs = new BaseProcessItemModificationEventArgs<TBaseProcessSchema> {
					ActiveVersionItem = managerItem
				};
				OnProcessVersionChanged(eventArgs);
			}
		}

		/// <summary>
		/// Returns the service object that describes the active schema with the <paramref name="uId"/> ID.
		/// </summary>
		/// <param name="uId">Schema ID.</param>
		/// <returns>Service object that describes the current schema.</returns>
		public ISchemaManagerItem<TBaseProcessSchema> GetActiveVersionItemByUId(Guid uId) {
			ISchemaManagerItem<TBaseProcessSchema> item = GetItemByUId(uId);
			return GetActiveVersionItem(item);
		}

		/// <summary>
		/// Returns a service object that describes the active schema with the <paramref name="currentItem"/> setting.
		/// </summary>
		/// <param name="currentItem">Schema setting.</param>
		/// <returns>Service object that describes the current schema.</returns>
		public virtual ISchemaManagerItem<TBaseProcessSchema> GetActiveVersionItem(ISchemaManagerItem<TBaseProcessSchema> currentItem) {
			// A group with a single item returns that item. With
			// FeatureGetActiveProcessVersionUsingPackageOrder off, the active item is recomputed
			// on every call. With the feature on, its UId is cached per root UId and the item is
			// resolved again by UId.
			List<ISchemaManagerItem<TBaseProcessSchema>> allItems = GetAllVersionItems(currentItem).ToList();
			if (allItems.Count <= 1) {
				return currentItem;
			}
			if (!GlobalAppSettings.FeatureGetActiveProcessVersionUsingPackageOrder) {
				return GetActiveVersionItemObsolete(currentItem, allItems);
			}
			Guid schemaUId = GetRootSchemaUId(currentItem);
			// ConcurrentDictionary.GetOrAdd may run the factory more than once under contention,
			// but only one result is stored.
			Guid activeSchemaUId = _activeVersionItemsCache.GetOrAdd(schemaUId, key => 
				GetActiveVersionItem(allItems).UId);
			return GetItemByUId(activeSchemaUId);
		}

		/// <summary>
		/// Specifies that the process is supplied with the platform.
		/// </summary>
		/// <param name="schemaUId">The ID of the process.</param>
		/// <param name="value">Value of the property <see cref="IBaseProcessSchema.IsDelivered"/>.</param>
		public virtual void SetIsDeliveredPropertyValue(Guid schemaUId, bool value) {
			// Only the IsDelivered property of the given item is set, and no other version in its
			// group changes.
			ISchemaManagerItem<TBaseProcessSchema> managerItem = GetItemByUId(schemaUId);
			managerItem.SetPropertyValue(schema => schema.IsDelivered, value);
		}

		/// <summary>
		/// Gets the all version of the processes with the <paramref name="schemaUId"/> ID.
		/// </summary>
		/// <param name="schemaUId">The ID of the process.</param>
		/// <returns>An all models version of the processes with the specified ID.</returns>
		public virtual IEnumerable<ISchemaManagerItem> GetAllVersionItems(Guid schemaUId) {
			// Returns the whole version group of the given schema, the root included.
			ISchemaManagerItem<TBaseProcessSchema> managerItem = GetItemByUId(schemaUId);
			return GetAllVersionItems(managerItem);
		}

		#endregion

		protected BaseProcessSchemaManager() { }

		#region IBaseProcessSchemaManager implementation

		/// <summary>
		/// Gets the service object that describes the schema by the <paramref name="schemaId"/> unique identifier.
		/// </summary>
		/// <param name="schemaId">the unique identifier of the schema.</param>
		/// <returns>The service object that describes the schema.</returns>
		IBaseProcessSchemaManagerItem IBaseProcessSchemaManager.GetItemById(Guid schemaId) {
			// The explicit cast throws InvalidCastException if the item does not implement
			// IBaseProcessSchemaManagerItem.
			return (IBaseProcessSchemaManagerItem)GetItemById(schemaId);
		}

		/// <summary>
		/// Returns the extended description of the schemaself with which the <paramref name="schema"/> 
		/// parameter was described.
		/// </summary>
		/// <param name="schema">the process schema.</param>
		/// <returns>The extended description of the process schema.</returns>
		BaseProcessSchema IBaseProcessSchemaManager.FindParentSchema(BaseProcessSchema schema) {
			// A schema with a real parent returns the parent instance. A root gets the default
			// value, which is null for the reference type.
			if (!TryGetParentSchemaUId(schema, out Guid parentSchemaUId)) {
				return GetInstanceByUId(parentSchemaUId);
			}
			return default(TBaseProcessSchema);
		}

		/// <summary>
		/// Returns the extended description of the schema managerself with which the <paramref name="schema"/> 
		/// parameter was described.
		/// </summary>
		/// <param name="schema">the process schema.</param>
		/// <returns>The extended description of the process schema managerself.</returns>
		IBaseProcessSchemaManagerItem IBaseProcessSchemaManager.FindParentItem(BaseProcessSchema schema) {
			// A schema with a real parent returns the parent's item cast to
			// IBaseProcessSchemaManagerItem. A root gets null.
			if (!TryGetParentSchemaUId(schema, out Guid parentSchemaUId)) {
				return (IBaseProcessSchemaManagerItem)GetItemByUId(parentSchemaUId);
			}
			return null;
		}

		#endregion

	}
}
