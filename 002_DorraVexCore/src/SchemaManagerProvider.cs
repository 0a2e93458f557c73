/*
 * Creates schema managers by name and hands out one shared instance per name, in one of two modes
 * chosen by FeatureOptimizeManagersSynchronization. In the optimized mode managers live in a
 * static dictionary of lazy values. A refresh only marks a name as pending, and the next
 * GetManager call for that name refreshes it. In a web farm, a manager's Changed event publishes
 * on a pub/sub channel, and messages from other nodes mark that name pending. In the other mode
 * managers are kept in the workspace cache under per-name keys, built under a lock, and a change
 * expires the cache group and stores the manager again.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Configuration;
	using System.Linq;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Store;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;

	#region Class: SchemaManagerProvider

	public class SchemaManagerProvider : ISchemaManagerProvider
	{
		#region Constants: Private
		/// <summary>
		/// A channel name is this prefix plus the manager name; ProcessPubSubServerMessage strips
		/// the prefix to recover the name.
		/// </summary>
		private const string PubSubChannelPrefix = "ManagerSync_";
		private const string PageSchemaManagerName = "PageSchemaManager";
		#endregion

		#region Fields: Private

		private static readonly ILog _log = LogManager.GetLogger(typeof(SchemaManagerProvider));

		/// <summary>
		/// Static, so every provider instance shares it. Only the Lazy that GetOrAdd stores is ever
		/// evaluated, so a racing caller's spare Lazy never builds a manager.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Lazy<ISchemaManager>> _schemaManagers =
			new ConcurrentDictionary<string, Lazy<ISchemaManager>>();

		/// <summary>
		/// Names whose managers must refresh on their next lookup; each stored object serves as the
		/// lock for that name in RefreshManagerIfPending.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Object> _pendingManagersForRefresh =
			new ConcurrentDictionary<string, Object>();

		/// <summary>
		/// Managers created with Activator and Initialize(this, null); they get no pub/sub wiring
		/// and no RefreshItems call.
		/// </summary>
		private static readonly Dictionary<string, Type> _systemSchemaManagers = new Dictionary<string, Type> {
			{ nameof(SystemEntitySchemaManager), typeof(SystemEntitySchemaManager) },
			{ nameof(SystemValueListSchemaManager), typeof(SystemValueListSchemaManager) },
		};

		/// <summary>
		/// Tenant id plus a fresh GUID, built on first use; messages carrying this value came from
		/// this node and are ignored.
		/// </summary>
		private static string _applicationNodeId;

		private readonly object _schemaManagerLockObject = new object();
		private IPubSubServer _pubSubServer;
		/// <summary>
		/// Built in code, not read from Settings; ManagerType is null if the web controls assembly
		/// or the type cannot be found.
		/// </summary>
		private static readonly Lazy<SchemaManagerProviderConfigurationElement> _pageSchemaManagerConfigurationElement
			= new Lazy<SchemaManagerProviderConfigurationElement>(() => new SchemaManagerProviderConfigurationElement {
				Name = PageSchemaManagerName,
				CompileDependencies = "ImageListSchemaManager",
				ManagerType = WebControlsAssemblyProvider.Assembly?.GetType("DorraVex.UI.WebControls.PageSchemaManager"),
			});
		#endregion

		#region Properties : Private

		private static string ApplicationNodeId {
			get {
				return _applicationNodeId ??
				       (_applicationNodeId = $"{GlobalAppSettings.TenantId}_{Guid.NewGuid():N}");
			}
		}

		private ICacheStore WorkspaceCache => Store.Store.Cache[CacheLevel.Workspace];

		private IPubSubServer PubSubServer =>
			_pubSubServer ?? (_pubSubServer = CoreApiContainer.Resolve<IPubSubServer>());

		protected SchemaManagerProviderConfigurationSection Settings { get; set; }

		protected string ConfigurationSectionName { get; set; }
		#endregion

		#region Properties : Public

		public Collection<string> ManagerNames { get; } = new Collection<string>();

		public SysWorkspace Workspace { get; }

		public  AppConnection AppConnection { get; }

		[Obsolete("7.9.1 | This property will be deleted")]
		public UserConnection UserConnection { get; set; }

		#endregion

		#region Constructors: Public
		[Obsolete("7.9.1 | Use constructor with AppConnection parameter")]
		public SchemaManagerProvider(SysWorkspace workspace) {
			Workspace = workspace;
		}

		#endregion

		#region Constructors: Public
		public SchemaManagerProvider(AppConnection appConnection) {
			Workspace = appConnection.Workspace;
			AppConnection = appConnection;
		}

		#endregion

		#region IManagerProvider Members

		IEnumerable<string> ISchemaManagerProvider.ManagerNames => ManagerNames;

		#endregion

		/// <summary>
		/// A node id other than this node's marks the manager named in the channel as pending, so
		/// this node refreshes it on its next lookup.
		/// </summary>
		private static void ProcessPubSubServerMessage(string pubSubChannel, string applicationNodeId) {
			string managerKey = pubSubChannel.RightOf(PubSubChannelPrefix);
			if (applicationNodeId != ApplicationNodeId) {
				AddPendingRefresh(managerKey);
			}
		}

		private static bool IsSystemSchemaManager(ISchemaManager schemaManager) {
			return _systemSchemaManagers.Keys.Contains(schemaManager.Name);
		}

		/// <summary>
		/// A name is marked only if its manager has already been created; a name with no entry or
		/// an unevaluated Lazy is left alone. TryAdd keeps the existing lock object when the name
		/// is already pending.
		/// </summary>
		private static void AddPendingRefresh(string managerName) {
			if (_schemaManagers.TryGetValue(managerName, out Lazy<ISchemaManager> schemaManager)
					&& schemaManager.IsValueCreated) {
				var o = new object();
				_ = _pendingManagersForRefresh.TryAdd(managerName, o);
			}
		}

		/// <summary>
		/// A null result tells InitializeSchemaManager that the name is not a system manager and
		/// that configuration must be used.
		/// </summary>
		private ISchemaManager InitializeSystemSchemaManager(string systemSchemaManagerName) {
			ISchemaManager schemaManager = null;
			if (_systemSchemaManagers.TryGetValue(systemSchemaManagerName, out Type type)) {
				schemaManager = (ISchemaManager)Activator.CreateInstance(type);
				schemaManager.Initialize(this, null);
			}
			return schemaManager;
		}

		/// <summary>
		/// For example, EntitySchemaManager gives the group key EntitySchemaManagerCachingGroupKey
		/// and the item key EntitySchemaManagerCachingKey.
		/// </summary>
		private string GetSchemaManagerCachingGroupKey(string schemaManagerName) {
			return $"{schemaManagerName}CachingGroupKey";
		}

		private string GetSchemaManagerCachingKey(string schemaManagerName) {
			return $"{schemaManagerName}CachingKey";
		}

		/// <summary>
		/// Non-optimized mode: under the lock, the whole caching group is expired in the workspace
		/// cache, and the changed manager is then put back in the local-only store.
		/// </summary>
		private void OnCachedSchemaManagerChanged(object sender, EventArgs e) {
			var schemaManager = (ISchemaManager)sender;
			lock (_schemaManagerLockObject) {
				string schemaManagerCachingGroupKey = GetSchemaManagerCachingGroupKey(schemaManager.Name);
				WorkspaceCache.ExpireGroup(schemaManagerCachingGroupKey);
				GetCacheStoreWithLocalCachingOnly(schemaManagerCachingGroupKey)[
						GetSchemaManagerCachingKey(schemaManager.Name)
					] =
					sender;
			}
			_log.InfoFormat(schemaManager.Name + " is changed and expired in workspace cache");
		}

		private ICacheStore GetCacheStoreWithLocalCachingOnly(string cachingGroupKey) {
			return WorkspaceCache.WithLocalCachingOnly(cachingGroupKey, true);
		}

		/// <summary>
		/// Other nodes compare the published node id with their own in ProcessPubSubServerMessage.
		/// </summary>
		private void OnSchemaManagerChanged(object sender, EventArgs e) {
			var schemaManager = (ISchemaManager)sender;
			var pubSubChannel = PubSubChannelPrefix + schemaManager.Name;
			PubSubServer.Publish(pubSubChannel, ApplicationNodeId);
		}

		/// <summary>
		/// PageSchemaManager gets the in-code element; any other name is looked up in Settings, so
		/// Initialize must have run first.
		/// </summary>
		private SchemaManagerProviderConfigurationElement GetManagerType(string name) {
			return name != PageSchemaManagerName 
				? Settings.ManagerTypes[name]
				: _pageSchemaManagerConfigurationElement.Value;
		}

		/// <summary>
		/// System managers are tried first. Otherwise the configured type is resolved from the DI
		/// container when UseSchemaManagersDI is on (never for PageSchemaManager), or created with
		/// Activator. In both cases it is initialized with its configuration element.
		/// </summary>
		private ISchemaManager InitializeSchemaManager(string managerName) {
			ISchemaManager schemaManager = InitializeSystemSchemaManager(managerName);
			if (schemaManager != null) {
				return schemaManager;
			}
			var managerType = GetManagerType(managerName);
			Type type = managerType.ManagerType;
			schemaManager = GlobalAppSettings.UseSchemaManagersDI && managerName != PageSchemaManagerName
				? (ISchemaManager) CoreApiContainer.Resolve(type)
				: (ISchemaManager) Activator.CreateInstance(type);
			schemaManager.Initialize(this, managerType);
			return schemaManager;
		}

		private ICacheStore GetCacheStore(string managerName) {
			string schemaManagerCachingGroupKey = GetSchemaManagerCachingGroupKey(managerName);
			return GetCacheStoreWithLocalCachingOnly(schemaManagerCachingGroupKey);
		}

		private ISchemaManager GetCachedManager(string managerName) {
			string schemaManagerCachingKey = GetSchemaManagerCachingKey(managerName);
			return GetCacheStore(managerName)[schemaManagerCachingKey] as ISchemaManager;
		}

		private void SaveManagerInCache(string managerName, ISchemaManager manager) {
			string schemaManagerCachingKey = GetSchemaManagerCachingKey(managerName);
			GetCacheStore(managerName)[schemaManagerCachingKey] = manager;
		}

		/// <summary>
		/// The factory runs inside the Lazy, so the Changed handler and the subscription are
		/// attached once per stored manager.
		/// </summary>
		private ISchemaManager GetSchemaManager(string managerName) {
			Lazy<ISchemaManager> lazy = _schemaManagers.GetOrAdd(managerName, x => new Lazy<ISchemaManager>(() => {
					ISchemaManager schemaManager = InitializeSchemaManager(managerName);
					if (GlobalAppSettings.WebFarmEnabled && !IsSystemSchemaManager(schemaManager)) {
						schemaManager.Changed += OnSchemaManagerChanged;
						string pubSubChannel = PubSubChannelPrefix + managerName;
						PubSubServer.Subscribe(pubSubChannel, ProcessPubSubServerMessage);
					}
					return schemaManager;
				}
			));
			// The pending check runs on every lookup, not only when the manager is created.
			RefreshManagerIfPending(lazy.Value);
			return lazy.Value;
		}

		/// <summary>
		/// The first TryGetValue takes no lock. Under the name's lock, ContainsKey is checked again
		/// so that only one caller refreshes; callers that were waiting find the name removed and
		/// skip the refresh.
		/// </summary>
		private void RefreshManagerIfPending(ISchemaManager manager) {
			if (_pendingManagersForRefresh.TryGetValue(manager.Name, out object o)) {
				lock (o) {
					if (_pendingManagersForRefresh.ContainsKey(manager.Name)) {
						manager.SetProvider(this); 
						if (!IsSystemSchemaManager(manager)) {
							manager.RefreshItems();
						}
						_ = _pendingManagersForRefresh.TryRemove(manager.Name, out object _);
					}
				}
			}
		}

		internal virtual void ClearCache() {
			((ISchemaManagerProvider)this).ClearCache();
		}

		/// <remarks>
		/// It's called in DI container registration when store and configuration providers
		/// are registered to ensure initialization before external users really needs it.
		/// </remarks>
		internal void RefreshSchemaManagers() {
			// In optimized mode RefreshManager only marks names pending, so this queues refreshes
			// for the configured managers and the system managers.
			ManagerNames.ForEach(RefreshManager);
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				_systemSchemaManagers.Keys.ForEach(RefreshManager);
			}
		}

		/// <summary>
		/// Optimized mode keeps managers in the static dictionary, so there is nothing to clear
		/// here. Otherwise each name's cache entry is set to null, so GetManager builds a new
		/// manager.
		/// </summary>
		void ISchemaManagerProvider.ClearCache() {
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				return;
			}
			ManagerNames.ForEach(managerName => SaveManagerInCache(managerName, null));
		}

		/// <summary>
		/// Gets schema manager instance with the specified key.
		/// </summary>
		/// <param name="managerName">Name of manager.</param>
		public virtual ISchemaManager GetManager(string managerName) {
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				return GetSchemaManager(managerName);
			}
			// This path only: for example, EntitySchemaManager_New is looked up as
			// EntitySchemaManager.
			if (managerName.Contains("_New")) {
				managerName = managerName.Replace("_New", string.Empty);
			}
			// The lock-free read serves the common case; the second read inside the lock stops two
			// threads from both building the manager.
			ISchemaManager cachedManager = GetCachedManager(managerName);
			if (cachedManager != null) {
				return cachedManager;
			}
			lock (_schemaManagerLockObject) {
				cachedManager = GetCachedManager(managerName);
				if (cachedManager != null) {
					return cachedManager;
				}
				_log.InfoFormat("Initializing " + managerName);
				ISchemaManager manager = InitializeSchemaManager(managerName);
				// The handler is attached before caching, so later changes expire the group and
				// store the manager again.
				manager.Changed += OnCachedSchemaManagerChanged;
				SaveManagerInCache(managerName, manager);
				return manager;
			}
		}

		/// <summary>
		/// Gets schema manager instance with dynamic generic argument type.
		/// </summary>
		public T GetManager<T>() {
			// Uses the type's simple name, so GetManager<EntitySchemaManager>() looks up
			// EntitySchemaManager.
			return (T)GetManager(typeof(T).Name);
		}

		/// <summary>
		/// Initializes schema manager provider.
		/// </summary>
		public void Initialize(ConfigurationSection schemaManagerProviderConfigurationSection) {
			// A section of any other type throws InvalidCastException on this cast.
			Settings = (SchemaManagerProviderConfigurationSection) schemaManagerProviderConfigurationSection;
			ManagerNames.Clear();
			foreach (SchemaManagerProviderConfigurationElement managerElement in Settings.ManagerTypes) {
				ManagerNames.Add(managerElement.Name);
			}
			// PageSchemaManager is added after the configured names because its element comes from
			// code.
			ManagerNames.Add(PageSchemaManagerName);
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				RefreshSchemaManagers();
				return;
			}
			ClearCache();
		}

		/// <summary>
		/// Refreshes schemas.
		/// </summary>
		public void RefreshManager(string managerName) {
			// Only marks the name; RefreshItems runs on the next GetManager call for that name.
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				//refresh is optimized
				AddPendingRefresh(managerName);
				return;
			}

			// A manager that is not cached is skipped. After a refresh it is stored again under
			// its key.
			ISchemaManager manager = GetCachedManager(managerName);
			if (manager == null) {
				return;
			}
			manager.RefreshItems();
			SaveManagerInCache(managerName, manager);
		}
	}
	#endregion
}
