using DorraVex.Common;
using DorraVex.Common.Hash;
using DorraVex.Common.IO;
using DorraVex.Common.Json;
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.DesignMode;
using DorraVex.Core.DI;
using DorraVex.Core.Packages;
using DorraVex.Core.Process;
using DorraVex.IO;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;

namespace DorraVex.Core
{

	/// <summary>
	/// Schema metas' manager.
	/// </summary>
	public abstract partial class SchemaManager<TSchemaManagerSchema> : Manager<ISchemaManagerItem<TSchemaManagerSchema>,
		TSchemaManagerSchema>, ISchemaManager, ISourceCodeSchemaManager
		where TSchemaManagerSchema : Schema, ISchemaManagerSchema<TSchemaManagerSchema>, IManagerItemInstance, ICloneable {

		#region Constants: Private

		// Schema id column name.
		private const string SchemaIdParameterName = "id";

		// Schemas reference column name.
		private const string ReferenceSchemaIdParameterName = "referenceSchemaId";

		// Schema uid column name.
		private const string SchemaUIdParameterName = "schemaUId";

		// Package id column name.
		private const string PackageIdParameterName = "packageId";

		// Package uid column name
		private const string PackageUIdParameterName = "packageUId";

		// Workspace id column name.
		private const string WorkspaceIdParameterName = "workspaceId";

		// Guid type name.
		private const string GuidTypeName = "Guid";

		// SysSchema table Id column name.
		private const string SysSchemaIdParameterName = "Id";

		// SysSchema table UId column name.
		private const string SysSchemaUIdParameterName = "UId";

		// SysSchema table Name column name.
		private const string SysSchemaNameParameterName = "Name";

		// SysSchema table ParentUId column name.
		private const string SysSchemaParentUIdParameterName = "ParentUId";

		// SysSchema table SysSchemaProperty column name.
		private const string SysSchemaPropertyNameParameterName = "PropertyName";

		// SysSchema table SysSchemaPropertyValue column name.
		private const string SysSchemaPropertyValueParameterName = "PropertyValue";

		// SysSchema column for view
		private const string SysSchemaExtendParentParameterName = "ExtendParent";

		// SysSchema table IsNetStandard column name.
		private const string SysSchemaIsNetStandardParameterName = "IsNetStandard";

		// SysSchema table DenyExtending column name.
		private const string SysSchemaDenyExtendingParameterName = "DenyExtending";

		// SysPackage table UId column name.
		private const string SysPackageUIdParameterName = "PackageUId";

		// SysPackage table Name column name.
		private const string SysPackageNameParameterName = "PackageName";

		// SysPackage table Position column name.
		private const string SysPackagePositionParameterName = "PackagePosition";

		// SysSchema table MetaDataModifiedOn column name.
		private const string SysSchemaMetaDataModifiedOnParameterName = "MetaDataModifiedOn";

		// Process schema manager name.
		private const string ProcessSchemaManagerName = "ProcessSchemaManager";

		// Schema resource checksums view.
		private const string PackageResourceChecksumsSchemaName = "SysPackageResourceChecksum";

		// Schema resource table.
		private const string PackageResourcesSchemaName = "SysLocalizableValue";

		#endregion

		#region Constants: Protected

		// Difference package prefix.
		protected const string DifferencePackagePrefix = "MetaData.Schema.";

		#endregion

		#region Fields: Private

		// Gets design schema items token.
		private string _token;

		// Schema manager items oblect.
		private SchemaManagerItemCollection<TSchemaManagerSchema> _schemaManagerItems;

		// System user connection.
		private UserConnection _systemUserConnection;

		// Schema manager designMode service factory.
		private IDesignModeFactory _designModeFactory;

		// Schema manager IDirectory object.
		private IDirectory _directoryWrapper;

		// Schema manager package DB determiner object.
		private IPackageDBDeterminer _packageDBDeterminer;

		// Schema manager package identifier mapper object.
		private IPackageIdentifierMapper _packageIdentifierMapper;

		// Schema manager database query executor.
		private ISystemQueryExecutor _queryExecutor;

		// Schema manager item unique name generator object.
		private ISchemaUniqueNameGenerator _schemaUniqueNameGenerator;

		// Schema manager user property helper object.
		private ISysUserPropertyHelper _sysUserPropertyHelper;

		// Schema manager package validator object.
		private IPackageValidator _packageValidator;

		// Schema manager package type provider object.
		private IPackageTypeProvider _packageTypeProvider;

		// Schema manager WorkspaceUtilities object.
		private WorkspaceUtilities _workspaceUtilities;

		// Schema manager HashProvider object.
		private Common.Hash.IHashProvider _hashProvider;

		// Schema manager process schema manager.
		private ProcessSchemaManager _processSchemaManager;

		// Flag. Determining whether def schema is initialized.
		private bool _isDefSchemaInitialized;

		// The def schema.
		private TSchemaManagerSchema _defSchema;

		// Flag. Determining whether schema manager is in the process of initializing SupportsProfiles.
		private bool _isSupportsProfilesInitialized;

		// Flag. Determining whether schema supports profiles.
		private bool _supportsProfiles;

		private readonly object _lock = new object();

		private readonly object _getItemsLock = new object();

		private readonly object _lockIndex = new object();

		/// <summary>
		/// Recursion is allowed so that a thread already holding this lock can enter a property
		/// getter that takes the read lock again without an exception.
		/// </summary>
		private readonly ReaderWriterLockSlim _itemsRefreshLock =
			new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private Dictionary<Guid, Dictionary<Guid, TSchemaManagerSchema>> _metaDataInstances =
			new Dictionary<Guid, Dictionary<Guid, TSchemaManagerSchema>>();

		private ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>> _metaItems =
			new ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>>();

		#endregion

		#region Fields: Internal

		// Determines whether the checker may work with method calls when schema manager items are added/deleted.
		private protected bool IsSchemaManagerItemsReady;

		// Determines, whether schema rename enabled and schema caption can be changed with platform tools or not.
		internal bool IsSchemaRenamingEnabled { get; set; } = GlobalAppSettings.IsSchemaRenamingEnabled;

		// Determines, whether Sync parent for manager changed operations synchronously enabled or not.
		internal bool IsSyncParentForChangedManagerItemEnabled { get; set; } = GlobalAppSettings.FeatureEnableSyncParentForChangedManagerItem;

		#endregion

		#region Fields: Private
		// Flag. Determining whether schema manager is in item adding event.
		private bool _isInItemAdding;

		// Flag. Determining whether schema manager is in item added event.
		private bool _isInItemAdded;

		// Flag. Determining whether schema manager is in item removing event.
		private bool _isInItemRemoving;

		// Flag. Determining whether schema manager is in item removed event.
		private bool _isInItemRemoved;

		// Flag. Determining whether schema manager is in item saving event.
		private bool _isInItemSaving;

		// Flag. Determining whether schema manager is in item saved event.
		private bool _isInItemSaved;

		private IEnumerable<string> _compileDependencies = Enumerable.Empty<string>();

		#endregion

		#region Properties: Protected

		protected bool IsItemsInitialized { get; set; }

		// Gets schema manager item type name.
		protected abstract string ItemTypeName { get; }

		#endregion

		#region Properties: Protected

		// Gets schema manager items.
		protected override ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>> Items {
			get {
				// With the optimized-synchronization feature off, items are read without taking
				// _itemsRefreshLock. Only the getters take the read lock; the setters assign
				// without it.
				if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
					return base.Items;
				}
				return ExecuteWithinReadLock(() => {
					return base.Items;
				});
			}
			set {
				base.Items = value;
			}
		}

