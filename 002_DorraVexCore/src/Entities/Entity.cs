/*
 * Wraps one database row of an entity schema as a set of named column values that can be loaded,
 * changed, validated, saved, deleted and serialized. Schema resolves lazily from SchemaName, and
 * ColumnValues is built from the schema's columns. Setters mark values changed and move
 * StoringState from NotChanged to Changed, and that state decides whether Save inserts or updates.
 * Save and Delete raise cancellable before-events, check rights through the connection's security
 * engine, and build Insert, Update or Delete queries from the changed values. They then write
 * localization rows, default rights, change tracking and owner rights, raise after-events and
 * start waiting processes. Each public synchronous operation and its async twin share one private
 * method that takes an isSync flag.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Common.Logging;
using DorraVex.Common;
using DorraVex.Common.Culture;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities.Events;
using DorraVex.Core.Process;
using DorraVex.Core.DI;

namespace DorraVex.Core.Entities
{

	#region Class: Entity

	/// <summary>
	/// Represents the entity as an object with data services.
	/// The entity is formed by one or multiple columns according to schema.
	/// Each schema column can be represented by one or more entity columns.
	/// </summary>
	public class Entity : IEntity, ICloneable, ILicObject, ICompositeObject
	{
		#region Fields: Private
		/// <summary>
		/// Set while OnDeleteFailed runs, so a handler that causes another delete failure on this
		/// entity is not dispatched again.
		/// </summary>
		private bool _isInDeleteFailed;
		/// <summary>
		/// Default-rights inserts built on first use by DefRightsInsert and
		/// DefRightsInsertForNewRecord. The query object is kept and only its RecordId parameter is
		/// rebound for each record, so it is built once per entity instance.
		/// </summary>
		private DB.InsertSelect _defRightsInsert = null;
		private DB.InsertSelect _defRightsInsertForNewRecord = null;
		/// <summary>
		/// Parameter objects found by name in the cached inserts; setting their Value changes what
		/// the next Execute writes.
		/// </summary>
		private QueryParameter _defRightsInsertRecordIdParameter;
		private QueryParameter _defRightsInsertForNewRecordRecordIdParameter;
		private QueryParameter _defRightsInsertOwnerIdParameter;
		private QueryParameter _defRightsInsertForNewRecordOwnerIdParameter;
		/// <summary>
		/// _canUseLocalization is computed once from the default culture id; setting
		/// LocalizationCultureId clears this flag so the value is computed again.
		/// </summary>
		private bool _isCanUseLocalizationInitialized = false;
		private bool _canUseLocalization;
		private CultureInfo _localizationCulture;
		private IDataIsolationHelper _dataIsolationHelper;
		private static readonly ILog _log = LogManager.GetLogger<Entity>();
		private EntityColumnValueCollection _columnValues;
		/// <summary>
		/// Guid.Empty in these two fields means not yet resolved; the matching getters fill them on
		/// first read.
		/// </summary>
		private Guid _fetchLocalizationCultureId = Guid.Empty;
		private Guid _localizationCultureId = Guid.Empty;
		private bool _isLocalizationCultureIdInitialized = false;
		private IAppCultureProvider _appCultureProvider;
		/// <summary>
		/// Empty until InstanceUId is first read, then a new Guid that stays for the life of the
		/// object.
		/// </summary>
		private Guid _instanceUId = Guid.Empty;
		private Process.Process _process;
		private string _schemaName;
		private EntitySchema _schema;
		/// <summary>
		/// When true, _loadState holds a valid summary of the column values' IsLoaded flags. Loads,
		/// resets and saves set it false, so LoadState counts again on its next read.
		/// </summary>
		private bool _isLoadStateActualized = false;
		private EntityLoadState _loadState = EntityLoadState.NotLoaded;
		private LookupColumnEntityDictionary _lookupColumnEntities;
		private EntitySchemaManager _entitySchemaManager;
		private ValueListSchemaManager _valueListSchemaManager;
		private EntityValidationMessageCollection _validationMessages;
		/// <summary>
		/// These defaults make a new entity check rights, count as New with change type Inserted,
		/// and add default record rights on insert.
		/// </summary>
		private bool _useAdminRights = true;
		private StoringObjectState _storingState = StoringObjectState.New;
		private EntityChangeType _changeType = EntityChangeType.Inserted;
		private bool _useDefRights = true;
		/// <summary>
		/// Each _isIn flag is true only while the matching On method raises its event. The method
		/// returns at once when its flag is already set, so a handler that triggers the same event
		/// on this entity again is not re-entered.
		/// </summary>
		private bool _isInValidating;
		private bool _isInInserting;
		private bool _isInInserted;
		private bool _isInUpdating;
		private bool _isInUpdated;
		private bool _isInDeleting;
		private bool _isInDeleted;
		private bool _isInSaving;
		private bool _isInSaveError;
		private bool _isInSaved;
		private bool _isInLoading;
		private bool _isInLoaded;
		private bool _isInColumnValueChanging;
		private bool _isInColumnValueChanged;
		private bool _isInDefColumnValuesSet;
		internal bool DoCheckLicense = true;
		/// <summary>
		/// Process listeners read when a delete starts; DeleteWithCancelProcess passes them on to
		/// cancel parent processes after the delete succeeds.
		/// </summary>
		private Collection<ProcessListener> _deleteProcessListeners;
		#endregion

		#region Constructors: Public

		/// <summary>
		/// Manager names are set before any schema lookup because EntitySchemaManager and
		/// ValueListSchemaManager resolve by these names through the connection.
		/// InitializeThrowEvents is called last, after the connection and listener collection
		/// exist. Because it is a virtual call made from a constructor, it runs before any derived
		/// constructor body.
		/// </summary>
		public Entity(UserConnection userConnection) {
			EntitySchemaManagerName = "EntitySchemaManager";
			ValueListSchemaManagerName = "ValueListSchemaManager";
			UserConnection = userConnection;
			_deleteProcessListeners = new Collection<ProcessListener>();
			InitializeThrowEvents();
		}

		/// <summary>
		/// Rejects an empty schema UId, then resolves the schema through the connection's entity
		/// schema manager. Assigning Schema also clears column values and load state.
		/// </summary>
		public Entity(UserConnection userConnection, Guid schemaUId) : this(userConnection) {
			ValidateUtilities.CheckArgumentEmpty(schemaUId, "schemaUId");
			Schema = EntitySchemaManager.GetInstanceByUId(schemaUId);
		}

		/// <summary>
		/// Copy constructor used by Clone. The schema is resolved again lazily from the copied
		/// name, and column values are rebuilt from the source collection. StoringState keeps its
		/// default New, and event subscriptions are not carried over. The copied load state is
		/// recounted on first read because _isLoadStateActualized starts false.
		/// </summary>
		public Entity(Entity source) {
			DoCheckLicense = source.DoCheckLicense;
			EntitySchemaManagerName = source.EntitySchemaManagerName;
			ValueListSchemaManagerName = source.ValueListSchemaManagerName;
			UserConnection = source.UserConnection;
			SchemaName = source.SchemaName;
			EntityColumnValueCollection sourceColumnValues = source._columnValues;
			if (sourceColumnValues != null) {
				_columnValues = new EntityColumnValueCollection(sourceColumnValues);
			}
			_loadState = source._loadState;
			InitializeThrowEvents();
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Default-rights insert for existing records, built once from the current user and schema.
		/// The last argument, false here and true in DefRightsInsertForNewRecord, is the only
		/// difference between the two. A null result is not cached, so it is requested again on
		/// every read.
		/// </summary>
		private DB.InsertSelect DefRightsInsert =>
			_defRightsInsert ?? (_defRightsInsert = UserConnection.DBSecurityEngine.GetRecordDefRightsInsert(
				UserConnection.CurrentUser.Id, Schema.UId, Guid.Empty, Guid.Empty, false));

		private DB.InsertSelect DefRightsInsertForNewRecord =>
			_defRightsInsertForNewRecord ?? (_defRightsInsertForNewRecord = UserConnection.DBSecurityEngine.GetRecordDefRightsInsert(
				UserConnection.CurrentUser.Id, Schema.UId, Guid.Empty, Guid.Empty, true));

		/// <summary>
		/// Parameters are looked up by name once and then reused; callers set Value before each
		/// Execute.
		/// </summary>
		private QueryParameter DefRightsInsertRecordIdParameter =>
			_defRightsInsertRecordIdParameter ?? (_defRightsInsertRecordIdParameter = DefRightsInsert.Parameters.GetByName("RecordId"));

		private QueryParameter DefRightsInsertForNewRecordRecordIdParameter =>
			_defRightsInsertForNewRecordRecordIdParameter ?? (_defRightsInsertForNewRecordRecordIdParameter = DefRightsInsertForNewRecord.Parameters.GetByName("RecordId"));

		private QueryParameter DefRightsInsertOwnerIdParameter =>
			_defRightsInsertOwnerIdParameter ?? (_defRightsInsertOwnerIdParameter = DefRightsInsert.Parameters.GetByName("OwnerId"));

		private QueryParameter DefRightsInsertForNewRecordOwnerIdParameter =>
			_defRightsInsertForNewRecordOwnerIdParameter ?? (_defRightsInsertForNewRecordOwnerIdParameter = DefRightsInsertForNewRecord.Parameters.GetByName("OwnerId"));

		/// <summary>
		/// Localization is usable only when a default culture id is configured. The result is
		/// cached until LocalizationCultureId is set.
		/// </summary>
		private bool CanUseLocalization {
			get {
				if (!_isCanUseLocalizationInitialized) {
					Guid defCultureId = GeneralResourceStorage.DefCultureId;
					_canUseLocalization = defCultureId.IsNotEmpty();
					_isCanUseLocalizationInitialized = true;
				}
				return _canUseLocalization;
			}
		}

		/// <summary>
		/// Built lazily from LocalizationCultureId. Assigning null, as the LocalizationCultureId
		/// setter does, forces a rebuild on the next read.
		/// </summary>
		private CultureInfo LocalizationCulture {
			get => _localizationCulture ?? (_localizationCulture = GetCulture(LocalizationCultureId));

			set => _localizationCulture = value;
		}

		/// <summary>
		/// Culture used to read localized values: the user's culture when
		/// UseCurrentCultureEntityFetch is on, otherwise the default culture. It is cached only
		/// once it is non-empty, so an empty result is computed again on every read.
		/// </summary>
		private Guid FetchLocalizationCultureId {
			get {
				if (_fetchLocalizationCultureId.IsEmpty()) {
					return _fetchLocalizationCultureId = GlobalAppSettings.UseCurrentCultureEntityFetch ? LocalizationCultureId :
						GeneralResourceStorage.DefCultureId;

				}
				return _fetchLocalizationCultureId;
			}
		}

		private IProcessEngine ProcessEngine => UserConnection.ProcessEngine;

		/// <summary>
		/// Resolved from the dependency container on first use and kept for this entity.
		/// </summary>
		private DB.IDataIsolationHelper DataIsolationHelper {
			get {
				if (_dataIsolationHelper == null) {
					_dataIsolationHelper = CoreApiContainer.Resolve<IDataIsolationHelper>();
				}
				return _dataIsolationHelper;
			}
		}
		#endregion

		#region Properties: Internal

		/// <summary>
		/// Created on first read from the schema's columns. It stays null while no schema is set,
		/// and schema changes clear it so it is rebuilt for the new columns.
		/// </summary>
		internal EntityColumnValueCollection ColumnValues {
			get {
				if (_columnValues == null) {
					if (Schema != null) {
						_columnValues = new EntityColumnValueCollection(UserConnection, Schema.Columns);
					}
				}
				return _columnValues;
			}
		}

		/// <summary>
		/// Read once from the current user's SysCultureId, and only if that column was loaded for
		/// the user; otherwise it stays Guid.Empty. Without a connection the lookup is retried on
		/// the next read. The setter pins the value and clears every culture cache derived from it.
		/// </summary>
		internal Guid LocalizationCultureId {
			get {
				if (!_isLocalizationCultureIdInitialized && UserConnection != null) {
					SysUserInfo sysUserInfo = UserConnection.CurrentUser;
					if (sysUserInfo != null) {
						if (sysUserInfo.GetIsColumnValueLoaded("SysCultureId")) {
							_localizationCultureId = sysUserInfo.SysCultureId;
						}
					}
					_isLocalizationCultureIdInitialized = true;
				}
				return _localizationCultureId;
			}
			set {
				_localizationCultureId = value;
				_fetchLocalizationCultureId = value;
				_isLocalizationCultureIdInitialized = true;
				_isCanUseLocalizationInitialized = false;
				LocalizationCulture = null;
			}
		}

		/// <summary>
		/// Per-schema dispatcher set by InitEventDispatcher. The insert, update, delete, save and
		/// delete-failed event methods call it without a null check, so it must be set before they
		/// run.
		/// </summary>
		private EntityEventDispatcher EventDispatcher { get; set; }

		/// <summary>
		/// Created on first use for this connection unless a provider was assigned.
		/// </summary>
		internal IAppCultureProvider AppCultureProvider {
			get => _appCultureProvider ?? (_appCultureProvider = new DorraVex.Core.Culture.AppCultureProvider(this.UserConnection));
			set => _appCultureProvider = value;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// True while InternalSaveAsync runs its insert or update. InsertToDBAsync and
		/// UpdateInDBAsync then skip fetching the dispatcher that the save already fetched.
		/// </summary>
		private bool IsInternalSave { get; set; }

		/// <summary>
		/// Set by Save(EntitySaveConfig) only for the length of that save, and reset in its finally
		/// block.
		/// </summary>
		internal virtual bool SaveInForcedBackgroundMode { get; private set; } = false;

		/// <summary>
		/// When true, operation, column and record rights are checked before reads and writes. When
		/// false, those checks are skipped.
		/// </summary>
		public bool UseAdminRights {
			get {
				return _useAdminRights;
			}
			set {
				_useAdminRights = value;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the unique entity instance identifier.
		/// </summary>
		public Guid InstanceUId {
			// Created lazily on first read; every later read on the same object returns the same
			// value.
			get {
				if (_instanceUId.IsEmpty()) {
					_instanceUId = Guid.NewGuid();
				}
				return _instanceUId;
			}
		}

		/// <summary>
		/// Gets the embedded entity process.
		/// </summary>
		public Process.Process Process {
			// The first read creates the embedded process through InitializeEmbeddedProcess and
			// executes it. A null result is not kept, so later reads call
			// InitializeEmbeddedProcess again.
			get => _process ?? (_process = InitializeAndExecuteEmbeddedProcess());
			protected set => _process = value;
		}

		/// <summary>
		/// Set by a successful delete. It is cleared by a save that reaches the write step and by
		/// Load from a data reader without a column map.
		/// </summary>
		public bool IsDeletedFromDB { get; private set; }

		/// <summary>
		/// Gets or sets name of entity schema manager. 
		/// </summary>
		public string EntitySchemaManagerName { get; set; }

		/// <summary>
		/// Gets or sets value list manager name.
		/// </summary>
		public string ValueListSchemaManagerName { get; set; }

		/// <summary>
		/// Gets or sets user connection.
		/// </summary>
		public UserConnection UserConnection { get; set; }

		/// <summary>
		/// Gets or sets entity schema name.
		/// </summary>
		public string SchemaName {
			get => _schemaName;
			// Changing the name only marks the schema stale; the schema, column values and load
			// state are refreshed on the next Schema read.
			set {
				_schemaName = value;
				IsSchemaInitialized = false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the specified entity schema is initialized.
		/// </summary>
		public bool IsSchemaInitialized { get; private set; }
		/// <summary>
		/// Gets entity schema.
		/// </summary>
		public EntitySchema Schema {
			// Resolves the schema by name on the first read after SchemaName changes. Column
			// values are dropped only if a schema resolved earlier has a different name, so
			// setting the same name again keeps them. Load state and lookup entities are reset
			// whenever a name is resolved. An empty name yields a null schema.
			get {
				if (IsSchemaInitialized) {
					return _schema;
				}
				if (string.IsNullOrEmpty(_schemaName)) {
					_schema = null;
				} else {
					if (_schema != null && _schema.Name != _schemaName) {
						_columnValues = null;
					}
					_schema = EntitySchemaManager.GetInstanceByName(_schemaName);
					_isLoadStateActualized = false;
					_loadState = EntityLoadState.NotLoaded;
					_lookupColumnEntities = null;
				}
				IsSchemaInitialized = true;
				return _schema;
			}
			// Assigning a schema always discards column values, load state and lookup entities and
			// takes the schema's name, so the value must not be null.
			set {
				_schema = value;
				_schemaName = _schema.Name;
				_columnValues = null;
				_isLoadStateActualized = false;
				_loadState = EntityLoadState.NotLoaded;
				_lookupColumnEntities = null;
				IsSchemaInitialized = true;
			}
		}

		/// <summary>
		/// Gets or sets entity state.
		/// </summary>
		public StoringObjectState StoringState {
			get {
				return _storingState;
			}
			// Keeps ChangeType in step with the state: New gives Inserted, Changed gives Updated,
			// Deleted gives Deleted, and anything else, such as NotChanged, gives None.
			set {
				_storingState = value;
				switch (_storingState) {
					case StoringObjectState.New:
						ChangeType = EntityChangeType.Inserted;
						break;
					case StoringObjectState.Changed:
						ChangeType = EntityChangeType.Updated;
						break;
					case StoringObjectState.Deleted:
						ChangeType = EntityChangeType.Deleted;
						break;
					default:
						ChangeType = EntityChangeType.None;
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets type of change.
		/// </summary>
		public EntityChangeType ChangeType {
			get {
				return _changeType;
			}
			set {
				_changeType = value;
			}
		}

		/// <summary>
		/// Gets value of property LoadState. The property indicates loaded or not loaded state of entity.
		/// </summary>
		public EntityLoadState LoadState {
			// Summarizes IsLoaded over all column values and caches the result until a load, reset
			// or save clears _isLoadStateActualized. Example: three values with one loaded give
			// PartialLoaded, none loaded give NotLoaded, and all loaded give Loaded. An empty
			// collection leaves both flags true and reports NotLoaded, because that test comes
			// first.
			get {
				if (_isLoadStateActualized) {
					return _loadState;
				}
				bool isLoaded = true;
				bool isNotLoaded = true;
				foreach (EntityColumnValue columnValue in ColumnValues) {
					isNotLoaded &= !columnValue.IsLoaded;
					isLoaded &= columnValue.IsLoaded;
				}
				if (isNotLoaded) {
					_loadState = EntityLoadState.NotLoaded;
				} else if (isLoaded) {
					_loadState = EntityLoadState.Loaded;
				} else {
					_loadState = EntityLoadState.PartialLoaded;
				}
				_isLoadStateActualized = true;
				return _loadState;
			}
		}

		/// <summary>
		/// Gets or sets the entity primary key property value.
		/// </summary>
		public Guid PrimaryColumnValue {
			// Reads through GetTypedColumnValue, so lazy loading applies when UseLazyLoad is on.
			get {
				return GetTypedColumnValue<Guid>(Schema.PrimaryColumn.ColumnValueName);
			}
			set {
				SetColumnValue(Schema.PrimaryColumn.ColumnValueName, value);
			}
		}

		/// <summary>
		/// Gets or sets the entity primary search column property value.
		/// </summary>
		public string PrimaryDisplayColumnValue {
			// Returns an empty string when the schema has no primary display column; the setter
			// throws in that case instead.
			get {
				var column = Schema.PrimaryDisplayColumn;
				if (column != null) {
					return GetTypedColumnValue<string>(column.ColumnValueName);
				}
				return string.Empty;
			}
			set {
				var column = Schema.PrimaryDisplayColumn;
				if (column == null) {
					throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "Entity.Exception.UnspecifiedSchemaPrimaryDisplayColumn"),	Schema.Name);
				}
				SetColumnValue(column.ColumnValueName, value);
			}
		}
		/// <summary>
		/// Gets or sets the hierarchy column property value.
		/// </summary>
		public Guid HierarchyColumnValue {
			// Uses the schema's hierarchy column, which must be defined.
			get {
				return GetTypedColumnValue<Guid>(Schema.HierarchyColumn.ColumnValueName);
			}
			set {
				SetColumnValue(Schema.HierarchyColumn.ColumnValueName, value);
			}
		}

        /// <summary>
		/// Returns collection of entities related with lookup's.
		/// </summary>
		public LookupColumnEntityDictionary LookupColumnEntities {
			// Built on first read for the current schema; schema changes clear it.
			get => _lookupColumnEntities ?? (_lookupColumnEntities = new LookupColumnEntityDictionary(this.UserConnection, this.Schema));
		}

		/// <summary>
		/// Gets entity schema manager.
		/// </summary>
		public EntitySchemaManager EntitySchemaManager {
			get {
				// Resolved by EntitySchemaManagerName on first use and cached. Changing the name
				// afterwards does not replace the cached manager.
				return _entitySchemaManager ?? (_entitySchemaManager = (EntitySchemaManager) UserConnection.GetSchemaManager(EntitySchemaManagerName));
			}
		}

		public ValueListSchemaManager ValueListSchemaManager {
			get {
				return _valueListSchemaManager ?? (_valueListSchemaManager = (ValueListSchemaManager) UserConnection.GetSchemaManager(ValueListSchemaManagerName));
			}
		}

		/// <summary>
		/// Gets collection of validation messages.
		/// </summary>
		public EntityValidationMessageCollection ValidationMessages {
			get {
				return _validationMessages ?? (_validationMessages = new EntityValidationMessageCollection());
			}
		}

		/// <summary>
		/// Constant prefix that AddLicOperations puts in front of each operation name.
		/// </summary>
		public string LicOperationPrefix {
			get {
				return "TS";
			}
		}

		/// <summary>
		/// Indicates if Entity has column values.
		/// </summary>
		public bool HasColumnValues {
			// Checks the backing field only, so it does not create the collection. It is false
			// before first access and when no schema exists.
			get { return _columnValues != null && _columnValues.Count > 0; }
		}

		/// <summary>
		/// Gets or sets value indicating whether the entity requires default rights synchronization.
		/// </summary>
		public bool UseDefRights {
			get {
				return _useDefRights;
			}
			set {
				_useDefRights = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether not loaded column values are fetched on demand.
		/// </summary>
		public bool UseLazyLoad { get; set; }

		/// <summary>
		/// Gets or sets the value of the schema inactive column.
		/// </summary>
		public bool RecordInactive {
			// Reads false when the schema has no inactive column, and writes are ignored in that
			// case.
			get {
				EntitySchemaColumn inactiveColumn = Schema.GetInactiveColumn();
				return inactiveColumn != null && GetTypedColumnValue<bool>(inactiveColumn);
			}
			set {
				EntitySchemaColumn inactiveColumn = Schema.GetInactiveColumn();
				if (inactiveColumn != null) {
					SetColumnValue(inactiveColumn, value);
				}
			}
		}
		#endregion

		#region Events: Validate

		/// <summary>
		/// Occurs after the entity is assigned to be checked.
		/// </summary>
		public event EventHandler<EntityValidationEventArgs> Validating;

		/// <summary>
		/// Gets a value indicating the event <see cref="Validating"/> handling. 
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "InValidating", Justification = "Meets the specification")]
		public bool IsInValidating {
			get { return _isInValidating; }
		}

		/// <summary>
		/// Raises Validating only when there are subscribers and no validation is already being
		/// raised. The finally block clears the flag even when a handler throws.
		/// </summary>
		protected virtual void OnValidating(EntityValidationEventArgs e) {
			if (Validating == null || _isInValidating) {
				return;
			}
			_isInValidating = true;
			try {
				Validating(this, e);
			} finally {
				_isInValidating = false;
			}
		}

		#endregion

		#region Events: Insert

		/// <summary>
		/// Occurs before the enity is inserted into an external storage.
		/// </summary>
		public event EventHandler<EntityBeforeEventArgs> Inserting;

		/// <summary>
		/// Gets a value indicating the event<see cref="Inserting" /> handling. 
		/// </summary>
		public bool IsInInserting {
			get { return _isInInserting; }
		}

		/// <summary>
		/// Raises Inserting to direct subscribers and then to the schema dispatcher. There is no
		/// subscriber check because the dispatcher is always called, which requires
		/// InitEventDispatcher to have run. A handler cancels the insert through e.IsCanceled.
		/// </summary>
		protected virtual void OnInserting(EntityBeforeEventArgs e) {
			if (_isInInserting) {
				return;
			}
			_isInInserting = true;
			try {
				Inserting?.Invoke(this, e);
				EventDispatcher.OnInserting(this, e);
			} finally {
				_isInInserting = false;
			}
		}

		/// <summary>
		/// Occurs after the entity is inserted into an external storage.
		/// </summary>
		public event EventHandler<EntityAfterEventArgs> Inserted;

		/// <summary>
		/// Gets a value indicating the event<see cref="Inserted"/> handling. 
		/// </summary>
		public bool IsInInserted {
			get { return _isInInserted; }
		}

		/// <summary>
		/// Follows the same pattern as OnInserting. It is called after the insert step even when no
		/// row was affected.
		/// </summary>
		protected virtual void OnInserted(EntityAfterEventArgs e) {
			if (_isInInserted) {
				return;
			}
			_isInInserted = true;
			try {
				Inserted?.Invoke(this, e);
				EventDispatcher.OnInserted(this, e);
			} finally {
				_isInInserted = false;
			}
		}

		#endregion

		#region Events: Update

		/// <summary>
		/// Fires before the entity is updated in the external storage.
		/// </summary>
		public event EventHandler<EntityBeforeEventArgs> Updating;

		/// <summary>
		/// Gets a value indicating the event <see cref="Updating" /> handling. 
		/// </summary>
		public bool IsInUpdating {
			get { return _isInUpdating; }
		}

		/// <summary>
		/// Handlers may cancel the update or put an extra filter in e.AdditionalCondition, which
		/// UpdateInDBAsync ANDs into the where clause of the Update.
		/// </summary>
		protected virtual void OnUpdating(EntityBeforeEventArgs e) {
			if (_isInUpdating) {
				return;
			}
			_isInUpdating = true;
			try {
				Updating?.Invoke(this, e);
				EventDispatcher.OnUpdating(this, e);
			} finally {
				_isInUpdating = false;
			}
		}

		/// <summary>
		/// Occurs after the entity is updated in the external storage.
		/// </summary>
		public event EventHandler<EntityAfterEventArgs> Updated;

		/// <summary>
		/// Gets a value indicating the event <see cref="Updated"/> handling. 
		/// </summary>
		public bool IsInUpdated {
			get { return _isInUpdated; }
		}

		/// <summary>
		/// Receives the primary value and the changed column values collected while the update was
		/// built.
		/// </summary>
		protected virtual void OnUpdated(EntityAfterEventArgs e) {
			if (_isInUpdated) {
				return;
			}
			_isInUpdated = true;
			try {
				Updated?.Invoke(this, e);
				EventDispatcher.OnUpdated(this, e);
			} finally {
				_isInUpdated = false;
			}
		}

		#endregion

		#region Events: Delete

		/// <summary>
		/// Occurs before the entity is removed from an external storage.
		/// </summary>
		public event EventHandler<EntityBeforeEventArgs> Deleting;

		/// <summary>
		/// Gets a value indicating the event <see cref="Deleting" /> handling.
		/// </summary>
		public bool IsInDeleting {
			get { return _isInDeleting; }
		}

		/// <summary>
		/// Handlers may cancel the delete by setting e.IsCanceled; the key being deleted is in
		/// e.KeyValue.
		/// </summary>
		protected virtual void OnDeleting(EntityBeforeEventArgs e) {
			if (_isInDeleting) {
				return;
			}
			_isInDeleting = true;
			try {
				Deleting?.Invoke(this, e);
				EventDispatcher.OnDeleting(this, e);
			} finally {
				_isInDeleting = false;
			}
		}

		/// <summary>
		/// Occurs after the entity is deleted from an external storage.
		/// </summary>
		public event EventHandler<EntityAfterEventArgs> Deleted;

		/// <summary>
		/// Gets a value indicating the event <see cref="Deleted"/> handling. 
		/// </summary>
		public bool IsInDeleted {
			get { return _isInDeleted; }
		}

		/// <summary>
		/// Raised after the delete path finishes, whether or not a row was removed.
		/// </summary>
		protected virtual void OnDeleted(EntityAfterEventArgs e) {
			if (_isInDeleted) {
				return;
			}
			_isInDeleted = true;
			try {
				Deleted?.Invoke(this, e);
				EventDispatcher.OnDeleted(this, e);
			} finally {
				_isInDeleted = false;
			}
		}

		#endregion

		#region Events: Save

		/// <summary>
		/// Occurs before entity changes are saved into an external storage.
		/// </summary>
		public event EventHandler<EntityBeforeEventArgs> Saving;

		/// <summary>
		/// Gets a value indicating the event<see cref="Saving" /> handling. 
		/// </summary>
		public bool IsInSaving {
			get { return _isInSaving; }
		}

		/// <summary>
		/// Raised before any rights check or write in a save. e.IsValidationEnabled carries the
		/// validateRequired argument.
		/// </summary>
		protected virtual void OnSaving(EntityBeforeEventArgs e) {
			if (_isInSaving) {
				return;
			}
			_isInSaving = true;
			try {
				Saving?.Invoke(this, e);
				EventDispatcher.OnSaving(this, e);
			} finally {
				_isInSaving = false;
			}
		}

		/// <summary>
		/// Occurs when errors appear while entity is saving.
		/// </summary>
		public event EventHandler<EntitySaveErrorEventArgs> SaveError;

		/// <summary>
		/// Gets a value indicating the event <see cref="SaveError" /> handling. 
		/// </summary>
		public bool IsInSaveError {
			get { return _isInSaveError; }
		}

		/// <summary>
		/// Only direct subscribers receive save errors; the dispatcher is not called. A handler
		/// that sets e.IsHandled stops InternalSaveAsync from rethrowing.
		/// </summary>
		protected virtual void OnSaveError(EntitySaveErrorEventArgs e) {
			if (SaveError == null || _isInSaveError) {
				return;
			}
			_isInSaveError = true;
			try {
				SaveError(this, e);
			} finally {
				_isInSaveError = false;
			}
		}

		/// <summary>
		/// Fires after entity changes are saved into an external storage.
		/// </summary>
		public event EventHandler<EntityAfterEventArgs> Saved;

		/// <summary>
		/// Gets a value indicating the event <see cref="Saved"/> handling. 
		/// </summary>
		public bool IsInSaved {
			get { return _isInSaved; }
		}

		/// <summary>
		/// Raised after old values are reset and StoringState is NotChanged. The modified values it
		/// carries are copies taken before that reset.
		/// </summary>
		protected virtual void OnSaved(EntityAfterEventArgs e) {
			if (_isInSaved) {
				return;
			}
			_isInSaved = true;
			try {
				Saved?.Invoke(this, e);
				EventDispatcher.OnSaved(this, e);
			} finally {
				_isInSaved = false;
			}
		}

		#endregion

		#region Events: Load

		/// <summary>
		/// Occurs before the entity data is loaded.
		/// </summary>
		public event EventHandler<EntityBeforeLoadEventArgs> Loading;


		/// <summary>
		/// Gets a value indicating the event <see cref="Loading"/> handling. 
		/// </summary>
		public bool IsInLoading {
			get { return _isInLoading; }
		}

		/// <summary>
		/// Raised by each Load and LoadShallow overload before any column value is set. Cancelling
		/// makes that overload return false and leaves the entity untouched.
		/// </summary>
		protected virtual void OnLoading(EntityBeforeLoadEventArgs e) {
			if (Loading == null || _isInLoading) {
				return;
			}
			_isInLoading = true;
			try {
				Loading.Invoke(this, e);
			} finally {
				_isInLoading = false;
			}
		}

		/// <summary>
		/// Occurs after the entity data is loaded.
		/// </summary>
		public event EventHandler<EntityAfterLoadEventArgs> Loaded;

		/// <summary>
		/// Gets a value indicating the event <see cref="Loaded"/> handling. 
		/// </summary>
		public bool IsInLoaded {
			get { return _isInLoaded; }
		}

		/// <summary>
		/// Raised after the values are loaded and StoringState is set to NotChanged.
		/// </summary>
		protected virtual void OnLoaded(EntityAfterLoadEventArgs e) {
			if (Loaded == null || _isInLoaded) {
				return;
			}
			_isInLoaded = true;
			try {
				Loaded.Invoke(this, e);
			} finally {
				_isInLoaded = false;
			}
		}

		#endregion

		#region Events: ColumnValue

		/// <summary>
		/// Occurs before the entity column value is updated.
		/// </summary>
		public event EventHandler<EntityColumnBeforeEventArgs> ColumnValueChanging;

		/// <summary>
		/// Gets a value indicating the event <see cref="ColumnValueChanging" /> handling. 
		/// </summary>
		public bool IsInColumnValueChanging {
			get { return _isInColumnValueChanging; }
		}

		/// <summary>
		/// Handlers see the new value in e.ColumnValue and may replace it or cancel. The setter
		/// then writes whatever e.ColumnValue holds.
		/// </summary>
		protected virtual void OnColumnValueChanging(EntityColumnBeforeEventArgs e) {
			if (ColumnValueChanging == null || _isInColumnValueChanging) {
				return;
			}
			_isInColumnValueChanging = true;
			try {
				ColumnValueChanging.Invoke(this, e);
			} finally {
				_isInColumnValueChanging = false;
			}
		}

		/// <summary>
		/// Occurs after the entity column value is updated.
		/// </summary>
		public event EventHandler<EntityColumnAfterEventArgs> ColumnValueChanged;

		/// <summary>
		/// Gets a value indicating the event <see cref="ColumnValueChanged"/> handling. 
		/// </summary>
		public bool IsInColumnValueChanged {
			get { return _isInColumnValueChanged; }
		}

		protected virtual void OnColumnValueChanged(EntityColumnAfterEventArgs e) {
			if (ColumnValueChanged == null || _isInColumnValueChanged) {
				return;
			}
			_isInColumnValueChanged = true;
			try {
				ColumnValueChanged.Invoke(this, e);
			} finally {
				_isInColumnValueChanged = false;
			}
		}

		#endregion

		#region Events: DefColumnValuesSet

		/// <summary>
		/// Occurs after all column-specific default values are set.
		/// </summary>
		public event EventHandler<EventArgs> DefColumnValuesSet;

		/// <summary>
		/// Gets a value indicating the event <see cref="DefColumnValuesSet"/> handling. 
		/// </summary>
		public bool IsInDefColumnValuesSet {
			get { return _isInDefColumnValuesSet; }
		}

		/// <summary>
		/// Raised once by SetDefColumnValues after all default values are applied.
		/// </summary>
		protected virtual void OnDefColumnValuesSet(EventArgs e) {
			if (DefColumnValuesSet == null || _isInDefColumnValuesSet) {
				return;
			}
			_isInDefColumnValuesSet = true;
			try {
				DefColumnValuesSet.Invoke(this, e);
			} finally {
				_isInDefColumnValuesSet = false;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Adapter that matches the writeDataAction delegate; it writes the entity's loaded values
		/// against the entity's own schema.
		/// </summary>
		private static void WriteData(DataWriter writer, Entity entity, bool couldConvertForXml) {
			entity.WriteData(writer, entity.Schema, couldConvertForXml);
		}

		/// <summary>
		/// Writes an object named propertyName that starts with the schema UId and then holds the
		/// values written by writeDataAction. Read expects the same order.
		/// </summary>
		private static void Write(DataWriter dataWriter, Entity entity, String propertyName, bool couldConvertForXml,
				Action<DataWriter, Entity, bool> writeDataAction) {
			dataWriter.WriteStartObject(propertyName);
			dataWriter.WriteValue("SchemaUId", entity.Schema.UId, Guid.Empty);
			writeDataAction.Invoke(dataWriter, entity, couldConvertForXml);
			dataWriter.WriteFinishObject();
		}

		/// <summary>
		/// Writes every typed column as null, so an entity with nothing loaded still serializes one
		/// entry per column.
		/// </summary>
		private static void WriteEmptyColumnValues(DataWriter dataWriter, Entity entity, bool couldConvertForXml) {
			foreach (EntitySchemaColumn schemaColumn in entity.Schema.Columns) {
				var dataValueType = schemaColumn.DataValueType;
				if (dataValueType != null) {
					dataWriter.WriteValue(schemaColumn.ColumnValueName, dataValueType.ValueType, null, null);
				}
			}
		}

		/// <summary>
		/// Reads the value in the default culture; used when building insert and update parameters.
		/// </summary>
		private bool FetchValueFromColumnValue(EntityColumnValue columnValue, out object value) {
			return FetchValueFromColumnValue(columnValue, out value, GeneralResourceStorage.DefCulture);
		}

		/// <summary>
		/// For a localizable value, returns the text in culture and true when that culture has
		/// text. Otherwise it returns false and falls back to the LocalizationCulture text, then to
		/// the plain Value. Non-localizable values are returned as they are, with true. Callers use
		/// a false result to skip writing text that is not in the requested culture.
		/// </summary>
		private bool FetchValueFromColumnValue(EntityColumnValue columnValue, out object value, CultureInfo culture) {
			bool isCultureValueExists = true;
			if (columnValue.IsLocalizableColumnValue) {
				LocalizableString localizableValue = columnValue.LocalizableValue;
				isCultureValueExists = localizableValue.HasCultureValue(culture);
				if (isCultureValueExists) {
					value = localizableValue.GetCultureValue(culture);
				} else {
					value = localizableValue.HasCultureValue(LocalizationCulture) ? localizableValue.GetCultureValue(LocalizationCulture) : localizableValue.Value;
				}
			} else {
				value = columnValue.Value;
			}
			return isCultureValueExists;
		}

		/// <summary>
		/// Uses captions when present and names otherwise, formatted into a localized message.
		/// </summary>
		private string GetNoRightForColumnEditMessage(EntitySchemaColumn column) {
			var schemaCaption = string.IsNullOrEmpty(Schema.Caption) ? Schema.Name : Schema.Caption.Value;
			var columnCaption = string.IsNullOrEmpty(column.Caption) ? column.Name : column.Caption.Value;
			return string.Format(new LocalizableString("DorraVex.Core", "Entity.Exception.NoRightFor.ColumnEdit"), columnCaption, schemaCaption);
		}

		/// <summary>
		/// Builds the query parameter for one column value, or returns null when it must not be
		/// written. That covers unchanged, virtual or DB read-only values and the display value of
		/// a lookup column. Without column append rights, an update throws, an insert of a required
		/// column without a default throws, and otherwise the default replaces the value. With
		/// skipLookupColumnValues, lookups are left out.
		/// </summary>
		private QueryColumnExpression GetColumnParameter(EntityColumnValue columnValue, DBSecurityEngine securityEngine, bool skipLookupColumnValues, bool isInsert = false) {
			if (!IsColumnValueChangeable(columnValue)) {
				return null;
			}
			var schemaColumn = columnValue.Column;
			if (schemaColumn.IsLookupType && schemaColumn.DisplayColumnValueName == columnValue.Name) {
				return null;
			}
			string schemaName = Schema.Name;
			string columnValueName = schemaColumn.ColumnValueName;
			if (UseAdminRights && !securityEngine.GetIsEntitySchemaColumnAppendingAllowed(schemaName, columnValueName)) {
				if (!isInsert) {
					throw new SecurityException(GetNoRightForColumnEditMessage(schemaColumn));
				} else if (schemaColumn.RequirementType != EntitySchemaColumnRequirementType.None && !schemaColumn.HasDefValue) {
					throw new RequiredColumnsEmptyValuesException(new Collection<EntitySchemaColumn>() { schemaColumn });
				}
				// Reached only when the user has no append right on the column. The value set by
				// the caller is replaced by the schema default.
				columnValue.SetDefValue();
			}
			if (skipLookupColumnValues && schemaColumn.IsLookupType) {
				return null;
			}
			object objValue;
			// Takes the default-culture text. The returned flag is ignored here, so an insert
			// falls back to another culture's text when the default one is missing.
			FetchValueFromColumnValue(columnValue, out objValue);
			var dataValueType = schemaColumn.DataValueType;
			QueryColumnExpression result;
			// Stream bytes take priority over Value when both are present.
			if (columnValue.StreamBytes != null) {
				result = Column.Parameter(columnValue.StreamBytes, dataValueType);
			} else {
				result = Column.Parameter(objValue, dataValueType);
			}
			return result;
		}

		/// <summary>
		/// Adds the column to the insert only when GetColumnParameter returns a parameter.
		/// </summary>
		private void InsertColumn(Insert insert, EntityColumnValue columnValue, DBSecurityEngine securityEngine, bool skipLookupColumnValues) {
			var columnParameter = this.GetColumnParameter(columnValue, securityEngine, skipLookupColumnValues, true);
			if (columnParameter == null) {
				return;
			}
			insert.Set(columnValue.Name, columnParameter);
		}

		/// <summary>
		/// Writes one changed column into the update. A localizable column is skipped when
		/// localization is on but the value has no localizable form. It is also skipped when it has
		/// no text in the default culture; other cultures are written by SaveLocalization. A
		/// missing column edit right throws.
		/// </summary>
		private void UpdateColumn(Update update, EntityColumnValue columnValue, DBSecurityEngine securityEngine) {
			var schemaColumn = columnValue.Column;
			var isColumnLocalizable = columnValue.Column != null && columnValue.Column.IsLocalizable;
			if (!IsColumnValueChangeable(columnValue) || CanUseLocalization && isColumnLocalizable && !columnValue.IsLocalizableColumnValue) {
				return;
			}
			object objValue;
			if (!FetchValueFromColumnValue(columnValue, out objValue)) {
				return;
			}
			string columnValueName = schemaColumn.ColumnValueName;
			if (UseAdminRights && !securityEngine.GetIsEntitySchemaColumnEditingAllowed(Schema.Name, columnValueName)) {
				throw new SecurityException(GetNoRightForColumnEditMessage(schemaColumn));
			}
			var dataValueType = schemaColumn.DataValueType;
			var columnParameter = columnValue.StreamBytes == null ? Column.Parameter(objValue, dataValueType) : 
				Column.Parameter(columnValue.StreamBytes, dataValueType);
			update.Set(columnValue.Name, columnParameter);
		}

		/// <summary>
		/// Looks up the culture name by id. An unknown id gives an empty name, which CultureInfo
		/// treats as the invariant culture, and the result is wrapped read-only.
		/// </summary>
		private CultureInfo GetCulture(Guid cultureId) {
			if (!GetSysCultures().TryGetValue(cultureId, out string cultureName)) {
				cultureName = string.Empty;
			}
			return CultureInfo.ReadOnly(new CultureInfo(cultureName));
		}

		/// <summary>
		/// True when the history column should be filled, meaning it is unchanged or was changed to
		/// null. A non-null value set by the caller is kept, and a missing column value gives
		/// false.
		/// </summary>
		private bool NeedSetHistoryColumnValue(EntityColumnValue columnValue) {
			return columnValue != null &&
				(!columnValue.IsChanged || columnValue.IsChanged && columnValue.Value == null);
		}

		/// <summary>
		/// Fills created-on and created-by, preferring the schema default over the current time or
		/// contact. It then fills the modified columns the same way an update does.
		/// </summary>
		private void SetHistoryColumnValuesOnInserting() {

			EntitySchemaColumn createdOnColumn = Schema.CreatedOnColumn;
			if (createdOnColumn != null) {
				EntityColumnValue createdOnColumnValue = ColumnValues.FindByName(createdOnColumn.ColumnValueName);
				if (NeedSetHistoryColumnValue(createdOnColumnValue)) {
					if (createdOnColumn.HasDefValue) {
						createdOnColumnValue.SetDefValue();
					} else {
						createdOnColumnValue.Value = UserConnection.CurrentUser.GetCurrentDateTime();
					}
				}
			}

			EntitySchemaColumn createdByColumn = Schema.CreatedByColumn;
			if (createdByColumn != null) {
				EntityColumnValue createdByColumnValue = ColumnValues.FindByName(createdByColumn.ColumnValueName);
				if (NeedSetHistoryColumnValue(createdByColumnValue)) {
					if (createdByColumn.HasDefValue) {
						createdByColumnValue.SetDefValue();
					} else {
						createdByColumnValue.Value = UserConnection.CurrentUser.ContactId;
					}
				}
			}

			SetHistoryColumnValuesOnUpdating();
		}

		/// <summary>
		/// Fills modified-on and modified-by under the same rules. The current time comes from the
		/// user's GetCurrentDateTime and the author from the user's contact id.
		/// </summary>
		private void SetHistoryColumnValuesOnUpdating() {

			EntitySchemaColumn modifiedOnColumn = Schema.ModifiedOnColumn;
			if (modifiedOnColumn != null) {
				EntityColumnValue modifiedOnColumnValue = ColumnValues.FindByName(modifiedOnColumn.ColumnValueName);
				if (NeedSetHistoryColumnValue(modifiedOnColumnValue)) {
					if (modifiedOnColumn.HasDefValue) {
						modifiedOnColumnValue.SetDefValue();
					} else {
						modifiedOnColumnValue.Value = UserConnection.CurrentUser.GetCurrentDateTime();
					}
				}
			}

			EntitySchemaColumn modifiedByColumn = Schema.ModifiedByColumn;
			if (modifiedByColumn != null) {
				EntityColumnValue modifiedByColumnValue = ColumnValues.FindByName(modifiedByColumn.ColumnValueName);
				if (NeedSetHistoryColumnValue(modifiedByColumnValue)) {
					if (modifiedByColumn.HasDefValue) {
						modifiedByColumnValue.SetDefValue();
					} else {
						modifiedByColumnValue.Value = UserConnection.CurrentUser.ContactId;
					}
				}
			}
		}

		/// <summary>
		/// Skipped when the connection has no current user id. It rebinds RecordId on the cached
		/// insert for new records and runs it. It then syncs owner rights with isNewRecord true, so
		/// a loaded owner is applied even if it is unchanged.
		/// </summary>
		private void InsertDefRights(Guid primaryColumnValue) {
			if (UserConnection.CurrentUser.Id.IsEmpty()) {
				return;
			}
			InsertSelect defRightsInsert = DefRightsInsertForNewRecord;
			if (defRightsInsert != null) {
				DefRightsInsertForNewRecordRecordIdParameter.Value = primaryColumnValue;
				defRightsInsert.Execute();
			}
			SynchronizeOwnerRecordRights(true);
		}

		/// <summary>
		/// Synchronizes the record rights with the entity owner.
		/// </summary>
		private void SynchronizeOwnerRecordRights(bool isNewRecord = false) {
			// Runs only for schemas administered by records that use own record rights and have an
			// owner column. The owner is applied when it changed, or on a new record when it is
			// loaded. Old and new ids come from OldValue and Value, and null is read as
			// Guid.Empty. Admin-unit rights follow under the same schema conditions.
			DBSecurityEngine dbSecurityEngine = UserConnection.DBSecurityEngine;
			bool isOwnRecordRightsUsed = dbSecurityEngine.GetIsEntitySchemaAdministratedByRecords(Schema) &&
				dbSecurityEngine.GetSchemaUseOwnRecordRights(Schema.Name);
			if (!isOwnRecordRightsUsed) {
				return;
			}
			EntitySchemaColumn ownerColumn = Schema.OwnerColumn;
			if (ownerColumn == null || string.IsNullOrEmpty(Schema.Name)) {
				return;
			}
			EntityColumnValue columnValue = ColumnValues.FindByName(ownerColumn.ColumnValueName);
			if (columnValue.IsChanged || isNewRecord && columnValue.IsLoaded) {
				// Converts through ToString, so the stored value may be a Guid or its string form.
				var ownerId = columnValue.Value == null ? Guid.Empty : new Guid(columnValue.Value.ToString());
				var prevOwnerId = columnValue.OldValue == null ? Guid.Empty : new Guid(columnValue.OldValue.ToString());
				dbSecurityEngine.SynchronizeOwnerRecordRights(SchemaName, PrimaryColumnValue, ownerId, prevOwnerId);
			}
			SynchronizeOwnerAdminUnitRecordRights(isNewRecord);
		}

		/// <summary>
		/// Works like owner sync but for the owner admin unit column. Values must be Guid or null
		/// because they are cast directly.
		/// </summary>
		private void SynchronizeOwnerAdminUnitRecordRights(bool isNewRecord) {
			EntitySchemaColumn ownerAdminUnitColumn = Schema.OwnerAdminUnitColumn;
			if (ownerAdminUnitColumn == null) {
				return;
			}
			var columnValue = ColumnValues.FindByName(ownerAdminUnitColumn.ColumnValueName);
			if (columnValue == null) {
				return;
			}
			if ((columnValue.IsChanged || isNewRecord && columnValue.IsLoaded)) {
				var ownerAdminUnitId = columnValue.Value == null ? Guid.Empty : (Guid)columnValue.Value;
				var previousOwnerAdminUnitId = columnValue.OldValue == null ? Guid.Empty : (Guid)columnValue.OldValue;
				UserConnection.DBSecurityEngine.SynchronizeOwnerAdminUnitRecordRights(SchemaName, PrimaryColumnValue, ownerAdminUnitId, previousOwnerAdminUnitId);
			}
		}

		/// <summary>
		/// Builds a one-row select for one lookup: a constant with the display column value name,
		/// aliased DisplayValueName, and the referenced record's text, aliased DisplayValue. The
		/// text is NULL when the reference schema has no primary display column or it is
		/// unreadable. For localizable columns a join on the user's culture supplies the text,
		/// falling back to the base table. Read record rights are ANDed in.
		/// </summary>
		private Select CreateLookupDisplayValuesSelect(DBSecurityEngine securityEngine, EntitySchemaColumn schemaColumn,
				Guid value, EntitySchema referenceSchema)
		{
			var referenceSchemaName = referenceSchema.Name;
			var select = new Select(UserConnection);
			select.Column(Column.Parameter(schemaColumn.DisplayColumnValueName)).As("DisplayValueName");
			bool isLocalizable = CanUseLocalization && referenceSchema.PrimaryDisplayColumn != null &&
				referenceSchema.PrimaryDisplayColumn.IsLocalizable;
			if (referenceSchema.PrimaryDisplayColumn != null && securityEngine.GetIsEntitySchemaColumnReadingAllowed(
					referenceSchema.Name, referenceSchema.PrimaryDisplayColumn.Name)) {
				string primaryDisplayColumn = referenceSchema.PrimaryDisplayColumn.Name;
				if (isLocalizable) {
					select.Column(Func.IsNull(Column.SourceColumn("Lcz", primaryDisplayColumn),
						Column.SourceColumn(referenceSchemaName, primaryDisplayColumn))).As("DisplayValue");
				} else {
					select.Column(primaryDisplayColumn).As("DisplayValue");
				}
			} else {
				select.Column(Column.Const(null)).As("DisplayValue");
			}
			select.From(referenceSchemaName).As(referenceSchema.Name)
				.AddCondition(referenceSchema.Name, referenceSchema.PrimaryColumn.Name, LogicalOperation.And)
				.IsEqual(Column.Parameter(value));
			if (isLocalizable) {
				EntitySchema localizationSchema = referenceSchema.GetLocalizationSchema();
				select.LeftOuterJoin(localizationSchema.Name).As("Lcz").On("Lcz", "RecordId")
					.IsEqual(referenceSchema.Name, referenceSchema.PrimaryColumn.Name).And("Lcz", "SysCultureId")
					.IsEqual(Column.Parameter(LocalizationCultureId));
			}
			if (securityEngine.GetIsEntitySchemaAdministratedByRecords(referenceSchema.Name)) {
				var condition = UserConnection.GetReadRecordRightConditions(typeof(Select).Name,	referenceSchema, referenceSchema.Name);
				if (condition != null) {
					select.AddCondition(condition, LogicalOperation.And);
				}
			}
			return select;
		}

		/// <summary>
		/// Leaves loaded values alone; only values that are not loaded receive the schema default.
		/// </summary>
		private void SetDefColumnValue(EntityColumnValue columnValue) {
			if (GetIsColumnValueLoaded(columnValue.Name)) {
				return;
			}
			columnValue.SetDefValue();
		}

		/// <summary>
		/// Collects every required, writable column whose value is not loaded or is null or empty
		/// and that the user may edit. It then throws one exception naming them all. Required
		/// columns the user cannot edit are not reported.
		/// </summary>
		private void ValidateRequiredColumns() {
			Collection<EntitySchemaColumn> schemaColumns = new Collection<EntitySchemaColumn>();
			foreach (EntitySchemaColumn schemaColumn in Schema.Columns) {
				if (schemaColumn.RequirementType != EntitySchemaColumnRequirementType.None && !schemaColumn.IsDBReadOnly) {
					EntityColumnValue entityColumnValue = ColumnValues.GetByName(schemaColumn.ColumnValueName);
					if (!GetIsColumnValueLoaded(schemaColumn) || DataTypeUtilities.ValueIsNullOrEmpty(entityColumnValue.Value)) {
						var dbSecurityEngine = UserConnection.DBSecurityEngine;
						EntitySchemaColumnRightLevel entitySchemaColumnRightLevel = dbSecurityEngine.GetEntitySchemaColumnRightLevel(Schema.Name, schemaColumn.ColumnValueName,
							dbSecurityEngine.GetEntitySchemaOperationsRightLevel(Schema.Name));
						if (entitySchemaColumnRightLevel.Equals(EntitySchemaColumnRightLevel.CanEdit)) {
							schemaColumns.Add(schemaColumn);
						}
					}
				}
			}
			if (schemaColumns.Count > 0) {
				throw new RequiredColumnsEmptyValuesException(schemaColumns);
			}
		}

		/// <summary>
		/// Decides whether SetColumnDefValue overwrites a value. Columns without a default are
		/// never touched, and values that are not loaded always get it. For loaded values,
		/// not-required columns are skipped when DisableSetDefValuesToLoadedNotRequiredColumns is
		/// on. Otherwise the default applies only when the value is the type's default and not the
		/// column default. Both tests use == on object, which compares references of boxed values.
		/// </summary>
		private bool NeedSetColumnDefValue(EntityColumnValue columnValue) {
			var schemaColumn = columnValue.Column;
			if (schemaColumn == null || !schemaColumn.HasDefValue) {
				return false;
			}
			if (!columnValue.IsLoaded) {
				return true;
			}
			if (GlobalAppSettings.DisableSetDefValuesToLoadedNotRequiredColumns &&
				schemaColumn.RequirementType == EntitySchemaColumnRequirementType.None) {
				return false;
			}
			if (columnValue.Value == schemaColumn.DefValue.Value ||
				columnValue.Value != schemaColumn.DataValueType.DefValue) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// When the value is not loaded and UseLazyLoad is on, fetches the whole row by the primary
		/// value, with display values, before returning the column value found earlier.
		/// </summary>
		private EntityColumnValue InternalGetColumnValue(string valueName) {
			EntityColumnValue columnValue = ColumnValues.GetByName(valueName);
			if (!columnValue.IsLoaded && UseLazyLoad) {
				FetchFromDB(ColumnValues.GetByName(this.Schema.PrimaryColumn.ColumnValueName).Value, true);
			}
			return columnValue;
		}

		/// <summary>
		/// Shared write filter: only changed, non-virtual values of columns that are not DB
		/// read-only are written.
		/// </summary>
		private bool IsColumnValueChangeable(EntityColumnValue columnValue) {
			return columnValue.IsChanged && !columnValue.IsVirtual && !columnValue.Column.IsDBReadOnly;
		}

		private void CheckRecordsCountLimit() {
			var schemaName = Schema.Name;
			var schemaNamesWithRecordsLimit = new string[] { "Account", "Contact" };
			var schemaNamesWithoutRecordsLimit = new string[] { "SocialSubscription", "BulkEmailTarget", "SysTranslation", "VwWorkspaceObjects", "ProductSiteParameter"};
			if (schemaNamesWithoutRecordsLimit.Contains(schemaName)) {
				return;
			}
			if (!schemaNamesWithRecordsLimit.Contains(schemaName) && (Schema.IsAutogenerated || UserConnection.SystemEntitySchemaManager.FindItemByName(schemaName) != null)) {
				return;
			}
			int limit = 1000;
			var select = new Select(UserConnection).Column(Func.Count(Column.Asterisk())).From(schemaName);
			int count = select.ExecuteScalar<int>();
			if (count >= limit) {
				throw new LicException(string.Format(new LocalizableString("DorraVex.Core", "LicHelper.Exception.DemoVersionLicenceLimitationException"), schemaName, limit));
			}
		}

		/// <summary>
		/// Copies one column's text in the given culture into the localization entity. It returns
		/// true only when that entity exists, the value is changeable and localizable, the culture
		/// has text, and the set succeeds.
		/// </summary>
		private bool SetColumnLocalization(Entity localizationEntity, EntityColumnValue columnValue,
				CultureInfo culture) {
			if (localizationEntity != null && IsColumnValueChangeable(columnValue) && columnValue.IsLocalizableColumnValue) {
				object objValue;
				bool isCultureValueExists = FetchValueFromColumnValue(columnValue, out objValue, culture);
				if (isCultureValueExists) {
					isCultureValueExists = localizationEntity.SetColumnValue(columnValue.Name, objValue);
				}
				return isCultureValueExists;
			}
			return false;
		}

		/// <summary>
		/// Reads, while the changed columns are still marked, the processes waiting for this change of the record and
		/// the process schemas that start on it; the action returned continues and starts them once it is saved or
		/// deleted.
		/// </summary>
		private Action GetProcessListenersRunner(EntityChangeType changeType) {
			// Returns null for virtual schemas and for change types other than insert, update or
			// delete. Waiting process listeners are read only for updates, while process schemas
			// that start on the change are read for all three.
			if (Schema.IsVirtual || (changeType != EntityChangeType.Inserted && changeType != EntityChangeType.Updated
					&& changeType != EntityChangeType.Deleted)) {
				return null;
			}
			IProcessEngine processEngine = ProcessEngine;
			Collection<ProcessListener> processListeners = changeType == EntityChangeType.Updated
				? processEngine.GetProcessListeners(UserConnection, this, changeType)
				: new Collection<ProcessListener>();
			Collection<ProcessSchemaListener> processSchemaListeners =
				processEngine.GetProcessSchemaListeners(this, changeType);
			if (processListeners.Count == 0 && processSchemaListeners.Count == 0) {
				return null;
			}
			// Listeners are read now, while the changed flags still hold, and acted on later by
			// the returned action. Waiting processes continue first, then schema listeners are
			// refreshed and their processes run.
			return () => {
				processEngine.ContinueExecuting(UserConnection, this, processListeners);
				processEngine.ActualizeProcessSchemaListeners(this, processSchemaListeners);
				processEngine.RunProcesses(UserConnection, this, processSchemaListeners);
			};
		}

		/// <summary>
		/// Returns a null or already-executed process unchanged. Otherwise it registers the process
		/// with the engine and executes it once.
		/// </summary>
		private Process.Process InitializeAndExecuteEmbeddedProcess() {
			var result = InitializeEmbeddedProcess();
			if (result == null || result.IsExecuted) {
				return result;
			}
			UserConnection.ProcessEngine.SetProcess(result);
			result.Execute(UserConnection);
			return result;
		}

		/// <summary>
		/// Empty when performance logging is off; otherwise the schema name and state, for example
		/// Order:Changed for a changed entity of a schema named Order.
		/// </summary>
		private string GetCurrentOperationPerformanceCode(StoringObjectState storingState) {
			if (!PerformanceLogger.IsEnabled) {
				return string.Empty;
			}
			return $"{Schema.Name}:{storingState}";
		}

		/// <summary>
		/// Looks up the primary value by the column name and reports it only when it is loaded,
		/// otherwise null.
		/// </summary>
		private object GetCurrentOperationPerformanceLogData() {
			var primaryColumnValue = ColumnValues.FindByName(Schema.PrimaryColumn.Name);
			return new {
				EntityId = primaryColumnValue != null && primaryColumnValue.IsLoaded ? primaryColumnValue.Value : null
			};
		}

		/// <summary>
		/// Sync wrapper. With isSync true the shared method takes only its synchronous branches
		/// before GetResult returns the outcome.
		/// </summary>
		private bool InternalDelete(object keyValue) {
			return InternalDeleteAsync(keyValue, isSync: true).GetAwaiter().GetResult();
		}

		private Task<bool> InternalDeleteAsync(object keyValue) {
			return InternalDeleteAsync(keyValue, isSync: false);
		}

		/// <summary>
		/// Delete pipeline. It reads process listeners and captures the delete runner, fetches the
		/// dispatcher, and raises Deleting, which can cancel. It then checks delete rights, removes
		/// the row, sets the state and raises Deleted. Processes run only when a row was removed.
		/// Virtual schemas skip the database part and report success.
		/// </summary>
		private async Task<bool> InternalDeleteAsync(object keyValue, bool isSync) {
			var primaryColumnValue = (Guid)keyValue;
			// Listeners are read for the Updated change type and stored in _deleteProcessListeners
			// for DeleteWithCancelProcess.
			_deleteProcessListeners = ProcessEngine.GetProcessListeners(UserConnection, this, primaryColumnValue, 
				EntityChangeType.Updated, false);
			ProcessEngineUtilities.CheckEntityUsedByProcess(this, primaryColumnValue, _deleteProcessListeners);
			Action runProcessListeners = GetProcessListenersRunner(EntityChangeType.Deleted);
			InitEventDispatcher();
			EntityBeforeEventArgs beforeEventArgs = new EntityBeforeEventArgs {
				KeyValue = keyValue
			};
			OnDeleting(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			bool result = true;
			if (!Schema.IsVirtual) {
				var dbSecurityEngine = UserConnection.DBSecurityEngine;
				// Without the schema delete right, the licence check runs first outside demo mode.
				// A SecurityException is thrown whenever that check returns.
				if (UseAdminRights && !dbSecurityEngine.GetIsEntitySchemaDeletingAllowed(Schema.Name)) {
					if (!UserConnection.AppConnection.IsDemoMode) {
						UserConnection.LicHelper.CheckSchemaOperationRight(Schema.Name, SchemaOperationRightLevels.CanDelete);
					}
					throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "Entity.Exception.NoRightFor.Delete"), Schema.Name));
				}
				var schemaName = Schema.Name;
				var primaryColumnName = Schema.GetDBPrimaryColumnName();
				try {
					// Cascaded hierarchy deletes go through a stored procedure when the DB engine
					// cannot cascade them itself. The record-rights schema name is passed only
					// when record rights apply; otherwise it is an empty string.
					if (Schema.HierarchyColumn != null && Schema.HierarchyColumn.IsCascade && !UserConnection.DBEngine.CanDeleteHierarchyCascaded) {
						var recordRightSchema = (EntitySchema)null;
						if (UseAdminRights && dbSecurityEngine.GetIsEntitySchemaAdministratedByRecords(Schema.Name)) {
							recordRightSchema = dbSecurityEngine.GetRecordRightsSchema(Schema);
						}
						var recordRightSchemaName = recordRightSchema == null ? string.Empty : recordRightSchema.Name;
						StoredProcedure deleteHierarchyRecordProc = (StoredProcedure)new StoredProcedure(UserConnection, "tsp_DeleteHierarchyRecord")
							.WithParameter("EntitySchemaName", schemaName)
							.WithParameter("PrimaryColumnName", Schema.GetPrimaryColumnName())
							.WithParameter("PrimaryColumnValue", keyValue)
							.WithParameter("HierarchyColumnName", Schema.HierarchyColumn.ColumnValueName)
							.WithParameter("RecordRightSchemaName", recordRightSchemaName)
							.WithParameter("SysAdminUnitId", UserConnection.CurrentUser.Id)
							.WithParameter("OperationColumnValue", 1);
						deleteHierarchyRecordProc.PackageName = UserConnection.DBEngine.SystemPackageName;
						using (var dbExecutor = UserConnection.EnsureDBConnection()) {
							dbExecutor.StartTransaction();
							try {
								// The change type is set and the change tracked against the parent
								// schema before the procedure runs, inside the transaction. The
								// result is true only when the procedure returns 1.
								ChangeType = EntityChangeType.Deleted;
								TrackChangeInDB(Schema.ParentSchema);
								result = deleteHierarchyRecordProc.Execute(dbExecutor) == 1;
								dbExecutor.CommitTransaction();
							} catch (Exception ex) {
								dbExecutor.RollbackTransaction();
								EntityErrorEventArgs errorEventArgs = new EntityErrorEventArgs {
									KeyValue = primaryColumnValue,
									Exception = ex
								};
								OnDeleteFailed(errorEventArgs);
								throw;
							}
						}
					} else {
						// The record-level delete right is checked only on this non-hierarchy
						// path.
						if (UseAdminRights && !dbSecurityEngine.GetIsEntitySchemaRecordDeletingAllowed(Schema, primaryColumnValue)) {
							if (!UserConnection.AppConnection.IsDemoMode) {
								UserConnection.LicHelper.CheckSchemaOperationRight(Schema.Name, SchemaOperationRightLevels.CanDelete);
							}
							throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "Entity.Exception.NoRightFor.Delete"), Schema.Name));
						}
						var delete = new Delete(UserConnection).From(schemaName);
						// The row lock hint is skipped for views.
						if (!Schema.IsDBView) {
							delete.WithHints(Hints.RowLock);
						}
						// Filters by the database primary column name, with the key passed as a
						// parameter.
						delete = (Delete)delete.AddCondition(primaryColumnName, LogicalOperation.And).IsEqual(Column.Parameter(keyValue));
						result = isSync
							? ExecuteDelete(delete, keyValue)
							: await ExecuteDeleteAsync(delete, keyValue);
					}
					// Marks the entity deleted only when a row was removed. StoringState Deleted
					// also sets ChangeType Deleted and makes later saves throw.
					if (result) {
						StoringState = StoringObjectState.Deleted;
						IsDeletedFromDB = true;
					}
				} catch (DbException ex) {
					throw new DbOperationException(UserConnection.DBEngine.FormatException(ex), ex);
				}
			}
			// Deleted is raised even when no row was removed, but processes run only on success.
			EntityAfterEventArgs afterEventArgs = new EntityAfterEventArgs();
			OnDeleted(afterEventArgs);
			if (result) {
				runProcessListeners?.Invoke();
			}
			return result;
		}

		private bool InternalSave(bool validateRequired, bool setColumnDefValue) {
			return InternalSaveAsync(validateRequired, setColumnDefValue, isSync: true).GetAwaiter().GetResult();
		}

		private Task<bool> InternalSaveAsync(bool validateRequired, bool setColumnDefValue) {
			return InternalSaveAsync(validateRequired, setColumnDefValue, isSync: false);
		}

		/// <summary>
		/// Save pipeline. In demo mode past its due date the row-count limit is checked first, and
		/// a deleted entity cannot be saved. Saving is raised before the NotChanged check, so
		/// handlers also see saves that write nothing; cancelling returns false. Required columns
		/// are validated, an empty or unloaded key gets its default, and the row is inserted or
		/// updated according to StoringState.
		/// </summary>
		private async Task<bool> InternalSaveAsync(bool validateRequired, bool setColumnDefValue, bool isSync) {
			if (UserConnection.AppConnection.IsDemoMode && DateTime.UtcNow > GlobalAppSettings.DemoModeWithoutRestrictionsDueDate) {
				CheckRecordsCountLimit();
			}
			if (StoringState == StoringObjectState.Deleted) {
				throw new InvalidObjectStateException(string.Format(
					new LocalizableString("DorraVex.Core", "Entity.Exception.CantSaveDeletedObject"), Schema.Name,
					PrimaryDisplayColumnValue));
			}
			InitEventDispatcher();
			EntityBeforeEventArgs beforeEventArgs = new EntityBeforeEventArgs { IsValidationEnabled = validateRequired };
			OnSaving(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			if (StoringState == StoringObjectState.NotChanged) {
				return true;
			}
			IsDeletedFromDB = false;
			if (validateRequired) {
				ValidateRequiredColumns();
			}
			// Example: a new entity whose Id was never set gets the primary column's default
			// before the insert.
			EntityColumnValue primaryColumnValue = ColumnValues.GetByName(Schema.PrimaryColumn.ColumnValueName);
			if (!primaryColumnValue.IsLoaded || PrimaryColumnValue.IsEmpty()) {
				primaryColumnValue.SetDefValue();
			}
			bool result = true;
			// Captured before the write, because StoringState, and ChangeType with it, is reset
			// after a successful save.
			EntityChangeType changeType = ChangeType;
			if (!Schema.IsVirtual) {
				try {
					IsInternalSave = true;
					switch (StoringState) {
						case StoringObjectState.New:
							// Defaults are applied only to inserts.
							if (setColumnDefValue) {
								SetColumnDefValue();
							}
							result = isSync
								? InsertToDB(false, validateRequired)
								: await InsertToDBAsync(false, validateRequired);
							break;
						case StoringObjectState.Changed:
							result = isSync
								? UpdateInDB(validateRequired)
								: await UpdateInDBAsync(validateRequired);
							break;
					}
				} catch (Exception ex) {
					EntitySaveErrorEventArgs errorEventArgs = new EntitySaveErrorEventArgs { Exception = ex };
					OnSaveError(errorEventArgs);
					if (!errorEventArgs.IsHandled) {
						_log.Error(EntityUtilities.GetDebugInfo(this), ex);
						throw;
					}
				} finally {
					IsInternalSave = false;
				}
			}
			if (result) {
				// The order matters. Changed values are copied and process listeners read while
				// the IsChanged flags still hold; then old values are reset and the state set to
				// NotChanged; then Saved is raised and processes run.
				EntityColumnValueCollection modifiedColumnValues = GetCopiedModifiedColumnValues();
				EntityAfterEventArgs afterEventArgs = new EntityAfterEventArgs {
					PrimaryColumnValue = PrimaryColumnValue,
					ModifiedColumnValues = modifiedColumnValues
				};
				Action runProcessListeners = GetProcessListenersRunner(changeType);
				ResetOldColumnValues();
				StoringState = StoringObjectState.NotChanged;
				_isLoadStateActualized = false;
				OnSaved(afterEventArgs);
				runProcessListeners?.Invoke();
			}
			return result;
		}

		/// <summary>
		/// Registers the record only when the connection has data isolation enabled.
		/// </summary>
		private void RegisterDataForIsolationMode(string schemaName, Guid primaryColumnValue) {
			if (!UserConnection.IsDataIsolationEnabled) {
				return;
			}
			DataIsolationHelper.RegisterIsolatedSchemaRecord(UserConnection, schemaName, primaryColumnValue);
		}

		/// <summary>
		/// Copies each changed value into a new collection, so the Saved event still has them after
		/// ResetOldColumnValues.
		/// </summary>
		private EntityColumnValueCollection GetCopiedModifiedColumnValues() {
			EntityColumnValueCollection modifiedColumnValues = new EntityColumnValueCollection(UserConnection);
			foreach (EntityColumnValue columnValue in GetChangedColumnValues()) {
				modifiedColumnValues.Add(new EntityColumnValue(columnValue, true));
			}
			return modifiedColumnValues;
		}

		private void InitEventDispatcher() {
			EventDispatcher = EntityEventDispatcherFactory.GetDispatcherInstance(Schema);
		}

		/// <summary>
		/// Builds the select for the requested columns with column and read rights applied, and
		/// adds one condition per entry: equality for non-null values, IS NULL for null ones. It
		/// optionally clears current values and then loads the single expected row.
		/// </summary>
		private bool InternalFetchFromDB(IEnumerable<EntitySchemaColumn> columnsToFetch,
				IDictionary<EntitySchemaColumn, object> conditions, bool useDisplayValues,
				bool performValuesCleanup) {
			EntitySchemaColumnMap columnNameMap;
			var select = Schema.CreateSelect(UserConnection, columnsToFetch, useDisplayValues, out columnNameMap,
				UseAdminRights, FetchLocalizationCultureId);
			// Special case: a settings lookup by Name alone filters on the localization alias by
			// fetch culture and name. It then loads directly, skipping the generic conditions and
			// the value cleanup.
			if (SchemaName == "SysSettings" && conditions.Count == 1 && conditions.First().Key.ColumnValueName == "Name") {
				select = select.Where("SysSettingsLcz", "SysCultureId").IsLike(new QueryParameter(FetchLocalizationCultureId))
					.And("SysSettingsLcz", "Name").IsLike(new QueryParameter(conditions.First().Value)) as Select;
				return Load(select, columnNameMap);
			}
			foreach (KeyValuePair<EntitySchemaColumn, object> condition in conditions) {
				EntitySchemaColumn columnCondition = condition.Key;
				string schemaName = Schema.Name;
				if (condition.Value != null) {
					QueryUtilities.AddDBEngineCompatibleIsEqualCondition(select, Schema, columnCondition, 
						condition.Value, LocalizationCultureId, LogicalOperation.And);
				} else {
					select.AddCondition(schemaName, columnCondition.ColumnValueName,
						LogicalOperation.And).IsNull();
				}
			}
			// Values are cleared only for full fetches and only when equality checks are on.
			// LoadColumnValues passes false so values it did not fetch are kept.
			if (performValuesCleanup && GlobalAppSettings.UseEntitySetColumnValueEqualityCheck) {
				ColumnValues.ClearValues();
			}
			return Load(select, columnNameMap);
		}

		/// <summary>
		/// Finds a lookup value by the schema column name: the loaded column value whose name is
		/// that column's value name. Returns null when there is none.
		/// </summary>
		private object GetLookupColumnValue(string key) {
			var lookupValue = ColumnValues.FirstOrDefault(columnValue =>
					columnValue.Column.Name == key && columnValue.Column.ColumnValueName == columnValue.Name && columnValue.IsLoaded)?.Value;
			return lookupValue;
		}

		/// <summary>
		/// When UseAdminRights is on and the schema cannot be read, sets every value to null and
		/// returns true. Callers then return true without querying, so a fetch or existence check
		/// reports success with null data.
		/// </summary>
		private bool ClearValuesWhenNotEnoughRights() {
			if (UseAdminRights && !UserConnection.DBSecurityEngine.GetIsEntitySchemaReadingAllowed(Schema.Name)) {
				foreach (var columnValue in ColumnValues) {
					columnValue.Value = null;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The licence check runs only outside demo mode.
		/// </summary>
		private void ThrowLicExceptionIfNeeded(SchemaOperationRightLevels operationRightLevels) {
			if (!UserConnection.AppConnection.IsDemoMode) {
				UserConnection.LicHelper.CheckSchemaOperationRight(Schema.Name, operationRightLevels);
			}
		}

		/// <summary>
		/// Runs the licence check, logs schema and user plus the stack when extended rights logging
		/// is on, then always throws.
		/// </summary>
		private void ThrowInsertingException() {
			ThrowLicExceptionIfNeeded(SchemaOperationRightLevels.CanAppend);
			if (GlobalAppSettings.UseExtendedEntitySavingRightsLog) {
				var dbSecurityEngineUser = UserConnection.DBSecurityEngine.UserConnection.CurrentUser;
				_log.Error($"ShemaName: {Schema.Name}, DBSecurityEngineUser: {dbSecurityEngineUser.Name} {dbSecurityEngineUser.Id}");
				_log.Error(Environment.StackTrace);
			}
			throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "Entity.Exception.NoRightFor.Insert"), Schema.Name));
		}

		/// <summary>
		/// A recordRightLevel of -1 means only the schema-level check failed, so the record line is
		/// not logged.
		/// </summary>
		private void ThrowUpdatingException(bool isOperationEditingAllowed, int recordRightLevel) {
			ThrowLicExceptionIfNeeded(SchemaOperationRightLevels.CanEdit);
			if (GlobalAppSettings.UseExtendedEntitySavingRightsLog) {
				SysUserInfo dbSecurityEngineUser = UserConnection.DBSecurityEngine.UserConnection.CurrentUser;
				_log.Error($"ShemaName: {Schema.Name}, GetIsEntitySchemaEditingAllowed: {isOperationEditingAllowed}, DBSecurityEngineUser: {dbSecurityEngineUser.Name} {dbSecurityEngineUser.Id}");
				if (recordRightLevel > -1) {
					_log.Error($"RecordId: {PrimaryColumnValue}, GetEntitySchemaRecordRightLevel: {recordRightLevel}, CurrentUser: {UserConnection.CurrentUser.Name} {UserConnection.CurrentUser.Id}");
				}
				_log.Error(Environment.StackTrace);
			}
			throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core", "Entity.Exception.NoRightFor.Update"), Schema.Name));
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Wraps the delete in a performance scope named after the schema and the Deleted state.
		/// </summary>
		private async Task<bool> DeleteAsync(object keyValue, bool isSync) {
			using (PerformanceLogger.Start(GetCurrentOperationPerformanceCode(StoringObjectState.Deleted),
					GetCurrentOperationPerformanceLogData)) {
				return isSync
					? InternalDelete(keyValue)
					: await InternalDeleteAsync(keyValue);
			}
		}
		
		/// <summary>
		/// Deletes the current record by its primary value only for a non-virtual schema in Deleted
		/// or NotChanged state; other states and virtual schemas return false. If this object
		/// already removed the row, it throws EntityAlreadyDeletedException with the key in braces
		/// format.
		/// </summary>
		private async Task<bool> DeleteAsync(bool isSync) {
			if (!Schema.IsVirtual && (StoringState == StoringObjectState.Deleted || StoringState == StoringObjectState.NotChanged)) {
				if (IsDeletedFromDB) {
					throw new EntityAlreadyDeletedException(
						string.Format(new LocalizableString("DorraVex.Core", "Entity.Exception.EntityAlreadyDeleted"), Schema.Caption,
							(Schema.PrimaryColumn != null ? PrimaryColumnValue : Guid.Empty).ToString("B")));
				}
				return isSync
					? Delete(PrimaryColumnValue)
					: await DeleteAsync(PrimaryColumnValue);
			}
			return false;
		}

		/// <summary>
		/// Only the dispatcher receives delete failures, and the flag prevents re-entry.
		/// </summary>
		protected virtual void OnDeleteFailed(EntityErrorEventArgs e) {
			if (_isInDeleteFailed) {
				return;
			}
			_isInDeleteFailed = true;
			try {
				EventDispatcher.OnDeleteFailed(this, e);
			} finally {
				_isInDeleteFailed = false;
			}
		}

		protected virtual bool ExecuteUpdate(Update update) {
			return ExecuteUpdateAsync(update, isSync: true).GetAwaiter().GetResult();
		}

		protected virtual Task<bool> ExecuteUpdateAsync(Update update) {
			return ExecuteUpdateAsync(update, isSync: false);
		}

		/// <summary>
		/// Executes only when the update has columns, and an update with none counts as success.
		/// Otherwise true means at least one row changed.
		/// </summary>
		private async Task<bool> ExecuteUpdateAsync(Update update, bool isSync) {
			var result = true;
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				if (update.ColumnValues.Count > 0) {
					result = isSync 
						? update.Execute(dbExecutor) != 0
						: await update.ExecuteAsync(dbExecutor) != 0;
				}
			}
			return result;
		}

		protected virtual bool ExecuteDelete(Delete delete, object keyValue) {
			return ExecuteDeleteAsync(delete, keyValue, isSync: true).GetAwaiter().GetResult();
		}

		protected virtual Task<bool> ExecuteDeleteAsync(Delete delete, object keyValue) {
			return ExecuteDeleteAsync(delete, keyValue, isSync: false);
		}

		/// <summary>
		/// Runs the delete in a transaction. When the primary value is not loaded it is set from
		/// keyValue, so TrackChangeInDB can read it, and the change is tracked before the row is
		/// removed. On any error it rolls back, runs failure handlers and rethrows; keyValue must
		/// be a Guid for the error arguments.
		/// </summary>
		private async Task<bool> ExecuteDeleteAsync(Delete delete, object keyValue, bool isSync) {
			bool result;
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				dbExecutor.StartTransaction();
				try {
					ChangeType = EntityChangeType.Deleted;
					var primaryColumnName = Schema.GetPrimaryColumnName();
					if (!ColumnValues.GetByName(primaryColumnName).IsLoaded) {
						SetColumnValue(primaryColumnName, keyValue);
					}
					TrackChangeInDB(Schema);
					result = isSync
						? delete.Execute(dbExecutor) != 0
						: await delete.ExecuteAsync(dbExecutor) != 0;
					dbExecutor.CommitTransaction();
				} catch (Exception ex) {
					_log.Error(ex);
					dbExecutor.RollbackTransaction();
					var errorEventArgs = new EntityErrorEventArgs { KeyValue = (Guid)keyValue, Exception = ex };
					OnDeleteFailed(errorEventArgs);
					throw;
				}
			}
			return result;
		}

		/// <summary>
		/// Reads one row through the map. No row gives false and a second row throws, so the
		/// conditions must match at most one record.
		/// </summary>
		protected virtual bool Load(Select select, IDictionary<string, string> columnMap) {
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					if (!dataReader.Read()) {
						return false;
					}
					var read = Load(dataReader, columnMap);
					if (dataReader.Read()) {
						throw new DublicateDataException(Schema.Name);
					}
					return read;
				}
			}
		}

		/// <summary>
		/// Performs the entity initialization.
		/// </summary>
		protected virtual void InitializeThrowEvents() {
		}

		/// <summary>
		/// The default returns null, so Process stays null unless a derived type supplies one.
		/// </summary>
		protected virtual Process.Process InitializeEmbeddedProcess() {
			return null;
		}

		/// <summary>
		/// Initializes column-specific default values.
		/// </summary>
		protected virtual void SetColumnDefValue() {
			// Applies defaults to every value that NeedSetColumnDefValue selects.
			// InternalSaveAsync calls this only for new records and only when setColumnDefValue is
			// true.
			foreach (EntityColumnValue columnValue in ColumnValues) {
				if (NeedSetColumnDefValue(columnValue)) {
					columnValue.SetDefValue();
				}
			}
		}

		/// <summary>
		/// Loads the localization row for this record and culture with rights checks off. When none
		/// exists, it returns a new entity with RecordId and SysCultureId set, so a save inserts
		/// it. Returns null when the schema has no localization schema.
		/// </summary>
		protected virtual Entity GetLocalizationEntity(Guid cultureId) {
			EntitySchema localizationSchema = Schema.GetLocalizationSchema();
			if (localizationSchema == null) {
				return null;
			}
			Entity localizationEntity = localizationSchema.CreateEntity(UserConnection);
			localizationEntity.UseAdminRights = false;
			Dictionary<string, object> conditions = new Dictionary<string, object> {
				{ "Record", PrimaryColumnValue }, { "SysCulture", cultureId }
			};
			if (!localizationEntity.FetchFromDB(conditions, false)) {
				localizationEntity.SetColumnValue("RecordId", PrimaryColumnValue);
				localizationEntity.SetColumnValue("SysCultureId", cultureId);
			}
			return localizationEntity;
		}

		/// <summary>
		/// Maps culture id to culture name for all application cultures, rebuilt on every call.
		/// </summary>
		protected virtual Dictionary<Guid, string> GetSysCultures() {
			var provider = new DorraVex.Core.Culture.AppCultureProvider(UserConnection);
			var syscultures = provider.GetAllCultures().ToDictionary(appCultureInfo => appCultureInfo.Id, appCultureInfo => appCultureInfo.CultureInfo.Name);
			return syscultures;
		}

		/// <summary>
		/// Change entity column value using <see paramref="value"/> and column validation. Set <see cref="StoringState"/> to
		/// changed when the entity was not changed.
		/// </summary>
		/// <param name="columnValue">Entity column for setting value.</param>
		/// <param name="value">Column value.</param>
		/// <returns><b>true</b> in case when column value successfully changed, otherwise <b>false</b>.</returns>
		protected bool SetColumnValue(EntityColumnValue columnValue, object value) {
			// With equality checks on and the entity not New, an equal value returns false with no
			// events and no state change. The first real change moves NotChanged to Changed.
			if (GlobalAppSettings.UseEntitySetColumnValueEqualityCheck
					&& StoringState != StoringObjectState.New && columnValue.IsValueEquals(value)
					) {
				return false;
			}
			// A LocalizableString argument is unwrapped, so handlers and Value see its plain text.
			var localizableValue = value as LocalizableString;
			value = localizableValue == null ? value : localizableValue.Value;
			var beforeEventArgs = new EntityColumnBeforeEventArgs() { ColumnValueName = columnValue.Name,
					ColumnValue = value
			};
			OnColumnValueChanging(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			columnValue.Value = beforeEventArgs.ColumnValue;
			if (StoringState == StoringObjectState.NotChanged) {
				StoringState = StoringObjectState.Changed;
			}
			var afterEventArgs = new EntityColumnAfterEventArgs { ColumnValueName = columnValue.Name };
			// For localizable columns a plain string is wrapped as text in LocalizationCulture.
			// The localizable form is built from the argument, not from a value a handler put in
			// its place. Any other value clears LocalizableValue to null.
			if (columnValue.Column != null && columnValue.Column.IsLocalizable) {
				var stringValue = value as string;
				if (localizableValue == null && stringValue != null) {
					localizableValue = new LocalizableString();
					localizableValue.SetCultureValue(LocalizationCulture, stringValue);
				}
				columnValue.LocalizableValue = localizableValue;
			}
			OnColumnValueChanged(afterEventArgs);
			return true;
		}

		/// <summary>
		/// Same flow as SetColumnValue, but for raw bytes; the equality shortcut compares the
		/// stored bytes.
		/// </summary>
		protected bool SetBytesValue(EntityColumnValue columnValue, byte[] value) {
			if (GlobalAppSettings.UseEntitySetColumnValueEqualityCheck
					&& StoringState != StoringObjectState.New && columnValue.IsStreamBytesEquals(value)
					) {
				return false;
			}
			var beforeEventArgs = new EntityColumnBeforeEventArgs() { ColumnValueName = columnValue.Name,
					ColumnValue = value
			};
			OnColumnValueChanging(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			columnValue.StreamBytes = value;
			if (StoringState == StoringObjectState.NotChanged) {
				StoringState = StoringObjectState.Changed;
			}
			var afterEventArgs = new EntityColumnAfterEventArgs() { ColumnValueName = columnValue.Name };
			OnColumnValueChanged(afterEventArgs);
			return true;
		}

		/// <summary>
		/// Reads the whole stream into bytes and rewinds it, so handlers get the stream from its
		/// start in ColumnStreamValue. The stored bytes are the ones read here, and a null stream
		/// stores null.
		/// </summary>
		protected bool SetStreamValue(EntityColumnValue columnValue, Stream value) {
			byte[] bytes = value != null ? StreamUtilities.GetAllBytes(value) : null;
			if (value != null) {
				value.Seek(0, SeekOrigin.Begin);
			}
			if (GlobalAppSettings.UseEntitySetColumnValueEqualityCheck &&
				StoringState != StoringObjectState.New &&
				columnValue.IsStreamBytesEquals(bytes)) {
				return false;
			}
			var beforeEventArgs = new EntityColumnBeforeEventArgs {
				ColumnValueName = columnValue.Name,
				ColumnStreamValue = value
			};
			OnColumnValueChanging(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			columnValue.StreamBytes = bytes;
			if (StoringState == StoringObjectState.NotChanged) {
				StoringState = StoringObjectState.Changed;
			}
			var afterEventArgs = new EntityColumnAfterEventArgs { ColumnValueName = columnValue.Name };
			OnColumnValueChanged(afterEventArgs);
			return true;
		}

		/// <summary>
		/// Sets a lookup value and its display text together with one event pair. The equality
		/// shortcut applies only when both are unchanged.
		/// </summary>
		protected bool SetColumnBothValues(EntityColumnValue columnValue, object value, 
				EntityColumnValue displayColumnValue, string displayValue) {
			if (GlobalAppSettings.UseEntitySetColumnValueEqualityCheck
					&& StoringState != StoringObjectState.New
					&& columnValue.IsValueEquals(value) && displayColumnValue.IsValueEquals(displayValue)) {
				return false;
			}
			var beforeEventArgs = new EntityColumnBeforeEventArgs { ColumnValueName = columnValue.Name,
					ColumnValue = value, DisplayColumnValueName = displayColumnValue.Name,
					DisplayColumnValue = displayValue
			};
			OnColumnValueChanging(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			columnValue.Value = beforeEventArgs.ColumnValue;
			displayColumnValue.Value = beforeEventArgs.DisplayColumnValue;
			if (StoringState == StoringObjectState.NotChanged) {
				StoringState = StoringObjectState.Changed;
			}
			var afterEventArgs = new EntityColumnAfterEventArgs { ColumnValueName = columnValue.Name,
					DisplayColumnValueName = displayColumnValue.Name };
			OnColumnValueChanged(afterEventArgs);
			return true;
		}

		/// <summary>
		/// For each changed lookup column, clears its display text and then adds a display-value
		/// select for readable reference schemas, joining them by Union into one query. Returns
		/// null when no column qualifies.
		/// </summary>
		protected Select CreateLookupDisplayValuesSelect(IEnumerable<EntitySchemaColumn> columns) {
			var dbSecurityEngine = UserConnection.DBSecurityEngine;
			Select resultSelect = null;
			foreach (EntitySchemaColumn schemaColumn in columns) {
				if (schemaColumn.IsLookupType && ColumnValues.GetByName(schemaColumn.ColumnValueName).IsChanged) {
					Guid value = GetTypedColumnValue<Guid>(schemaColumn.ColumnValueName);
					// The display text is cleared first, so it stays empty when the reference
					// schema cannot be read. The clear goes through SetColumnValue, so it also
					// counts as a change.
					SetColumnValue(schemaColumn.DisplayColumnValueName, string.Empty);
					EntitySchema referenceSchema = schemaColumn.ReferenceSchema;
					if (dbSecurityEngine.GetIsEntitySchemaReadingAllowed(referenceSchema.Name)) {
						var select = CreateLookupDisplayValuesSelect(dbSecurityEngine, schemaColumn, value,
							referenceSchema);
						if (resultSelect == null) {
							resultSelect = select;
						} else {
							resultSelect.Union(select);
						}
					}
				}
			}
			return resultSelect;
		}

		/// <summary>
		/// Each result row names a display column value and its text. Example: a row with OwnerName
		/// and Sales loads Sales into the value named OwnerName. A null select does nothing.
		/// </summary>
		protected void LoadLookupDisplayValues(Select select) {
			if (select == null) {
				return;
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						LoadColumnValue(dataReader["DisplayValueName"].ToString(), dataReader["DisplayValue"]);
					}
					dataReader.Close();
				}
			}
		}

		/// <summary>
		/// Puts the event arguments into the embedded process context, throws the named event
		/// there, and returns the process result. Reading Process creates and runs the process on
		/// first use.
		/// </summary>
		protected object ThrowEvent(string message, EventArgs eventArgs) {
			Process.InternalContext.ThrowEventArgs = eventArgs;
			Process.ThrowEvent(Process.InternalContext, message);
			return Process.Result;
		}
		#endregion

		#region Methods: Internal

		/// <summary>
		/// Writes per-culture text for changed localizable values, and skips when nothing changed
		/// or the schema is not General. For each application culture a localization entity is
		/// loaded or created and every value with text in that culture is copied. The entity is
		/// saved when at least one value was copied. Nothing is written when no default culture id
		/// is set.
		/// </summary>
		internal void SaveLocalization() {
			if (ChangeType == EntityChangeType.None || Schema.Kind != EntitySchemaKind.General) {
				return;
			}
			EntityColumnValue[] localizableColumnValues = ColumnValues.Where(columnValue =>
					IsColumnValueChangeable(columnValue) && columnValue.IsLocalizableColumnValue).ToArray();
			if (!localizableColumnValues.Any()) {
				return;
			}
			IEnumerable<AppCultureInfo> cultures = AppCultureProvider.GetAllCultures();
			Guid defCultureId = GeneralResourceStorage.DefCultureId;
			foreach (AppCultureInfo appCultureInfo in cultures) {
				Guid cultureId = appCultureInfo.Id;
				if (defCultureId.IsNotEmpty()) {
					Entity localizationEntity = GetLocalizationEntity(cultureId);
					bool isCultureValueExists = false;
					foreach (EntityColumnValue columnValue in localizableColumnValues) {
						isCultureValueExists |= SetColumnLocalization(localizationEntity,
							columnValue, appCultureInfo.CultureInfo);
					}
					if (isCultureValueExists) {
						localizationEntity.Save(true, true);
					}
				}
			}
		}

		/// <summary>
		/// Fetches the given columns for the current primary value without clearing other values.
		/// Example: a New entity with Id set whose row is found and has no other change becomes
		/// NotChanged; if the row is missing it stays New. A Changed entity becomes NotChanged only
		/// if no value is still changed. Any other state is restored, undoing the NotChanged that
		/// Load sets.
		/// </summary>
		internal virtual bool LoadColumnValues(params EntitySchemaColumn[] columns) {
			if (ClearValuesWhenNotEnoughRights()) {
				return true;
			}
			var conditions = new Dictionary<EntitySchemaColumn, object> { { Schema.PrimaryColumn,
					PrimaryColumnValue } };
			StoringObjectState storingState = StoringState;
			bool result = InternalFetchFromDB(columns, conditions, false, false);
			if (result) {
				// The caller set the primary value, so after a successful fetch it is no longer
				// counted as a change.
				ColumnValues.GetByName(Schema.PrimaryColumn.ColumnValueName).IsChanged = false;
			}
			bool isNewToNewWithChanges = storingState == StoringObjectState.New && result;
			bool isChangedToChanged = storingState == StoringObjectState.Changed;
			if (isNewToNewWithChanges || isChangedToChanged) {
				StoringState = (ColumnValues.Any(columnValue => columnValue.IsChanged))
					? StoringObjectState.Changed
					: StoringObjectState.NotChanged;
			} else {
				StoringState = storingState;
			}
			return result;
		}

		/// <summary>
		/// Internal async entry points forward to the shared private methods with isSync false.
		/// </summary>
		internal virtual Task<bool> UpdateInDBAsync(bool validateRequired = true) => 
			UpdateInDBAsync(false, validateRequired);

		internal Task<bool> SaveAsync(bool validateRequired = true, bool setColumnDefValue = true) =>
			SaveAsync(false, validateRequired, setColumnDefValue);

		internal virtual Task<bool> InsertToDBAsync(bool skipLookupColumnValues = false,
			bool validateRequired = true) => InsertToDBAsync(false, skipLookupColumnValues, validateRequired);

		internal virtual Task<bool> DeleteAsync(object keyValue) {
			return DeleteAsync(keyValue, false);
		}

		internal virtual Task<bool> DeleteAsync() {
			return DeleteAsync(false);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes with XML conversion of values enabled.
		/// </summary>
		public static void Write(DataWriter dataWriter, Entity entity, string propertyName = "Entity") {
			Write(dataWriter, entity, propertyName, true);
		}

		public static void Write(DataWriter dataWriter, Entity entity, string propertyName,
				bool couldConvertForXml) {
			Write(dataWriter, entity, propertyName, couldConvertForXml, WriteData);
		}

		/// <summary>
		/// Reads the layout written by Write. It enters the object, reads the schema UId, creates
		/// an entity of that schema through the schema, then advances and reads the column values.
		/// </summary>
		public static Entity Read(UserConnection userConnection, DataReader dataReader) {
			dataReader.Read();
			dataReader.ReadInto();
			var schemaUId = dataReader.GetGuidValue();
			var schemaManager = userConnection.EntitySchemaManager;
			var schema = schemaManager.GetInstanceByUId(schemaUId);
			var result = schema.CreateEntity(userConnection);
			dataReader.Read();
			result.ReadData(dataReader);
			return result;
		}

		/// <summary>
		/// Serializes under the default property name, Entity.
		/// </summary>
		public static string SerializeToJson(Entity entity) {
			var stringWriter = new StringWriter();
			var jsonSettings = new JsonDataWriterSettings();
			using (var writer = new JsonDataWriter(jsonSettings, stringWriter)) {
				Write(writer, entity);
			}
			return stringWriter.ToString();
		}

		/// <summary>
		/// Throws for a null connection and returns null for null or empty JSON.
		/// </summary>
		public static Entity DeserializeFromJson(UserConnection userConnection, string jsonValue) {
			if (userConnection == null) {
				throw new ArgumentNullException("userConnection");
			}
			if (string.IsNullOrEmpty(jsonValue)) {
				return null;
			}
			Entity result;
			using (var stringReader = new StringReader(jsonValue)) {
				using (var reader = new JsonDataReader(stringReader)) {
					result = Read(userConnection, reader);
				}
			}
			return result;
		}

		#endregion

		#region Methods: Public
		/// <summary>
		/// Returns the display value when it is loaded, otherwise the default type name. An
		/// exception raised while reading is turned into text instead of being thrown.
		/// </summary>
		public override string ToString() {
			try {
				var column = Schema.PrimaryDisplayColumn;
				return column != null && this.GetIsColumnValueLoaded(column) ? this.PrimaryDisplayColumnValue : base.ToString();
			} catch (Exception e) {
				return '[' + base.ToString() + "] ToString() encountered an exception: [" + e.Message + ']';
			}
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// <summary>
		/// Value equality: same schema UId, same number of column values, and the same loaded state
		/// for each name, with values compared only when loaded. Two entities without schemas are
		/// equal. Example: Id loaded and equal in both and Name loaded in neither gives equal, even
		/// if the unloaded values differ.
		/// </summary>
		public override bool Equals(object obj) {
			var entity = obj as Entity;
			if (entity == null) {
				return false;
			}
			if (this.Schema == null && entity.Schema == null) {
				return true;
			}
			if (this.Schema == null ^ entity.Schema == null) {
				return false;
			}
			if (!object.Equals(this.Schema.UId, entity.Schema.UId)) {
				return false;
			}
			if (ColumnValues.Count != entity.ColumnValues.Count) {
				return false;
			}
			foreach (var columnValue1 in ColumnValues) {
				var columnValue2 = entity.ColumnValues.FindByName(columnValue1.Name);
				if (columnValue2 == null) {
					return false;
				}
				if (columnValue1.IsLoaded != columnValue2.IsLoaded) {
					return false;
				}
				if (columnValue1.IsLoaded && !object.Equals(columnValue1.Value, columnValue2.Value)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Does not trigger lazy loading.
		/// </summary>
		public virtual bool GetIsColumnValueLoaded(string valueName) {
			return ColumnValues.GetByName(valueName).IsLoaded;
		}

		/// <summary>
		/// Get value of entity column as <see cref="System.IO.MemoryStream"/> instance.
		/// </summary>
		/// <param name="valueName">Entity column name.</param>
		/// <returns><see cref="System.IO.MemoryStream"/> instance - entity column value as stream.</returns>
		public virtual MemoryStream GetStreamValue(string valueName) {
			// Goes through lazy loading. Returns null when there are no bytes, otherwise a new
			// stream over the stored array.
			byte[] bytes = InternalGetColumnValue(valueName).StreamBytes;
			if(bytes == null) {
				return null;
			}
			return new MemoryStream(bytes);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
				Justification = "Meets the specification")]
		public virtual TResult GetTypedColumnValue<TResult>(string valueName) {
			// Converts the stored Value with DataTypeUtilities after lazy loading when it applies.
			return DataTypeUtilities.ValueAsType<TResult>(InternalGetColumnValue(valueName).Value);
		}

		public bool GetIsColumnValueLoaded(EntitySchemaColumn column) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			return ColumnValues.GetByName(column.ColumnValueName).IsLoaded;
		}

		/// <summary>
		/// Deferred sequence: names are read as it is enumerated.
		/// </summary>
		public IEnumerable<string> GetColumnValueNames() {
			foreach(EntityColumnValue columnValue in ColumnValues) {
				yield return columnValue.Name;
			}
		}

		/// <summary>
		/// Deferred: IsChanged is read during enumeration, so enumerate before ResetOldColumnValues
		/// to see the changes.
		/// </summary>
		public IEnumerable<EntityColumnValue> GetChangedColumnValues() {
			foreach(EntityColumnValue columnValue in ColumnValues) {
				if (columnValue.IsChanged) {
					yield return columnValue;
				}
			}
		}

		/// <summary>
		/// Stream bytes take priority over Value, so binary columns return byte[].
		/// </summary>
		public virtual object GetColumnValue(string valueName) {
			var columnValue = InternalGetColumnValue(valueName);
			return columnValue.StreamBytes ?? columnValue.Value;
		}

		public virtual object GetColumnValue(EntitySchemaColumn column) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			var columnValue = InternalGetColumnValue(column.ColumnValueName);
			return columnValue.StreamBytes ?? columnValue.Value;
		}

		public virtual byte[] GetBytesValue(string valueName) {
			return InternalGetColumnValue(valueName).StreamBytes;
		}

		/// <summary>
		/// Looks up an existing value by name; ForceSetColumnValue also accepts names outside the
		/// schema.
		/// </summary>
		public virtual bool SetColumnValue(string valueName, object value) {
			return SetColumnValue(ColumnValues.GetByName(valueName), value);
		}

		public virtual bool SetColumnValue(EntitySchemaColumn column, object value) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			return SetColumnValue(ColumnValues.GetByName(column.ColumnValueName), value);
		}

		public bool SetStreamValue(string valueName, Stream value) {
			return SetStreamValue(ColumnValues.GetByName(valueName), value);
		}

		public virtual void SetBytesValue(string valueName, byte[] streamBytes) {
			SetBytesValue(ColumnValues.GetByName(valueName), streamBytes);
		}

		public bool SetColumnBothValues(EntitySchemaColumn column, object value, string displayValue) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			return SetColumnBothValues(ColumnValues.GetByName(column.ColumnValueName), value,
					ColumnValues.GetByName(column.DisplayColumnValueName), displayValue);
		}

		public bool SetColumnBothValues(string columnValueName, object value, string displayColumnValueName, string displayValue) {
			if (string.IsNullOrEmpty(columnValueName)) {
				throw new ArgumentNullException("columnValueName");
			}
			if (string.IsNullOrEmpty(displayColumnValueName)) {
				throw new ArgumentNullException("displayColumnValueName");
			}
			return SetColumnBothValues(ColumnValues.GetByName(columnValueName), value, ColumnValues.GetByName(displayColumnValueName), displayValue);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
			Justification = "Meets the specification")]
		public TResult GetTypedColumnValue<TResult>(EntitySchemaColumn column) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			EntityColumnValue columnValue = ColumnValues.GetByName(column.ColumnValueName);
			// Lazy loading here reads the primary value through GetColumnValue, then reads the
			// column value again after the fetch.
			if (!columnValue.IsLoaded && UseLazyLoad) {
				FetchFromDB(GetColumnValue(Schema.PrimaryColumn.ColumnValueName), true);
			}
			return DataTypeUtilities.ValueAsType<TResult>(ColumnValues.GetByName(column.ColumnValueName).Value);
		}

		public object GetColumnOldValue(string valueName) {
			return ColumnValues.GetByName(valueName).OldValue;
		}

		public object GetColumnOldValue(EntitySchemaColumn column) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			return ColumnValues.GetByName(column.ColumnValueName).OldValue;
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
				Justification = "Meets the specification")]
		public TResult GetTypedOldColumnValue<TResult>(string valueName) {
			return DataTypeUtilities.ValueAsType<TResult>(ColumnValues.GetByName(valueName).OldValue);
		}

		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter",
				Justification = "Meets the specification")]
		public TResult GetTypedOldColumnValue<TResult>(EntitySchemaColumn column) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			return DataTypeUtilities.ValueAsType<TResult>(ColumnValues.GetByName(column.ColumnValueName).OldValue);
		}

		/// <summary>
		/// For columns whose display name equals the value name, formats the value through its data
		/// type. For lookups it returns the stored display text.
		/// </summary>
		public string GetColumnDisplayValue(EntitySchemaColumn column) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			if (column.ColumnValueName == column.DisplayColumnValueName) {
				return column.DataValueType.GetColumnDisplayValue(column, ColumnValues.GetByName(column.DisplayColumnValueName).Value);
			}
			return (string)ColumnValues.GetByName(column.DisplayColumnValueName).Value;
		}

		/// <summary>
		/// Set all column values to Not loaded state.
		/// </summary>
		public void ResetColumnValues() {
			// Resets every value to not loaded, marks the entity unchanged and invalidates the
			// load-state cache.
			foreach (EntityColumnValue columnValue in ColumnValues) {
				columnValue.ResetValue();
			}
			StoringState = StoringObjectState.NotChanged;
			_isLoadStateActualized = false;
		}

		/// <summary>
		/// Called after a successful save: resets the tracked old values, marks the entity
		/// NotChanged and invalidates the load-state cache.
		/// </summary>
		public void ResetOldColumnValues() {
			foreach (EntityColumnValue columnValue in ColumnValues) {
				columnValue.ResetOldValue();
			}
			StoringState = StoringObjectState.NotChanged;
			_isLoadStateActualized = false;
		}

		/// <summary>
		/// Checks whether specified column is loaded.
		/// </summary>
		/// <remarks>
		/// 	<para>Since signature for both IsColumnValueLoaded methods are identically please make a logical judgment about what
		/// values is passed - column name or column instance.</para>
		/// </remarks>
		/// <param name="valueName">Column name to check if it was loaded.</param>
		/// <returns><b>true</b> if the column is loaded from database.</returns>
		public bool IsColumnValueLoaded(string valueName) {
			if (string.IsNullOrEmpty(valueName)) {
				throw new ArgumentNullException("valueName");
			}
			return ColumnValues.GetByName(valueName).IsLoaded;
		}

		/// <summary>
		/// Checks whether specified column is loaded.
		/// </summary>
		/// <remarks>
		/// 	<para>Since signature for both IsColumnValueLoaded methods are identically please make a logical judgment about what
		/// values is passed - column name or column instance.</para>
		/// </remarks>
		/// <param name="column">Column instance to check if it was loaded.</param>
		/// <returns><b>true</b> if the column is loaded from database.</returns>
		public bool IsColumnValueLoaded(EntitySchemaColumn column) {
			return GetIsColumnValueLoaded(column);
		}

		/// <summary>
		/// Returns the value of the column; when it is not loaded, reads it from the database by the
		/// primary column value, without changing the entity.
		/// </summary>
		/// <param name="valueName">Name of the column value.</param>
		public TResult GetOrFetchColumnValue<TResult>(string valueName) {
			// Uses a separate entity of the same schema, so this entity's values, state and events
			// are untouched. It fetches only the needed column by the current primary value. If
			// the row is missing, the result comes from that new entity's unloaded column.
			if (IsColumnValueLoaded(valueName)) {
				return GetTypedColumnValue<TResult>(valueName);
			}
			EntitySchemaColumn column = Schema.Columns.GetByColumnValueName(valueName);
			Entity fetchedEntity = Schema.CreateEntity(UserConnection);
			fetchedEntity.PrimaryColumnValue = PrimaryColumnValue;
			fetchedEntity.FetchFromDB(new[] { column.Name }, false);
			return fetchedEntity.GetTypedColumnValue<TResult>(valueName);
		}

		/// <summary>
		/// Returns the value of the column, or <paramref name="defValue"/> when the entity has no
		/// loaded value of it.
		/// </summary>
		/// <param name="valueName">Name of the column value.</param>
		/// <param name="defValue">Value returned when the column value is not loaded.</param>
		public TResult SafeGetColumnValue<TResult>(string valueName, TResult defValue) {
			// Unknown names and values that are not loaded both give defValue; loaded values go
			// through GetTypedColumnValue.
			EntityColumnValue columnValue = ColumnValues.FindByName(valueName);
			return columnValue != null && columnValue.IsLoaded ? GetTypedColumnValue<TResult>(valueName) : defValue;
		}

		/// <summary>
		/// Force-loads the value without events or dotted-path handling and invalidates the
		/// load-state cache.
		/// </summary>
		public void LoadShallowColumnValue(string columnValueName, object value) {
			ColumnValues.ForceLoadColumnValue(columnValueName, value);
			_isLoadStateActualized = false;
		}

		public void LoadShallowColumnValue(EntitySchemaColumn column, object value) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			LoadShallowColumnValue(column.ColumnValueName, value);
		}

		/// <summary>
		/// Loads the reader field straight into the named value and invalidates the load-state
		/// cache.
		/// </summary>
		public void LoadColumnValue(string columnValueName, IDataReader dataReader, int fieldIndex, int binaryPackageSize) {
			ColumnValues.GetByName(columnValueName).LoadValue(dataReader, fieldIndex, binaryPackageSize);
			_isLoadStateActualized = false;
		}

		/// <summary>
		/// Dotted names address columns of lookup entities. Example: A.B.C splits into three parts
		/// with level 2; the loop walks to the lookup entity for A, then to its lookup entity for
		/// B, and loads C there. Undotted names load into this entity with the standard package
		/// size.
		/// </summary>
		public void LoadColumnValue(string columnValueName, IDataReader dataReader, int fieldIndex) {
			if (!columnValueName.Contains(".")) {
				ColumnValues.ForceGetByName(columnValueName).LoadValue(dataReader, fieldIndex, DBExecutor.BinaryPackageSize);
			} else {
				string[] names = columnValueName.Split(new char[] { '.' });
				int level = names.Length - 1;
				Entity entity = this;
				for(int i = 0; i < level; i++) {
					entity = entity.LookupColumnEntities.GetEntity(names[i]);
				}
				entity.LoadColumnValue(names[level], dataReader, fieldIndex, DBExecutor.BinaryPackageSize);
			}
		}

		/// <summary>
		/// Walks dotted paths the same way for plain values, and loads the last part shallowly on
		/// the entity it reaches.
		/// </summary>
		public void LoadColumnValue(string columnValueName, object value) {
			if (!columnValueName.Contains(".")) {
				ColumnValues.ForceLoadColumnValue(columnValueName, value);
			} else {
				string[] names = columnValueName.Split(new char[] { '.' });
				int level = names.Length - 1;
				Entity entity = this;
				for (int i = 0; i < level; i++) {
					entity = entity.LookupColumnEntities.GetEntity(names[i]);
				}
				entity.LoadShallowColumnValue(names[level], value);
			}
		}

		public void LoadColumnValue(EntitySchemaColumn column, object value) {
			if (column == null) {
				throw new ArgumentNullException("column");
			}
			LoadColumnValue(column.ColumnValueName, value);
		}

		/// <summary>
		/// Sets the value directly, bypassing equality checks, events and StoringState.
		/// </summary>
		public void SetDefColumnValue(string columnValueName, object defValue) {
			ColumnValues.GetByName(columnValueName).Value = defValue;
		}

		/// <summary>
		/// Sets column-specific default value.
		/// </summary>
		/// <remarks>
		/// 	<para>Dont forget to force refresh of the entity state. Otherwise it wont be notified that columns has changed.</para>
		/// </remarks>
		/// <param name="columnValueName">Verified entity column name.</param>
		public void SetDefColumnValue(string columnValueName) {
			// Applies the schema default only when the value is not loaded.
			EntityColumnValue columnValue = ColumnValues.GetByName(columnValueName);
			SetDefColumnValue(columnValue);
		}

		/// <summary>
		/// Sets column-specific default value for all columns.
		/// </summary>
		/// <remarks>
		/// 	<para>Dont forget to force refresh of the entity state. Otherwise it wont be notified that columns has changed.</para>
		/// </remarks>
		public void SetDefColumnValues() {
			// The primary value gets its default first, then every value not yet loaded; loaded
			// values keep theirs. DefColumnValuesSet is raised afterwards.
			if (Schema != null && Schema.PrimaryColumn != null) {
				EntityColumnValue columnValue = ColumnValues.FindByName(Schema.PrimaryColumn.ColumnValueName);
				SetDefColumnValue(columnValue);
			}
			foreach (EntityColumnValue columnValue in ColumnValues) {
				SetDefColumnValue(columnValue);
			}
			EventArgs eventArgs = new EventArgs();
			OnDefColumnValuesSet(eventArgs);
		}

		/// <summary>
		/// Executes the cached default-rights insert for the current primary value. Does nothing
		/// when the security engine returns no insert.
		/// </summary>
		public void AddDefRights() {
			if (DefRightsInsert != null) {
				DefRightsInsertRecordIdParameter.Value = GetTypedColumnValue<Guid>(Schema.PrimaryColumn);
				DefRightsInsert.Execute();
			}
		}

		public void AddDefRights(Guid primaryColumnValue) {
			if (DefRightsInsert != null) {
				DefRightsInsertRecordIdParameter.Value = primaryColumnValue;
				DefRightsInsert.Execute();
			}
		}

		/// <summary>
		/// Reuses the one insert, rebinding RecordId for each id in turn.
		/// </summary>
		public void AddDefRights(IEnumerable<Guid> primaryColumnValues) {
			if (DefRightsInsert != null) {
				foreach (Guid primaryColumnValue in primaryColumnValues) {
					DefRightsInsertRecordIdParameter.Value = primaryColumnValue;
					DefRightsInsert.Execute();
				}
			}
		}

		/// <summary>
		/// Fetches the entity from data source.
		/// </summary>
		/// <param name="conditionColumn">Specifies the column that used to filter result.</param>
		/// <param name="conditionValue">Specifies the value that used to filter result.</param>
		/// <param name="useDisplayValues">Indicates whether to load display values of lookuped columns or not.</param>
		/// <returns><b>True</b> if fetch was successful.</returns>
		public virtual bool FetchFromDB(EntitySchemaColumn conditionColumn, object conditionValue,
				bool useDisplayValues = true) {
			// Fetches all schema columns filtered by one column, clearing values first when
			// equality checks are on.
			if (ClearValuesWhenNotEnoughRights()) {
				return true;
			}
			ValidateUtilities.CheckArgumentNull(conditionColumn, "conditionColumn");
			IEnumerable<EntitySchemaColumn> columnsToFetch = Schema.Columns;
			var conditions = new Dictionary<EntitySchemaColumn, object> {
				{ conditionColumn, conditionValue }
			};
			return InternalFetchFromDB(columnsToFetch, conditions, useDisplayValues, true);
		}

		/// <summary>
		/// Fetches the entity from data source.
		/// </summary>
		/// <param name="conditionColumnName">Specifies the column name that used to filter result.</param>
		/// <param name="conditionValue">Specifies the value that used to filter result.</param>
		/// <param name="columnNamesToFetch">Specifies the columns name thar are required for fetch.</param>
		/// <param name="useDisplayValues">Indicates whether to load display values of lookuped columns or not.</param>
		/// <returns></returns>
		public virtual bool FetchFromDB(string conditionColumnName, object conditionValue,
				IEnumerable<string> columnNamesToFetch, bool useDisplayValues = true) {
			// Names not found in the schema are ignored. An unknown condition column name yields
			// null, which is passed on to the overload that checks it with CheckArgumentNull.
			IEnumerable<EntitySchemaColumn> columnsToFetch =
					from item in Schema.Columns
					where columnNamesToFetch.Contains(item.Name)
					select item;
			return FetchFromDB(Schema.Columns.FindByName(conditionColumnName), conditionValue,
				columnsToFetch, useDisplayValues);
		}

		/// <summary>
		/// Fetches the entity from data source.
		/// </summary>
		/// <param name="columnNamesToFetch">Specifies the columns name thar are required for fetch.</param>
		/// <param name="useDisplayValues">Indicates whether to load display values of lookuped columns or not.</param>
		/// <returns>Returns <b>true</b> if fetch was successful.</returns>
		public bool FetchFromDB(IEnumerable<string> columnNamesToFetch, bool useDisplayValues) {
			// Fetches the given columns again for this record; an empty primary value throws
			// NullOrEmptyException.
			Guid primaryColumnValue = PrimaryColumnValue;
			if (primaryColumnValue.IsEmpty()) {
				throw new NullOrEmptyException("PrimaryColumnValue");
			}
			return FetchFromDB(Schema.PrimaryColumn.Name, primaryColumnValue, columnNamesToFetch, useDisplayValues);
		}

		public bool FetchFromDB(string conditionColumnName, object conditionValue,
				bool useDisplayValues = true) {
			if (string.IsNullOrEmpty(conditionColumnName)) {
				throw new ArgumentNullException("conditionColumnName");
			}
			return FetchFromDB(Schema.Columns.GetByName(conditionColumnName), conditionValue, useDisplayValues);
		}

		/// <summary>
		/// Filters on the schema's database primary column.
		/// </summary>
		public bool FetchFromDB(object keyValue, bool useDisplayValues = true) {
			return FetchFromDB(Schema.GetDBPrimaryColumn(), keyValue, useDisplayValues);
		}

		/// <summary>
		/// Fetches the entity from the data store considering the specified conditions.
		/// </summary>
		/// <param name="conditions">The dictionary of conditions, where the key is the name of filtering
		/// field, and the value is the required field value.</param>
		/// <param name="useDisplayValues">Indicates whether to load display values of lookuped
		/// columns or not.</param>
		/// <returns>Returns <b>true</b> if fetch was successful.</returns>
		public bool FetchFromDB(Dictionary<string, object> conditions, bool useDisplayValues = true) {
			// Each key is a schema column name, and null values become IS NULL conditions. A null
			// or empty dictionary throws.
			if (ClearValuesWhenNotEnoughRights()) {
				return true;
			}
			if (conditions == null || conditions.Count == 0) {
				throw new ArgumentNullException("conditions");
			}
			IEnumerable<EntitySchemaColumn> columnsToFetch = Schema.Columns;
			var columnConditions = new Dictionary<EntitySchemaColumn, object>();
			conditions.ForEach(condition => {
					EntitySchemaColumn column = Schema.Columns.GetByName(condition.Key);
					columnConditions.Add(column, condition.Value);
			});
			return InternalFetchFromDB(columnsToFetch, columnConditions, useDisplayValues, true);
		}

		/// <summary>
		/// Fetches the entity from data source.
		/// </summary>
		/// <param name="conditionColumn">Specifies the column that used to filter result.</param>
		/// <param name="conditionValue">Specifies the value that used to filter result.</param>
		/// <param name="columnsToFetch">Specifies the columns name thar are required for fetch.</param>
		/// <param name="useDisplayValues">Indicates whether to load display values of lookuped
		/// columns or not.</param>
		/// <returns>Returns <b>true</b> if fetch was successful.</returns>
		public bool FetchFromDB(EntitySchemaColumn conditionColumn, object conditionValue,
				IEnumerable<EntitySchemaColumn> columnsToFetch, bool useDisplayValues = true) {
			if (ClearValuesWhenNotEnoughRights()) {
				return true;
			}
			ValidateUtilities.CheckArgumentNull(conditionColumn, "conditionColumn");
			var conditions = new Dictionary<EntitySchemaColumn, object> {
				{ conditionColumn, conditionValue }
			};
			return InternalFetchFromDB(columnsToFetch, conditions, useDisplayValues, true);
		}

		/// <summary>
		/// Fetch primary column of the record using database column name and column value.
		/// </summary>
		/// <param name="keyValue">Column name to make filter.</param>
		/// <returns><b>True</b> in case if fetch was successful.</returns>
		public bool FetchPrimaryColumnFromDB(object keyValue) {
			// Loads only the primary column, filtered by the database primary column.
			return FetchFromDB(Schema.GetDBPrimaryColumn(), keyValue, new Collection<EntitySchemaColumn> {
					Schema.PrimaryColumn
			}, true);
		}

		/// <summary>
		/// Fetches primary and primary display columns from database.
		/// </summary>
		/// <param name="conditionColumn">Specifies the column that used to filter result.</param>
		/// <param name="conditionValue">Specifies the value that used to filter result.</param>
		/// <returns><b>True</b> if fetch was successful.</returns>
		public bool FetchPrimaryInfoFromDB(EntitySchemaColumn conditionColumn, object conditionValue) {
			// Loads only the primary and primary display columns.
			return FetchFromDB(conditionColumn, conditionValue, new Collection<EntitySchemaColumn>() {
				Schema.PrimaryColumn, Schema.PrimaryDisplayColumn
			});
		}

		/// <summary>
		/// Fetches primary and primary display columns from database.
		/// </summary>
		/// <param name="conditionColumnName">Specifies the column name that used to filter result.</param>
		/// <param name="conditionValue">Specifies the value that used to filter result.</param>
		/// <returns><b>True</b> if fetch was successful.</returns>
		public bool FetchPrimaryInfoFromDB(string conditionColumnName, object conditionValue) {
			if (string.IsNullOrEmpty(conditionColumnName)) {
				throw new ArgumentNullException("conditionColumnName");
			}
			return FetchFromDB(Schema.Columns.GetByName(conditionColumnName), conditionValue,
				new Collection<EntitySchemaColumn>() {
					Schema.PrimaryColumn, Schema.PrimaryDisplayColumn
				});
		}

		/// <summary>
		/// Check availability of entity using entity schema column and column value.
		/// </summary>
		/// <param name="conditionColumn">Entity column for filter result.</param>
		/// <param name="conditionValue">Column value for filter result.</param>
		/// <returns><b>True</b> in case if entity is present.</returns>
		public bool ExistInDB(EntitySchemaColumn conditionColumn, object conditionValue) {
			// Returns true when any row matches, without loading values; several matches also give
			// true. When UseAdminRights is on and the schema is unreadable, values are cleared and
			// true is returned without a query.
			if (ClearValuesWhenNotEnoughRights()) {
				return true;
			}
			if (conditionColumn == null) {
				throw new ArgumentNullException("conditionColumn");
			}
			string primaryColumnName = Schema.GetDBPrimaryColumnName();
			var select	= new Select(UserConnection).Column(primaryColumnName)
				.From(Schema.Name);
			var schemaName = Schema.Name;
			if (conditionValue != null) {
				QueryUtilities.AddDBEngineCompatibleIsEqualCondition(select, Schema, conditionColumn, 
					conditionValue, LocalizationCultureId, LogicalOperation.And);
			} else {
				select.AddCondition(schemaName, conditionColumn.ColumnValueName,
					LogicalOperation.And).IsNull();
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					return dataReader.Read();
				}
			}
		}

		/// <summary>
		/// Check availability of entity using column name and column value.
		/// </summary>
		/// <param name="conditionColumnName">Entity column name for filter result.</param>
		/// <param name="conditionValue">Column value for filter result.</param>
		/// <returns><b>true</b> in case when entity is present.</returns>
		public bool ExistInDB(string conditionColumnName, object conditionValue) {
			if (string.IsNullOrEmpty(conditionColumnName)) {
				throw new ArgumentNullException("conditionColumnName");
			}
			return ExistInDB(Schema.Columns.GetByName(conditionColumnName), conditionValue);
		}

		/// <summary>
		/// Check availability of entity using database column name and column value.
		/// </summary>
		/// <param name="keyValue">Database column name to make filter.</param>
		/// <returns><b>true</b> in case when entity is present.</returns>
		public bool ExistInDB(object keyValue) {
			return ExistInDB(Schema.GetDBPrimaryColumn(), keyValue);
		}

		/// <summary>
		/// Check availability of entity by conditions.
		/// </summary>
		/// <param name="conditions">Dictionary, where "key" - entity column name, "value" - column value.</param>
		/// <returns><b>true</b> if entity is present.</returns>
		public virtual bool ExistInDB(Dictionary<string, object> conditions) {
			// Works like the single-column form with all conditions ANDed, selecting the primary
			// column by its schema name.
			if (ClearValuesWhenNotEnoughRights()) {
				return true;
			}
			if (conditions == null || conditions.Count == 0) {
				throw new ArgumentNullException("conditions");
			}
			var select = new Select(UserConnection).Column(Schema.PrimaryColumn.Name).From(Schema.Name);
			foreach (KeyValuePair<string, object> condition in conditions) {
				EntitySchemaColumn column = Schema.Columns.GetByName(condition.Key);
				if (condition.Value != null) {
					QueryUtilities.AddDBEngineCompatibleIsEqualCondition(select, Schema, column, 
						condition.Value, LocalizationCultureId, LogicalOperation.And);
				} else {
					select.AddCondition(Schema.Name, column.ColumnValueName,
						LogicalOperation.And).IsNull();
				}
			}
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					return dataReader.Read();
				}
			}
		}

		/// <summary>
		/// Writes a change-tracking row when the change type is set, the schema is General, a track
		/// schema exists, and the change is a delete or changed at least one tracked column. The
		/// schema is looked up again through the manager by UId. Returns true when the insert
		/// affected rows.
		/// </summary>
		public virtual bool TrackChangeInDB(EntitySchema changeTrackedSchema) {
			if (ChangeType == EntityChangeType.None || changeTrackedSchema.Kind != EntitySchemaKind.General) {
				return false;
			}
			ISchemaManagerItem<EntitySchema> sItem = EntitySchemaManager.FindItemByUId(changeTrackedSchema.UId);
			if (sItem == null || sItem.SafeInstance == null) {
				return false;
			}
			EntitySchema schema = sItem.Instance;
			EntitySchema trackSchema = schema.GetTrackChangesInDBSchema();
			if (trackSchema == null) {
				return false;
			}
			// Deletes are always tracked. For inserts and updates the loop stops at the first
			// changed tracked column.
			bool hasChanged = ChangeType == EntityChangeType.Deleted;
			if (ChangeType != EntityChangeType.Deleted) {
				foreach (EntitySchemaColumn column in schema.Columns) {
					if (column.IsTrackChangesInDB) {
						EntityColumnValue columnValue = ColumnValues.GetByName(column.ColumnValueName);
						hasChanged = columnValue != null && columnValue.IsChanged;
						if (hasChanged) {
							break;
						}
					}
				}
			}
			if (hasChanged) {
				string columnName = schema.GetPrimaryColumnName();
				object primaryColumnValue = GetColumnValue(columnName);
				var insert = schema.CreateTrackChangesInsertSelect(UserConnection, primaryColumnValue, ChangeType);
				return insert.Execute() > 0;
			}
			return false;
		}

		/// <summary>
		/// Sync wrapper over the shared insert method.
		/// </summary>
		public virtual bool InsertToDB(bool skipLookupColumnValues = false, bool validateRequired = true) {
			return InsertToDBAsync(isSync: true, skipLookupColumnValues, validateRequired).GetAwaiter().GetResult();
		}
		/// <summary>
		/// Insert pipeline: dispatcher unless a save already fetched it, cancellable Inserting,
		/// append right, validation, history columns, insert of changed columns and localization
		/// rows. Then come default and owner rights, change tracking, data-isolation registration
		/// and Inserted. Returns whether a row was affected, and true when nothing needed
		/// inserting.
		/// </summary>
		private async Task<bool> InsertToDBAsync(bool isSync, bool skipLookupColumnValues = false, bool validateRequired = true) { 
			EntityBeforeEventArgs beforeEventArgs = new EntityBeforeEventArgs();
			if (!IsInternalSave) {
				InitEventDispatcher();
			}
			OnInserting(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			var dbSecurityEngine = UserConnection.DBSecurityEngine;
			if (UseAdminRights && !dbSecurityEngine.GetIsEntitySchemaAppendingAllowed(Schema.Name)) {
				ThrowInsertingException();
			}
			// Failed validation returns false, or throws when
			// EnableThrowExceptionOnInsertToDBIfValidatingFailure is on.
			if (validateRequired && !Validate()) {
				if (GlobalAppSettings.EnableThrowExceptionOnInsertToDBIfValidatingFailure) {
					throw new ValidateException(ValidationMessages.ToString());
				}
				return false;
			}
			SetHistoryColumnValuesOnInserting();
			var insert = new Insert(UserConnection).Into(Schema.Name);
			foreach (EntityColumnValue columnValue in ColumnValues) {
				InsertColumn(insert, columnValue, dbSecurityEngine, skipLookupColumnValues);
			}
			bool updateRowsAffectedState = true;
			try {
				using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
					// An insert with no columns is not executed and counts as success.
					if (insert.ColumnValues.Count > 0) {
						updateRowsAffectedState = isSync 
							? insert.Execute(dbExecutor) != 0
							: await insert.ExecuteAsync(dbExecutor) != 0;
					}
					// Localization rows are written after the main row and in the same connection
					// scope, since they carry its primary value as RecordId.
					SaveLocalization();
				}
			} catch (DbException ex) {
				// The SQL text with parameters inlined is added to the wrapped exception.
				string executorError = UserConnection.DBEngine.FormatException(ex);
				string queryText = string.Empty;
				if (insert != null) {
					insert.BuildParametersAsValue = true;
					queryText = insert.GetSqlText();
				}
				throw new DbOperationException(executorError, queryText, ex);
			}
			// Tracking and localization schemas get no record rights. Others get default rights
			// and rights positions when UseDefRights is on, whether or not a row was affected.
			switch (Schema.Kind) {
				case EntitySchemaKind.TrackChangesInDB:
				case EntitySchemaKind.Localization:
					break;
				default:
					if (_useDefRights) {
						InsertDefRights(PrimaryColumnValue);
						UpdateRecordRightsPosition(PrimaryColumnValue);
					}
					break;
			}
			// Change tracking and isolation registration run only when the insert affected a row.
			if (updateRowsAffectedState) {
				TrackChangeInDB(Schema);
				if (Schema.PrimaryColumn != null) {
					RegisterDataForIsolationMode(Schema.Name, PrimaryColumnValue);
				}
			}
			EntityAfterEventArgs e = new EntityAfterEventArgs();
			OnInserted(e);
			return updateRowsAffectedState;
		}

		/// <summary>
		/// Runs only for schemas administered by records that use deny rights. Finds the record's
		/// rights rows with Position -1 and calls the stored procedure once per row with that row's
		/// Id. The procedure parameters are prepared once and only Id changes.
		/// </summary>
		public void UpdateRecordRightsPosition(Guid primaryColumnValue) {
			if (!Schema.AdministratedByRecords || !Schema.UseDenyRecordRights) {
				return;
			}
			string schemaName = UserConnection.DBSecurityEngine.GetRecordRightsSchemaName(Schema.Name);
			Select select = (Select)new Select(UserConnection)
				.Column("Id")
				.From(schemaName)
				.Where("RecordId").IsEqual(Column.Parameter(primaryColumnValue))
				.And("Position").IsEqual(Column.Parameter(-1));
			var spUpdateParameters = (StoredProcedure)new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
				.WithParameter("TableName", schemaName)
				.WithParameter("PrimaryColumnName", "Id")
				.WithParameter(new QueryParameter("Id", (Stream)null))
				.WithParameter("GrouppingColumnNames", "RecordId, Operation")
				.WithParameter("Position", (-1));
			spUpdateParameters.PackageName = UserConnection.DBEngine.SystemPackageName;
			spUpdateParameters.InitializeParameters();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					while (dataReader.Read()) {
						spUpdateParameters.Parameters.GetByName("Id").Value = dataReader.GetColumnValue<Guid>("Id");
						spUpdateParameters.Execute(dbExecutor);
					}
				}
			}
		}

		public virtual bool UpdateInDB(bool validateRequired = true) {
			return UpdateInDBAsync(isSync: true, validateRequired).GetAwaiter().GetResult();
		}
		/// <summary>
		/// Update pipeline: dispatcher, cancellable Updating, schema edit right then record edit
		/// right, validation (failure always throws here) and modified history columns. Next come
		/// the update with rights and handler conditions, localization, change tracking, owner
		/// rights, then Updated. Returns true even when no row matched.
		/// </summary>
		private async Task<bool> UpdateInDBAsync(bool isSync, bool validateRequired = true) { 
			EntityBeforeEventArgs beforeEventArgs = new EntityBeforeEventArgs { IsValidationEnabled = validateRequired };
			if (!IsInternalSave) {
				InitEventDispatcher();
			}
			OnUpdating(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			var dbSecurityEngine = UserConnection.DBSecurityEngine;
			if (UseAdminRights) {
				bool isOperationEditingAllowed = dbSecurityEngine.GetIsEntitySchemaEditingAllowed(Schema.Name);
				if (!isOperationEditingAllowed) {
					ThrowUpdatingException(isOperationEditingAllowed, -1);
				}
				SchemaRecordRightLevels recordRightLevel = dbSecurityEngine.GetEntitySchemaRecordRightLevel(UserConnection.CurrentUser.Id, Schema,
					PrimaryColumnValue);
				// Record rights are a flag set; the record must carry CanEdit.
				if (!recordRightLevel.HasFlag(SchemaRecordRightLevels.CanEdit)) {
					ThrowUpdatingException(isOperationEditingAllowed, (int)recordRightLevel);
				}
			}
			if (validateRequired && !Validate()) {
				throw new ValidateException(ValidationMessages.ToString());
			}
			SetHistoryColumnValuesOnUpdating();
			var update = new Update(UserConnection, Schema.Name);
			if (!Schema.IsDBView) {
				update.WithHints(Hints.RowLock);
			}
			// Collects every changed non-virtual value for the Updated event, including values
			// that UpdateColumn left out.
			var modifiedColumnValues = new EntityColumnValueCollection(UserConnection);
			foreach (EntityColumnValue columnValue in ColumnValues) {
				if (!columnValue.Name.Equals(Schema.PrimaryColumn.ColumnValueName)) {
					UpdateColumn(update, columnValue, dbSecurityEngine);
					if (columnValue.IsChanged && !columnValue.IsVirtual) {
						modifiedColumnValues.Add(columnValue);
					}
				}
			}
			// The where clause is added only when there is something to set, and ExecuteUpdate
			// skips an empty update.
			if (update.ColumnValues.Count > 0) {
				string primaryColumnName = Schema.PrimaryColumn.ColumnValueName;
				update.AddCondition(primaryColumnName, LogicalOperation.And).IsEqual(Column.Parameter(PrimaryColumnValue));
				if (UseAdminRights && dbSecurityEngine.GetIsEntitySchemaAdministratedByRecords(Schema.Name)) {
					QueryCondition recordRightsCondition = UserConnection.GetEditRecordRightConditions(Schema);
					if (recordRightsCondition != null) {
						update.AddCondition(recordRightsCondition, LogicalOperation.And);
					}
				}
				// Extra filter supplied by an Updating handler.
				var additionalCondition = beforeEventArgs.AdditionalCondition;
				if (additionalCondition != null) {
					update.AddCondition(additionalCondition, LogicalOperation.And);
				}
			}
			try {
				if (isSync) {
					ExecuteUpdate(update);
				} else {
					await ExecuteUpdateAsync(update);
				}
				SaveLocalization();
			} catch (DbException ex) {
				string executorError = UserConnection.DBEngine.FormatException(ex);
				string queryText = string.Empty;
				if (update != null) {
					update.BuildParametersAsValue = true;
					queryText = update.GetSqlText();
				}
				throw new DbOperationException(executorError, queryText, ex);
			}
			TrackChangeInDB(Schema);
			// Owner rights are synchronized on update only when UseDefRights is on.
			if (_useDefRights) {
				SynchronizeOwnerRecordRights();
			}
			var afterEventArgs = new EntityAfterEventArgs {
				PrimaryColumnValue = PrimaryColumnValue,
				ModifiedColumnValues = modifiedColumnValues
			};
			OnUpdated(afterEventArgs);
			return true;
		}

		public bool Save(bool validateRequired = true, bool setColumnDefValue = true) {
			return SaveAsync(isSync: true, validateRequired, setColumnDefValue).GetAwaiter().GetResult();
		}
		/// <summary>
		/// Wraps the save in a performance scope named after the schema and the state before
		/// saving.
		/// </summary>
		private async Task<bool> SaveAsync(bool isSync, bool validateRequired = true, bool setColumnDefValue = true) {
			using (PerformanceLogger.Start(GetCurrentOperationPerformanceCode(StoringState), GetCurrentOperationPerformanceLogData)) {
				return isSync
					? InternalSave(validateRequired, setColumnDefValue)
					: await InternalSaveAsync(validateRequired, setColumnDefValue);
			}
		}

		/// <summary>
		/// SaveInForcedBackgroundMode is true only during this call and is reset even when Save
		/// throws.
		/// </summary>
		public virtual bool Save(EntitySaveConfig saveConfig) {
			ValidateUtilities.CheckArgumentNull(saveConfig, "saveConfig");
			SaveInForcedBackgroundMode = saveConfig.SetForceBackgroundMode;
			bool result = false;
			try {
				result = Save(saveConfig.ValidateRequired, saveConfig.SetColumnDefValue);
			} finally {
				SaveInForcedBackgroundMode = false;
			}
			return result;
		}

		public virtual bool Delete() {
			return DeleteAsync(isSync: true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// After a successful delete, cancels the parent processes of the listeners read when the
		/// delete began.
		/// </summary>
		public bool DeleteWithCancelProcess() {
			var result = Delete();
			if (result) {
				ProcessEngineUtilities.CancelParentProcess(UserConnection, _deleteProcessListeners);
			}
			return result;
		}

		public virtual bool Delete(object keyValue) {
			return DeleteAsync(keyValue, isSync: true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Loads every schema column from the row by value name, then marks the entity NotChanged
		/// and raises Loaded.
		/// </summary>
		public virtual bool Load(DataRow dataRow) {
			ValidateUtilities.CheckArgumentNull(dataRow, "dataRow");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataRow };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			foreach (EntitySchemaColumn schemaColumn in Schema.Columns) {
				LoadColumnValue(schemaColumn, dataRow[schemaColumn.ColumnValueName]);
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataRow };
			OnLoaded(afterEventArgs);
			return true;
		}

		/// <summary>
		/// Map keys are column value names, dotted paths allowed, and map values are row column
		/// names.
		/// </summary>
		public virtual bool Load(DataRow dataRow, Dictionary<string, string> columnMap) {
			ValidateUtilities.CheckArgumentNull(dataRow, "dataRow");
			ValidateUtilities.CheckArgumentNull(columnMap, "columnMap");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataRow, ColumnMap = columnMap };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			foreach (KeyValuePair<string, string> itemPair in columnMap) {
				LoadColumnValue(itemPair.Key, dataRow[itemPair.Value]);
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataRow, ColumnMap = columnMap };
			OnLoaded(afterEventArgs);
			return true;
		}

		/// <summary>
		/// Binary fields load from the reader by index, other fields by value. Only this overload
		/// also clears IsDeletedFromDB.
		/// </summary>
		public virtual bool Load(IDataReader dataReader) {
			ValidateUtilities.CheckArgumentNull(dataReader, "dataReader");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataReader };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			DBEngine dbEngine = UserConnection.DBEngine;
			for (int i = 0; i < dataReader.FieldCount; i++) {
				if (dbEngine.GetIsBinaryDataType(dataReader.GetDataTypeName(i))) {
					LoadColumnValue(dataReader.GetName(i), dataReader, i);
				} else {
					LoadColumnValue(dataReader.GetName(i), dataReader[i]);
				}
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataReader };
			OnLoaded(afterEventArgs);
			IsDeletedFromDB = false;
			return true;
		}

		/// <summary>
		/// Looks up each mapped field by ordinal to test for binary types.
		/// </summary>
		public virtual bool Load(IDataReader dataReader, IDictionary<string, string> columnMap) {
			ValidateUtilities.CheckArgumentNull(dataReader, "dataReader");
			ValidateUtilities.CheckArgumentNull(columnMap, "columnMap");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataReader, ColumnMap = columnMap };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			DBEngine dbEngine = UserConnection.DBEngine;
			foreach (KeyValuePair<string, string> itemPair in columnMap) {
				int columnIndex = dataReader.GetOrdinal(itemPair.Value);
				if (dbEngine.GetIsBinaryDataType(dataReader.GetDataTypeName(columnIndex))) {
					LoadColumnValue(itemPair.Key, dataReader, columnIndex);
				} else {
					LoadColumnValue(itemPair.Key, dataReader[itemPair.Value]);
				}
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataReader, ColumnMap = columnMap };
			OnLoaded(afterEventArgs);
			return true;
		}

		/// <summary>
		/// Dispatches on the runtime type; anything other than a reader or a row returns false.
		/// </summary>
		public virtual bool Load(object dataSource) {
			var dataReader = dataSource as IDataReader;
			if (dataReader != null) {
				return Load(dataReader);
			}
			var dataRow = dataSource as DataRow;
			return dataRow != null && Load(dataRow);
		}

		/// <summary>
		/// A map that is not a Dictionary is copied, because the row overload takes a Dictionary.
		/// </summary>
		public virtual bool Load(object dataSource, IDictionary<string, string> columnMap) {
			var dataReader = dataSource as IDataReader;
			if (dataReader != null) {
				return Load(dataReader, columnMap);
			}
			var dataRow = dataSource as DataRow;
			return dataRow != null && Load(dataRow,
				columnMap as Dictionary<string, string> ?? new Dictionary<string, string>(columnMap));
		}

		/// <summary>
		/// Shallow loads force values in without dotted-path handling or binary reads.
		/// </summary>
		public virtual bool LoadShallow(DataRow dataRow) {
			ValidateUtilities.CheckArgumentNull(dataRow, "dataRow");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataRow };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			foreach (EntitySchemaColumn column in Schema.Columns) {
				LoadShallowColumnValue(column, dataRow[column.ColumnValueName]);
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataRow };
			OnLoaded(afterEventArgs);
			return true;
		}

		public virtual bool LoadShallow(DataRow dataRow, Dictionary<string, string> columnMap) {
			ValidateUtilities.CheckArgumentNull(dataRow, "dataRow");
			ValidateUtilities.CheckArgumentNull(columnMap, "columnMap");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataRow, ColumnMap = columnMap };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			foreach (KeyValuePair<string, string> itemPair in columnMap) {
				LoadShallowColumnValue(itemPair.Key, dataRow[itemPair.Value]);
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataRow, ColumnMap = columnMap };
			OnLoaded(afterEventArgs);
			return true;
		}

		public virtual bool LoadShallow(IDataReader dataReader) {
			ValidateUtilities.CheckArgumentNull(dataReader, "dataReader");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataReader };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			for (int i = 0; i < dataReader.FieldCount; i++) {
				LoadShallowColumnValue(dataReader.GetName(i), dataReader[i]);
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataReader };
			OnLoaded(afterEventArgs);
			return true;
		}

		public virtual bool LoadShallow(IDataReader dataReader, Dictionary<string, string> columnMap) {
			ValidateUtilities.CheckArgumentNull(dataReader, "dataReader");
			ValidateUtilities.CheckArgumentNull(columnMap, "columnMap");
			var beforeEventArgs = new EntityBeforeLoadEventArgs { DataSource = dataReader, ColumnMap = columnMap };
			OnLoading(beforeEventArgs);
			if (beforeEventArgs.IsCanceled) {
				return false;
			}
			foreach (KeyValuePair<string, string> itemPair in columnMap) {
				LoadShallowColumnValue(itemPair.Key, dataReader[itemPair.Value]);
			}
			StoringState = StoringObjectState.NotChanged;
			var afterEventArgs = new EntityAfterLoadEventArgs { DataSource = dataReader, ColumnMap = columnMap };
			OnLoaded(afterEventArgs);
			return true;
		}

		public virtual bool LoadShallow(object dataSource) {
			var dataReader = dataSource as IDataReader;
			if (dataReader != null) {
				return LoadShallow(dataReader);
			}
			var dataRow = dataSource as DataRow;
			return dataRow != null && LoadShallow(dataRow);
		}

		public virtual bool LoadShallow(object dataSource, Dictionary<string, string> columnMap) {
			var dataReader = dataSource as IDataReader;
			if (dataReader != null) {
				return LoadShallow(dataReader, columnMap);
			}
			var dataRow = dataSource as DataRow;
			return dataRow != null && LoadShallow(dataRow, columnMap);
		}

		public void LoadLookupDisplayValues() {
			LoadLookupDisplayValues(CreateLookupDisplayValuesSelect(Schema.Columns));
		}

		public void LoadLookupDisplayValues(IEnumerable<string> columnNames) {
			LoadLookupDisplayValues(CreateLookupDisplayValuesSelect(Schema.Columns.GetByNames(columnNames)));
		}

		public void LoadLookupDisplayValues(params string[] columnNames) {
			LoadLookupDisplayValues(CreateLookupDisplayValuesSelect(Schema.Columns.GetByNames(columnNames)));
		}

		public void LoadLookupDisplayValues(IEnumerable<EntitySchemaColumn> columns) {
			LoadLookupDisplayValues(CreateLookupDisplayValuesSelect(columns));
		}

		/// <summary>
		/// Discards earlier messages, then validates each writable column except those whose right
		/// level is Deny. Validating handlers then add messages to the same collection. Returns
		/// true when no message is an error.
		/// </summary>
		public bool Validate() {
			// Clearing the field makes ValidationMessages create a fresh collection, which
			// eventArgs then shares.
			_validationMessages = null;
			var eventArgs = new EntityValidationEventArgs(ValidationMessages);
			foreach (EntitySchemaColumn schemaColumn in Schema.Columns) {
				if (schemaColumn.IsDBReadOnly) {
					continue;
				}
				var dbSecurityEngine = UserConnection.DBSecurityEngine;
				EntitySchemaColumnRightLevel entitySchemaColumnRightLevel = dbSecurityEngine.GetEntitySchemaColumnRightLevel(Schema.Name, schemaColumn.ColumnValueName,
					dbSecurityEngine.GetEntitySchemaOperationsRightLevel(Schema.Name));
				if (entitySchemaColumnRightLevel.Equals(EntitySchemaColumnRightLevel.Deny)) {
					continue;
				}
				ColumnValues.GetByName(schemaColumn.ColumnValueName).Validate(ValidationMessages);
			}
			OnValidating(eventArgs);
			return !ValidationMessages.HasErrors();
		}

		public void ReadData(DataReader reader) {
			ReadData(reader, Schema);
		}

		/// <summary>
		/// Walks names from the reader until an empty name. A name that is not a schema column is
		/// stored as a string in a matching column value, if one exists. Schema columns read a
		/// typed value: enums use the column's enum type, binary data is copied into StreamBytes,
		/// and XML-converted types map null to DBNull before GetValueForLoad.
		/// </summary>
		public void ReadData(DataReader reader, EntitySchema schema) {
			var schemaColumns = schema.Columns;
			var dataName = reader.CurrentName;
			while (StringUtilities.IsNotNullOrEmpty(dataName)) {
				var schemaColumn = schemaColumns.FindByColumnValueName(dataName);
				if (schemaColumn == null) {
					EntityColumnValue columnValue = ColumnValues.FindByName(dataName);
					if (columnValue != null) {
						// Заполнение не колонки схемы, а колонки значения
						columnValue.Value = reader.GetStringValue();
					}
					dataName = reader.Read();
				} else {
					var dataValueType = schemaColumn.DataValueType;
					if (dataValueType != null) {
						EntityColumnValue columnValue = ColumnValues.GetByName(schemaColumn.ColumnValueName);
						var dataValue = reader.GetValue(dataValueType.ValueType == typeof(Enum)
							? schemaColumn.ReferenceEnumType : dataValueType.ValueType);
						if (dataValueType is BinaryDataValueType) {
							var stream = (Stream)dataValue;
							// An empty stream leaves the existing bytes as they were.
							if (stream.Length > 0) {
								columnValue.StreamBytes = new byte[stream.Length];
								stream.Seek(0, SeekOrigin.Begin);
								stream.Read(columnValue.StreamBytes, 0, (int)stream.Length);
							}
						} else if (dataValueType.UseConvertForXml) {
							if (dataValue == null) {
								dataValue = DBNull.Value;
							}
							columnValue.Value = dataValueType.GetValueForLoad(UserConnection, dataValue);
						} else {
							columnValue.Value = dataValue;
						}
						dataName = reader.Read();
					}
				}
			}
		}

		/// <summary>
		/// An entity with nothing loaded is written with every column as null; otherwise loaded
		/// values are written without XML conversion.
		/// </summary>
		public void Write(DataWriter dataWriter, string propertyName) {
			if (LoadState == EntityLoadState.NotLoaded) {
				Write(dataWriter, this, propertyName, false, WriteEmptyColumnValues);
			} else {
				Write(dataWriter, this, propertyName, false);
			}
		}

		/// <summary>
		/// Writes data from entity to writer.
		/// </summary>
		public void WriteData(DataWriter writer) {
			WriteData(writer, Schema);
		}

		/// <summary>
		/// Writes data from entity to writer.
		/// </summary>
		public void WriteData(DataWriter writer, EntitySchema schema) {
			WriteData(writer, schema, true);
		}

		/// <summary>
		/// Skips untyped columns and columns that are not loaded. Binary values are converted from
		/// their bytes, and XML-convertible values are converted only when couldConvertForXml is
		/// true. DBNull becomes null. Lookup display text follows its value when loaded, with an
		/// empty-string default.
		/// </summary>
		public void WriteData(DataWriter writer, EntitySchema schema, bool couldConvertForXml) {
			foreach (EntitySchemaColumn schemaColumn in schema.Columns) {
				var dataValueType = schemaColumn.DataValueType;
				if (dataValueType == null) {
					continue;
				}
				EntityColumnValue columnValue = ColumnValues.GetByName(schemaColumn.ColumnValueName);
				if (!columnValue.IsLoaded) {
					continue;
				}
				object writablevalue;
				if (dataValueType is BinaryDataValueType) {
					writablevalue = dataValueType.GetValueForSave(UserConnection, columnValue.StreamBytes);
				} else if (couldConvertForXml && dataValueType.UseConvertForXml) {
					writablevalue = dataValueType.GetValueForSave(UserConnection, columnValue.Value);
				} else {
					writablevalue = columnValue.Value;
				}
				if (DBNull.Value.Equals(writablevalue)) {
					writablevalue = null;
				}
				if (dataValueType.ValueType == typeof(Enum)) {
					writer.WriteValue(schemaColumn.ColumnValueName, schemaColumn.ReferenceEnumType, writablevalue,
						dataValueType.DefValue);
				} else {
					writer.WriteValue(schemaColumn.ColumnValueName, dataValueType.ValueType, writablevalue,
						dataValueType.DefValue);
				}
				if (!schemaColumn.ColumnValueName.Equals(schemaColumn.DisplayColumnValueName)) {
					EntityColumnValue displayColumnValue = ColumnValues.GetByName(schemaColumn.DisplayColumnValueName);
					if (displayColumnValue.IsLoaded) {
						writer.WriteValue(schemaColumn.DisplayColumnValueName, schemaColumn.DisplayValueType,
							displayColumnValue.Value, string.Empty);
					}
				}
			}
		}
		#endregion

		#region Clone: Public
		/// <summary>
		/// Always returns a base Entity copy through the copy constructor, whatever the runtime
		/// type.
		/// </summary>
		public virtual object Clone() {
			return new Entity(this);
		}
		#endregion

		#region Methods: Public [Lic]
		/// <summary>
		/// Add methods name required to access the entity to list of licensing operations.
		/// </summary>
		/// <remarks>
		/// Operation Name Format: Prefix[ + OperationType + "TYPENAME"]
		/// </remarks>
		/// <param name="operations">Operation collection.</param>
		public void AddLicOperations(ICollection<string> operations) {
			// Builds two names from the prefix, CanRead or CanModify, and the runtime type's full
			// name. Example: for a type A.B.Order it adds TSCanReadA.B.Order and
			// TSCanModifyA.B.Order.
			var entityTypeName = GetType().ToString();
			var strBuilder = new StringBuilder();
			strBuilder.Append(LicOperationPrefix);
			strBuilder.Append("CanRead");
			strBuilder.Append(entityTypeName);
			operations.Add(strBuilder.ToString());
			strBuilder.Length = 0;
			strBuilder.Append(LicOperationPrefix);
			strBuilder.Append("CanModify");
			strBuilder.Append(entityTypeName);
			operations.Add(strBuilder.ToString());
		}
		#endregion

		#region Methods: Public
		/// <summary>
		/// Creates <b>Insert</b> query object from the entity.
		/// </summary>
		public Insert CreateInsert(bool skipLookupColumnValues = false) {
			// Builds the same column list an insert would, with no events, validation, history
			// columns or execution.
			var insert = new Insert(UserConnection).Into(Schema.Name);
			var securityEngine = UserConnection.DBSecurityEngine;
			foreach (EntityColumnValue columnValue in ColumnValues) {
				InsertColumn(insert, columnValue, securityEngine, skipLookupColumnValues);
			}
			return insert;
		}

		/// <summary>
		/// Creates <b>Update</b> query object from the entity.
		/// </summary>
		public Update CreateUpdate(bool skipLookupColumnValues = false) {
			// Builds the same update as UpdateInDB, but without events, record-rights or handler
			// conditions, history columns or execution. No where clause is added when nothing
			// changed.
			var update = new Update(UserConnection, Schema.Name);
			if (!Schema.IsDBView) {
				update.WithHints(Hints.RowLock);
			}
			var securityEngine = UserConnection.DBSecurityEngine;
			var modifiedColumnValues = new EntityColumnValueCollection(UserConnection);
			foreach (EntityColumnValue columnValue in ColumnValues) {
				if (!columnValue.Name.Equals(Schema.PrimaryColumn.ColumnValueName)) {
					UpdateColumn(update, columnValue, securityEngine);
					if (columnValue.IsChanged && !columnValue.IsVirtual) {
						modifiedColumnValues.Add(columnValue);
					}
				}
			}
			if (update.ColumnValues.Count > 0) {
				string primaryColumnName = Schema.PrimaryColumn.ColumnValueName;
				update.AddCondition(primaryColumnName, LogicalOperation.And).IsEqual(Column.Parameter(PrimaryColumnValue));
			}
			return update;
		}

		/// <summary>
		/// Returns the entity column value by its name or <c>null</c> if there is no such column value.
		/// </summary>
		/// <param name="columnValueName">Column name of entity column value.</param>
		/// <returns>EntityColumnValue object.</returns>
		public EntityColumnValue FindEntityColumnValue(string columnValueName) {
			return ColumnValues.FindByName(columnValueName);
		}

		/// <summary>
		/// Sets the entity column value by column value name. If there is no column value is a created new column value that sets value and returns it.
		/// </summary>
		/// <param name="valueName">Column name of entity column value.</param>
		/// <param name="value">Column value.</param>
		/// <returns>Returns <b>true</b> if after operation column changed.</returns>
		public bool ForceSetColumnValue(string valueName, object value) {
			// An unknown name gets a new virtual column value, which is never written to the
			// database because virtual values are skipped.
			var columnValue = ColumnValues.FindByName(valueName);
			if (columnValue == null) {
				columnValue = new EntityColumnValue(UserConnection) {
					Name = valueName,
					IsVirtual = true
				};
				ColumnValues.Add(columnValue);
			}
			return SetColumnValue(columnValue, value);
		}

		/// <summary>
		/// An unknown name gets a new non-virtual column value with no schema column.
		/// </summary>
		public EntityColumnValue ForceGetEntityColumnValue(string columnValueName) {
			var columnValue = ColumnValues.FindByName(columnValueName);
			if (columnValue == null) {
				columnValue = new EntityColumnValue(UserConnection) {
					Name = columnValueName
				};
				ColumnValues.Add(columnValue);
			}
			return columnValue;
		}
		#endregion
		
		/// <summary>
		/// First tries a loaded column value with this name, then a lookup column with this schema
		/// name whose value is loaded. Returns false when neither exists.
		/// </summary>
		bool ICompositeObject.TryGetValue(string key, Type type, out object value) {
			if (ColumnValues.FindByName(key)?.IsLoaded ?? false) {
				value = GetColumnValue(key);
				return true;
			}

			var lookupValue = GetLookupColumnValue(key);
			if (lookupValue != null) {
				value = lookupValue;
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Same lookup; the lookup value must already be of type T, otherwise the result is false.
		/// </summary>
		bool ICompositeObject.TryGetValue<T>(string key, out T value) {
			if (ColumnValues.FindByName(key)?.IsLoaded ?? false) {
				value = GetTypedColumnValue<T>(key);
				return true;
			}

			var lookupValue = GetLookupColumnValue(key);
			if (lookupValue is T castValue) {
				value = castValue;
				return true;
			}
			value = default(T);
			return false;
		}
	}
	#endregion
}