		// Gets collection of exist meta data instances indexed by package uId.
		protected virtual Dictionary<Guid, Dictionary<Guid, TSchemaManagerSchema>> MetaDataInstances {
			get {
				if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
					return _metaDataInstances;
				}
				return ExecuteWithinReadLock(() => {
					return _metaDataInstances;
				});
			}
			set {
				_metaDataInstances = value;
			}
		}

		// Returns a flag indicating that version for server platform should use the SysUserProperty mechanism.
		protected virtual bool CanUseUserProperties {
			get {
				return false;
			}
		}

		protected Core.Configuration.SysWorkspace Workspace { 
			get { 
				return AppConnection.Workspace; 
			} 
		}

		protected SchemaManagerItemCollection<TSchemaManagerSchema> SchemaManagerItems {
			get {
				if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
					return _schemaManagerItems;
				}
				return ExecuteWithinReadLock(() => {
					return _schemaManagerItems;
				});
			}
			set {
				_schemaManagerItems = value;
				// The assigned collection is also passed to SetSchemaManagerItems, so replacing it
				// through this setter keeps that target in sync. Writing _schemaManagerItems
				// directly would skip that step.
				SetSchemaManagerItems(_schemaManagerItems);
			}
		}

		protected ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>>MetaItems  {
			get {
				if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
					return _metaItems;
				}
				return ExecuteWithinReadLock(() => {
					return _metaItems;
				});
			}
			set {
				_metaItems = value;
			}
		}

		[System.Obsolete("7.15.3 | Property is not in use and will be removed in upcoming releases. Use SystemUserConnectionInject instead.")]
		protected UserConnection SystemUserConnection {
			get {
				// An injected connection takes precedence. Otherwise the provider's system
				// connection is read on every access.
				return _systemUserConnection ?? SchemaManagerProvider.AppConnection.SystemUserConnection;
			}
			set {
				// Null is rejected here, so a null assigned through SystemUserConnectionInject
				// also throws.
				ValidateUtilities.CheckArgumentNull(value, "SystemUserConnection");
				_systemUserConnection = value;
			}
		}

		// Gets system schema property user rights operations.
		protected virtual string[] SysSchemaUserPropertyRightsOperations {
			get {
				return null;
			}
		}

		#endregion

		#region Properties: Internal

		// Gets all schema manager items including schema manager items from SchemaToRemove.
		internal override ManagerItemCollection<ISchemaManagerItem<TSchemaManagerSchema>> AllItems {
			get {
				if (!GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
					return base.AllItems;
				}
				return ExecuteWithinReadLock(() => {
					return base.AllItems;
				});
			}
			set {
				base.AllItems = value;
			}
		}

		internal bool IsAssemblyInitialized { 
			get {
				return Workspace.IsWorkspaceAssemblyInitialized;
			} 
		}

		internal virtual Assembly Assembly {
			get { 
				return Workspace.WorkspaceAssembly; 
			} 
		}
		
		internal virtual Assembly SafeAssembly {
			get { 
				// This returns null instead of reading WorkspaceAssembly while the workspace
				// assembly is not initialized yet.
				if(!Workspace.IsWorkspaceAssemblyInitialized) {
					return null;
				} 
				return Assembly;
			}
		}

		internal IDesignModeFactory DesignModeFactory {
			get {
				return _designModeFactory ?? (_designModeFactory = new DesignModeFactory(AppConnection, DirectoryWrapper));
			}
			set {
				_designModeFactory = value;
			}
		}

		internal IDirectory DirectoryWrapper {
			get {
				return _directoryWrapper ??
					(_directoryWrapper = DorraVex.Common.IO.IOFactory.Instance.GetDirectoryWrapper());
			}
			set {
				_directoryWrapper = value;
			}
		}

		internal IPackageDBDeterminer PackageDBDeterminer {
			get {
				return _packageDBDeterminer ??
					(_packageDBDeterminer = new PackageDBDeterminer(SystemUserConnectionInject));
			}
			set {
				_packageDBDeterminer = value;
			}
		}

		internal IPackageIdentifierMapper PackageIdentifierMapper {
			get {
				return _packageIdentifierMapper ??
					(_packageIdentifierMapper = new PackageIdentifierMapper(QueryExecutor));
			}
			set {
				ValidateUtilities.CheckArgumentNull(value, "PackageIdentifierMapper");
				_packageIdentifierMapper = value;
			}
		}

		internal ISystemQueryExecutor QueryExecutor {
			get {
				return _queryExecutor ??
					(_queryExecutor = new SystemQueryExecutor(SystemUserConnectionInject));
			}
			set {
				ValidateUtilities.CheckArgumentNull(value, "QueryExecutor");
				_queryExecutor = value;
			}
		}

		internal SystemUserConnection SystemUserConnectionInject {
			get {
				// The cast gives null when the connection is not a SystemUserConnection. The lazy
				// helpers below would then be built with a null connection.
				return SystemUserConnection as SystemUserConnection;
			}
			set {
				SystemUserConnection = value;
			}
		}

		internal ISchemaUniqueNameGenerator SchemaUniqueNameGenerator {
			get {
				return _schemaUniqueNameGenerator ??
					(_schemaUniqueNameGenerator = new SchemaUniqueNameGenerator(SystemUserConnectionInject, QueryExecutor));
			}
			set {
				_schemaUniqueNameGenerator = value;
			}
		}

		internal ISysUserPropertyHelper SysUserPropertyHelper {
			get {
				return _sysUserPropertyHelper ??
					(_sysUserPropertyHelper = new SysUserPropertyHelper(SystemUserConnectionInject));
			}
			set {
				_sysUserPropertyHelper = value;
			}
		}

		internal IPackageValidator PackageValidator {
			get {
				return _packageValidator ??
					(_packageValidator = new PackageValidator(SystemUserConnectionInject));
			}
			set {
				_packageValidator = value;
			}
		}

		internal IPackageTypeProvider PackageTypeProvider {
			get {
				return _packageTypeProvider ??
					   (_packageTypeProvider = CoreApiContainer.Resolve<IPackageTypeProvider>());
			}
			set {
				_packageTypeProvider = value;
			}
		}

		internal WorkspaceUtilities WorkspaceUtilities {
			get {
				return _workspaceUtilities ??
					   (_workspaceUtilities = new WorkspaceUtilities(AppConnection));
			}
			set {
				_workspaceUtilities = value;
			}
		}

		internal IHashProvider HashProvider {
			get {
				return _hashProvider ??
					   (_hashProvider = new HashProvider(DirectoryWrapper));
			}
			set {
				_hashProvider = value;
			}
		}

		#endregion

		#region Properties: Public

		// Gets item name in database.
		public string ItemName {
			get {
				// The database name is the connection's schema name prefix followed by the item
				// type name, for example a prefix "Usr" and a type "Entity" give "UsrEntity".
				return SystemUserConnectionInject.SchemaNamePrefix + ItemTypeName;
			}
		}

		// Gets schema manager item caption.
		public abstract string ItemCaption { get; }

		// Gets resource manager name.
		public abstract string ResourceManagerName { get; }

		// Gets or sets schema manager provider.
		public SchemaManagerProvider SchemaManagerProvider {
			get;
			internal set;
		}

		// Gets enumeration of references on schemas names which need current on compile.
		public IEnumerable<string> CompileDependencies {
			get {
				return _compileDependencies;
			}
		}

		// App connection.
		public virtual AppConnection AppConnection {
			get {
				return SchemaManagerProvider.AppConnection;
			}
		}

		public string Namespace { get; set; }

		// Gets process schema manager.
		public ProcessSchemaManager ProcessSchemaManager {
			get {
				// With the reinitialize feature on, the first manager found is cached. If it was
				// not found, the field stays null and the lookup repeats. With the feature off,
				// every access looks the manager up again.
				if (GlobalAppSettings.FeatureReinitializeManagersOnWorkspaceAssemblyChanged) {
					return _processSchemaManager ?? (_processSchemaManager =
						SchemaManagerProvider.GetManager(ProcessSchemaManagerName) as ProcessSchemaManager);
				}
				return SchemaManagerProvider.GetManager(ProcessSchemaManagerName) as ProcessSchemaManager;
			}
		}

		// Gets the def schema.
		public virtual TSchemaManagerSchema DefSchema {
			get {
				// The lazy initialization has no lock. Two threads may both build the def schema,
				// and the last assignment wins. If InitializeDefSchema or InitializePrimaryInfo
				// throws, the flag stays false and the next read tries again.
				if (_isDefSchemaInitialized) {
					return _defSchema;
				}
				_defSchema = InitializeDefSchema();
				_defSchema.InitializePrimaryInfo();
				_isDefSchemaInitialized = true;
				return _defSchema;
			}
		}

		// Gets flag indicating whether schema supports profiles.
		[System.Obsolete("7.14.4 | Property is not in use and will be removed in upcoming builds")]
		public bool SupportsProfiles {
			get {
				if (_isSupportsProfilesInitialized) {
					return _supportsProfiles;
				}
				// The result is cached after the first check, because the generic type argument
				// cannot change for an instance.
				_supportsProfiles = typeof(TSchemaManagerSchema).GetInterface("IProfileSerializable") != null;
				_isSupportsProfilesInitialized = true;
				return _supportsProfiles;
			}
		}

		#endregion

		#region Events: Public

		// Contains information about before item added.
		public event EventHandler<SchemaManagerItemBeforeAddEventArgs> ItemAdding;

		// Gets flag indicating whether schema manager is in item adding event.
		public bool IsInItemAdding {
			get {
				return _isInItemAdding;
			}
		}

		// Performs actions before load item.
		// <param name="e">Contains information about before item added.</param>
		protected virtual void OnItemAdding(SchemaManagerItemBeforeAddEventArgs e) {
			// The IsInItemAdding flag blocks re-entrant raising. A handler that adds an item does
			// not raise ItemAdding again for it, and that nested add silently gets no event.
			if (ItemAdding == null || IsInItemAdding) {
				return;
			}
			// The flag is set before invoking and cleared in finally, so a throwing handler does
			// not leave the event blocked for good. The flag is a plain field with no locking, so
			// it does not keep two threads apart.
			_isInItemAdding = true;
			try {
				ItemAdding?.Invoke(this, e);
			}
			finally {
				_isInItemAdding = false;
			}
		}

		// Contains information about item added.
		public event EventHandler<SchemaManagerItemAfterAddEventArgs> ItemAdded;

		// Gets flag indicating whether schema manager is in item added event.
		public bool IsInItemAdded {
			get {
				return _isInItemAdded;
			}
		}

		// Performs actions after item added.
		// <param name="e">Contains information about item added.</param>
		protected virtual void OnItemAdded(SchemaManagerItemAfterAddEventArgs e) {
			// This uses the same re-entrancy guard as OnItemAdding: nested ItemAdded raises from
			// inside a handler are dropped.
			if (ItemAdded == null || IsInItemAdded) {
				return;
			}
			_isInItemAdded = true;
			try {
				ItemAdded?.Invoke(this, e);
			}
			finally {
				_isInItemAdded = false;
			}
		}

		// Contains information about before item removed.
		public event EventHandler<SchemaManagerItemBeforeRemoveEventArgs> ItemRemoving;

		// Gets flag indicating whether schema manager is in item removing event.
		public bool IsInItemRemoving {
			get {
				return _isInItemRemoving;
			}
		}

		// Performs actions before remove item from manager.
		// <param name="e">Contains information about before item removed.</param>
		protected virtual void OnItemRemoving(SchemaManagerItemBeforeRemoveEventArgs e) {
			// This uses the same re-entrancy guard: a removal triggered from an ItemRemoving
			// handler is not announced again.
			if (ItemRemoving == null || IsInItemRemoving) {
				return;
			}
			_isInItemRemoving = true;
			try {
				ItemRemoving?.Invoke(this, e);
			}
			finally {
				_isInItemRemoving = false;
			}
		}

		// Contains information about changed manager instance.
		public event EventHandler Changed;

		private void OnChanged(EventArgs eventArgs) {
			// Local subscribers are notified first. The registered monitors are resolved from the
			// container on every call, and only when the notifier setting is on.
			Changed?.Invoke(this, eventArgs);
			if (GlobalAppSettings.UseSchemaManagerEventNotifier) {
				CoreApiContainer.ResolveAll<ISchemaManagerMonitor>().ForEach(item => item.OnChanged(Name, eventArgs));
			}
		}

		// Contains information about item removed.
		public event EventHandler<SchemaManagerItemAfterRemoveEventArgs> ItemRemoved;

		// Gets flag indicating whether schema manager is in item removed event.
		public bool IsInItemRemoved {
			get {
				return _isInItemRemoved;
			}
		}

		// Performs actions after item removed.
		// <param name="e">Contains information about item removed.</param>
		protected virtual void OnItemRemoved(SchemaManagerItemAfterRemoveEventArgs e) {
			// This uses the same re-entrancy guard: a nested ItemRemoved raise from inside a
			// handler is dropped.
			if (ItemRemoved == null || IsInItemRemoved) {
				return;
			}
			_isInItemRemoved = true;
			try {
				ItemRemoved?.Invoke(this, e);
			}
			finally {
				_isInItemRemoved = false;
			}
		}

		// Contains information about before item saving.
		public event EventHandler<SchemaManagerItemBeforeSaveEventArgs> ItemSaving;

		// Gets flag indicating whether schema manager is in item saving event.
		public bool IsInItemSaving {
			get {
				return _isInItemSaving;
			}
		}

		// Performs actions before save item in manager.
		// <param name="e">Contains information about before item saving.</param>
		protected virtual void OnItemSaving(SchemaManagerItemBeforeSaveEventArgs e) {
			// This uses the same re-entrancy guard: a save triggered from an ItemSaving handler
			// does not raise ItemSaving again.
			if (ItemSaving == null || IsInItemSaving) {
				return;
			}
			_isInItemSaving = true;
			try {
				ItemSaving?.Invoke(this, e);
			}
			finally {
				_isInItemSaving = false;
			}
		}

		// Contains information about item saved.
		public event EventHandler<SchemaManagerItemAfterSaveEventArgs> ItemSaved;

		// Gets flag indicating whether schema manager is in item saved event.
		public bool IsInItemSaved {
			get {
				return _isInItemSaved;
			}
		}

		// Performs actions after item saved.
		// <param name="e">Contains information about item saved.</param>
		protected virtual void OnItemSaved(SchemaManagerItemAfterSaveEventArgs e) {
			// This uses the same re-entrancy guard: a nested ItemSaved raise from inside a handler
			// is dropped.
			if (ItemSaved == null || IsInItemSaved) {
				return;
			}
			_isInItemSaved = true;
			try {
				ItemSaved?.Invoke(this, e);
			}
			finally {
				_isInItemSaved = false;
			}
		}

		#endregion

		#region Constructor: Protected

		protected SchemaManager() {
			// Items are assigned before IsSchemaManagerItemsReady is set to true, so checks keyed
			// on that flag stay off while the collection is being built.
			SchemaManagerItems = new SchemaManagerItemCollection<TSchemaManagerSchema>(this);
			IsSchemaManagerItemsReady = true;
			GenerateToken();
		}

		#endregion

		#region Methods: Abstract

		// Creates the def schema.
		protected abstract TSchemaManagerSchema InitializeDefSchema();

		// Returns schema code generator.
		// <param name="userConnection">User connection.</param>
		public abstract SchemaCodeGenerator<TSchemaManagerSchema> GetGenerator(UserConnection userConnection);

		#endregion

		#region Methods: Static

		// Returns session english data key for group specified parameters.
		// <param name="userId">Id of current user.</param>
		// <param name="uid">Id of design schema item.</param>
		// <returns>Session data key for group specified parameters.</returns>
		private static string GetDesignItemSessionDataKey(Guid userId, Guid uid) {
			// Guid "N" format is 32 hex digits with no hyphens, so the key is always 64
			// characters. The helpers below append a suffix such as "Name" or "FolderId" to keep
			// the keys for one user and item apart.
			return userId.ToString("N") + uid.ToString("N");
		}

		// Returns english session data key for design schema item custom name.
		// <param name="userId">Id of current user.</param>
		// <param name="uid">Id of design schema item.</param>
		//<returns>Session data key for design schema item custom name.</returns>
		private static string GetDesignItemNameSessionDataKey(Guid userId, Guid uid) {
			return GetDesignItemSessionDataKey(userId, uid) + SysSchemaNameParameterName;
		}

		// Returns english session data key for design schema item resource.
		// <param name="userId">Id of current user.</param>
		// <param name="uid">Id of design schema item.</param>
		// <returns>Session data key for design schema item resource.</returns>
		private static string GetDesignItemResourceSessionDataKey(Guid userId, Guid uid) {
			return GetDesignItemSessionDataKey(userId, uid) + "Resource";
		}

		// Returns english session data key for design schema item folder id.
		// <param name="userId">Id of current user.</param>
		// <param name="uid">Id of design schema item folder.</param>
		// <returns>Session data key for design schema item folder id </returns>
		private static string GetDesignItemFolderIdSessionDataKey(Guid userId, Guid uid) {
			return GetDesignItemSessionDataKey(userId, uid) + "FolderId";
		}

		// Returns english session data key for design schema item id.
		// <param name="userId">Id of current user.</param>
		// <param name="uid">Id of design schema item.</param>
		// <returns>Session data key for design schema item id</returns>
		private static string GetDesignItemIdSessionDataKey(Guid userId, Guid uid) {
			return GetDesignItemSessionDataKey(userId, uid) + "DesignItemId";
		}

		// Returns english session data key for design schema item package uId.
		// <param name="userId">Id of current user.</param>
		// <param name="uid">Id of design schema item.</param>
		// <returns>Session data key for design schema item id</returns>
		private static string GetDesignItemPackageUIdSessionDataKey(Guid userId, Guid uid) {
			return GetDesignItemSessionDataKey(userId, uid) + SysPackageUIdParameterName;
		}

		// Sets additional schema property.
		// <param name="dataReader">Data reader for fetching schema property data.</param>
		// <param name="properties">Extra properties of the source schema manager item.</param>
		private static void SetItemProperty(IDataRecord dataReader, ExtraPropertyCollection properties) {
			int nameIndex = dataReader.GetOrdinal(SysSchemaPropertyNameParameterName);
			int valueIndex = dataReader.GetOrdinal(SysSchemaPropertyValueParameterName);
			// Both columns come from a left join, so a schema without properties gives nulls here,
			// and the row is ignored; so is an empty value, which is how a property without a value is stored.
			if (dataReader.IsDBNull(nameIndex) || dataReader.IsDBNull(valueIndex) ||
					dataReader.GetString(valueIndex).Length == 0) {
				return;
			}
			ExtraProperty extraProperty = properties.FindByName(dataReader.GetString(nameIndex));
			// Names from the database that are not defined in the item's extra properties are
			// dropped without an error.
			if (extraProperty != null) {
				extraProperty.Value = dataReader.GetString(valueIndex);
			}
		}

		// Sets create user id attribute for new schema.
		// <param name="userConnection">User connection.</param>
		// <param name="sysSchema">Created sys schema.</param>
		private static void SetCreatedById(UserConnection userConnection, Core.Configuration.SysSchema sysSchema) {
			// Only when the setting is on and a connection is given; otherwise CreatedById keeps
			// its existing value.
			if (!GlobalAppSettings.SetSchemaCreatedByIdEqualToCurrentUser || (userConnection == null)) {
				return;
			}
			sysSchema.CreatedById = userConnection.CurrentUser.ContactId;
		}

		// Verifies  package for foreign package.
		// <param name="designItem">Design scheme item.</param>
		// <param name="packageUId">Package unique identifier.</param>
		// <param name="userConnection">User connection.</param>
		private static void CheckIsPackageForeign(ISchemaManagerItem<TSchemaManagerSchema> designItem, Guid packageUId, UserConnection userConnection) {
			// Changes to schemas in a foreign package are refused with a read-only error that
			// names the item.
			if (WorkspaceUtilities.GetIsPackageForeignByUId(userConnection, packageUId)) {
				throw new ObjectIsReadOnlyException(new LocalizableString("DorraVex.Core",
					"SchemaManager.Exception.IsForeign"), designItem.Name);
			}
		}

		// Returns design schema item package position by unique identifier.
		// <param name="userConnection">User connection.</param>
		// <param name="packageUId">Package unique identifier.</param>
		// <returns>Package position by unique identifier.</returns>
		private static int GetPackagePosition(UserConnection userConnection, Guid packageUId) {
			// A package missing from the topology gets position 0 instead of an exception.
			return WorkspaceUtilities.GetTopologyPackagePositions(userConnection, userConnection.Workspace.Id)
				.GetValueOrDefault(packageUId, 0);
		}

		#endregion

		#region Methods: Protected

		// Checks if user has rights to do specified operations with manager item.
		//<param name="userConnection">User connection.</param>
		// <param name="designItemName">Name of design item.</param>
		// <exception cref="SecurityException">User has insufficient rights.</exception>
		private void CheckOperationHasUserRights(UserConnection userConnection, string designItemName) {
			// The SecurityException message names the item, so the text shows which schema was
			// denied.
			if (!CheckOperationUserRights(userConnection)) {
				throw new SecurityException(string.Format(new LocalizableString("DorraVex.Core",
					"SchemaManager.Exception.NoRightForModify"), designItemName));
			}
		}

		// Checks instance schema name for validity.
		//<param name="userConnection">User connection.</param>
		// <param name="validateNamePrefixes">Schema name prefix validation flag.</param>
		// <param name="instance"> Instance schema.</param>
		// <exception cref="InvalidNameException">Invalid schema name.</exception>
		private void CheckIsValidSchemaName(UserConnection userConnection, bool validateNamePrefixes, TSchemaManagerSchema instance) {
			// Extending schemas (ExtendParent) skip both the prefix check and the duplicate-name
			// check, because they reuse the parent's name.
			if (validateNamePrefixes && !instance.ExtendParent && !instance.GetIsNamePrefixValid(instance.Name)) {
				throw new InvalidNameException(string.Format(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.InvalidSchemaNamePrefix"), instance.Name, instance.Caption,
					instance.SchemaNamePrefix));
			}
			// The duplicate check passes the schema's own UId and package.
			if (!instance.ExtendParent && SchemaWithSameNameAndPackageUidExistsInWorkspace(userConnection, instance.Name,
				instance.UId, instance.PackageUId)) {
				throw new InvalidNameException(
					string.Format(new LocalizableString("DorraVex.Core",
						"EntitySchema.Exception.DuplicatedBaseSchemaName"), instance.Name));
			}
		}

		// Returns all schema items in the workspace.
		// <param name="itemUId">Design item UId. Empty if all items.</param>
		// <param name="workspaceId">Workspace identifier.</param>
		// <returns>Returns all schema items in the workspace.</returns>
		private IEnumerable<ISchemaManagerItem<TSchemaManagerSchema>> CreateItems(Guid itemUId,
			Guid workspaceId) {
			// Package positions and resource modification times are loaded once, before the reader
			// is opened, and are then looked up for each schema.
			IDictionary<Guid, int> packageHierarchy = GetTopologyPackagePositions(workspaceId);
			IDictionary<string, DateTime> resourcesModifiedOn = GetLastSchemaResourceModification(SystemUserConnectionInject,
				workspaceId);
			var select = GetSysSchemaSelect(itemUId, workspaceId);
			// The reader and connection stay open only while the caller keeps enumerating, because
			// this is an iterator; abandoning the enumeration early disposes them, and nothing
			// here runs until the first MoveNext.
			using (DBExecutor dbExecutor = SystemUserConnectionInject.EnsureDBConnection()) {
				using (IDataReader dataReader = select.ExecuteReader(dbExecutor)) {
					ISchemaManagerItem<TSchemaManagerSchema> item = CreateItem();
					// The join with SysSchemaProperty yields one row per schema property, so one
					// schema can span several rows. The ordering by Name and then UId keeps those
					// rows together, and a new item starts only when the UId changes. Dropping
					// that ordering would split one schema into several items.
					while (dataReader.Read()) {
						var sysSchemaUid = dataReader.GetColumnValue<Guid>(SysSchemaUIdParameterName);
						// A row whose UId matches the current item only adds another extra
						// property to it, in the else branch below.
						if (sysSchemaUid != item.UId) {
							var packageUId = dataReader.GetColumnValue<Guid>(SysPackageUIdParameterName);
							item = CreateItem();
							item.UId = sysSchemaUid;
							item.RealUId = sysSchemaUid;
							item.Id = dataReader.GetColumnValue<Guid>(SysSchemaIdParameterName);
							item.ModifiedOn = dataReader.GetColumnValue<DateTime>("ModifiedOn");
							item.Checksum = dataReader.GetColumnValue<string>("Checksum");
							item.ManagerName = Name;
							var name = dataReader.GetColumnValue<string>(SysSchemaNameParameterName);
							item.Name = name;
							item.FolderId = Guid.Empty;
							item.ExtendParent = dataReader.GetColumnValue<bool>(SysSchemaExtendParentParameterName);
							item.DenyExtending = dataReader.GetColumnValue<bool>(SysSchemaDenyExtendingParameterName);
							SetCustomProperties(item, dataReader);
							item.PackageUId = packageUId;
							item.PackageName = dataReader.GetColumnValue<string>(SysPackageNameParameterName);
							// The indexer throws KeyNotFoundException if the schema's package has
							// no position in the workspace topology. GetPackagePosition falls back
							// to 0 instead.
							item.PackagePosition = packageHierarchy[packageUId];
							var managerItem = item as SchemaManagerItem<TSchemaManagerSchema>;
							if (managerItem != null) {
								managerItem.IsNetStandard = dataReader.GetColumnValue<bool>(SysSchemaIsNetStandardParameterName);
							}
							// A schema with no resource modification record gets
							// DateTime.MinValue, so any real modification time compares as newer.
							if (!resourcesModifiedOn.TryGetValue(name, out var modifiedOn)) {
								modifiedOn = DateTime.MinValue;
							}
							item.ResourceModifiedOn = modifiedOn;
							int parentSchemaUidIndex = dataReader.GetOrdinal(SysSchemaParentUIdParameterName);
							// ParentUId comes from a left join, so it is null for schemas without
							// a parent, and the item keeps its default value then.
							if (!dataReader.IsDBNull(parentSchemaUidIndex)) {
								item.ParentUId = dataReader.GetColumnValue<Guid>(SysSchemaParentUIdParameterName);
							}
							InitializeSchemaLocalizableValues(item);
							item.Caption.SetCultureValue(GeneralResourceStorage.DefCulture,
								dataReader.GetColumnValue<string>("Caption"));
							// Each schema's first row also carries a property, so it is applied
							// here as well as in the else branch. Skipping it would lose one
							// property per schema.
							SetItemProperty(dataReader, item.ExtraProperties);
							using (Stream descriptorStream = dataReader.GetStreamValue("Descriptor")) {
								InitializeItemDescriptor(item.Descriptor, descriptorStream);
							}
							// User properties are loaded only when a single item is requested, not
							// for a full workspace load.
							if (CanUseUserProperties && !GuidUtilities.IsEmpty(itemUId)) {
								InitializeUserPropertiesForItem(item);
							}
							// The item is yielded before its later property rows are read. Those
							// rows still change the same instance after the caller receives it, so
							// a caller that inspects ExtraProperties right away may not see all of
							// them yet.
							yield return item;
						} else {
							SetItemProperty(dataReader, item.ExtraProperties);
						}
					}
				}
			}
		}

		private Select GetSysSchemaSelect(Guid itemUId, Guid workspaceId) {
			var result = (Select)new Select(SystemUserConnectionInject)
				.Column("SysSchema", SysSchemaIdParameterName).As(SysSchemaIdParameterName)
				.Column("SysSchema", "ModifiedOn").As("ModifiedOn")
				.Column("SysSchema", "Checksum").As("Checksum")
				.Column("SysSchema", SysSchemaUIdParameterName).As(SysSchemaUIdParameterName)
				.Column("SysSchema", SysSchemaNameParameterName).As(SysSchemaNameParameterName)
				.Column("SysSchema", "Caption").As("Caption")
				.Column("SysSchema", SysSchemaExtendParentParameterName).As(SysSchemaExtendParentParameterName)
				.Column("SysSchema", SysSchemaDenyExtendingParameterName).As(SysSchemaDenyExtendingParameterName)
				.Column("SysSchemaParent", SysSchemaUIdParameterName).As(SysSchemaParentUIdParameterName)
				.Column("SysPackage", SysSchemaUIdParameterName).As(SysPackageUIdParameterName)
				.Column("SysPackage", SysSchemaNameParameterName).As(SysPackageNameParameterName)
				.Column("SysPackage", "Position").As(SysPackagePositionParameterName)
				.Column("SysSchemaProperty", SysSchemaNameParameterName).As(SysSchemaPropertyNameParameterName)
				.Column("SysSchemaProperty", "Value").As(SysSchemaPropertyValueParameterName)
				.Column("SysSchema", SysSchemaMetaDataModifiedOnParameterName)
				.As(SysSchemaMetaDataModifiedOnParameterName)
				.Column("SysSchema", SysSchemaIsNetStandardParameterName)
				.As(SysSchemaIsNetStandardParameterName)
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", SysSchemaIdParameterName).IsEqual("SysSchema", "SysPackageId")
				.LeftOuterJoin("SysSchemaProperty").On("SysSchemaProperty", "SysSchemaId")
				.IsEqual("SysSchema", SysSchemaIdParameterName)
				.LeftOuterJoin("SysSchema").As("SysSchemaParent")
				.On("SysSchemaParent", SysSchemaIdParameterName).IsEqual("SysSchema", "ParentId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId))
				.And("SysSchema", "ManagerName").IsEqual(Column.Parameter(Name))
				.OrderByAsc("SysSchema", SysSchemaNameParameterName)
				.OrderByAsc("SysSchema", SysSchemaUIdParameterName)
				.OrderByAsc("SysPackage", SysSchemaNameParameterName);
			// When itemUId is empty, the filter is skipped and every schema of this manager in the
			// workspace is selected.
			if (!GuidUtilities.IsEmpty(itemUId)) {
				result.And("SysSchema", SysSchemaUIdParameterName).IsEqual(Column.Parameter(itemUId));
			}
			// The Descriptor column is added after the ordering and the filters. The builder
			// accepts columns in any order, and CreateItems reads the column by its alias.
			result.Column("SysSchema", "Descriptor").As("Descriptor");
			SelectCustomProperties(result);
			return result;
		}

		#endregion
			
	}
}
