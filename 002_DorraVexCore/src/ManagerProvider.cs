/*
 * Creates and caches managers by name, building each one from a configuration element that gives
 * its type and scope. Initialize should run first: it stores the configuration section and fills
 * ManagerNames with the names whose scope matches, plus the page schema control type manager name.
 * On a cache miss, GetManager takes a lock, checks the cache again, resolves the configuration
 * element and constructs the manager by reflection. It then calls the manager's Initialize with
 * this provider and caches it. Clear empties each cached manager and then the cache, under the
 * same lock.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Configuration;
	using System.Reflection;

	#region Class: ManagerProvider

	/// <summary>
	/// Поставщик менеджера.
	/// </summary>
	public class ManagerProvider
	{

		#region Constants
		
		/// <summary>
		/// Name of the one manager whose configuration element is built in code rather than read
		/// from the section; GetManagerType and Initialize both handle it separately.
		/// </summary>
		public const string PageSchemaControlTypeManagerName = "PageSchemaControlTypeManager";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public ManagerProvider(AppConnection appConnection)
		{
			AppConnection = appConnection;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Кэш менеджеров.
		/// </summary>
		protected IDictionary<string, IManager> Managers {
			// A concurrent dictionary, so the unlocked TryGetValue in GetManager can run while
			// another thread adds under the lock.
			get;
		} = new ConcurrentDictionary<string, IManager>();

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Параметры настроек в конфигурационном файле.
		/// </summary>
		protected ManagerProviderConfigurationSection Settings {
			get;
			set;
		}

		/// <summary>
		/// Имя секции <see cref="ManagerProviderConfigurationSection"/> в конфигурационном файле.
		/// </summary>
		protected string ConfigurationSectionName {
			get;
			set;
		}

		#endregion

		#region Properties: Public
		
		public AppConnection AppConnection { get; }

		/// <summary>
		/// Holds names only and creates no managers; Initialize rebuilds it on each call.
		/// </summary>
		public Collection<string> ManagerNames { get; } = new Collection<string>();

		/// <summary>
		/// Пользовательское соединение.
		/// </summary>
		public UserConnection UserConnection {
			get;
			set;
		}

		#endregion

		#region Static fields: Private

		/// <summary>
		/// Получает экземпляр конфигурационного элемента для функциональности <see cref="PageSchemaControlTypeManager"/> .
		/// </summary>
		private static readonly Lazy<ManagerProviderConfigurationElement> _pageSchemaControlConfigurationElement =
			new Lazy<ManagerProviderConfigurationElement>(() => {
				// Built once per process, on first request; ManagerType is null when the web
				// controls assembly is not available or does not contain the type.
				return new ManagerProviderConfigurationElement {
					Name = PageSchemaControlTypeManagerName,
					Scope = ManagerScope.app,
					ManagerType = WebControlsAssemblyProvider.Assembly?.GetType("DorraVex.UI.WebControls.PageSchemaControlTypeManager")
				};
			});

		#endregion

		/// <summary>
		/// Serialises creation in GetManager and the clear-all in Clear, so each name gets at most
		/// one constructed manager between clears.
		/// </summary>
		private readonly object _managersLock = new object();

		#region Methods: Private

		/// <summary>
		/// Возвращает настройки менеджера по имени.
		/// </summary>
		/// <param name="name">Имя менеджера.</param>
		/// <returns>Настройки менеджера.</returns>
		private ManagerProviderConfigurationElement GetManagerType(string name) {
			if (name == PageSchemaControlTypeManagerName) {
				return _pageSchemaControlConfigurationElement.Value;
			}
			// Every other name is read from Settings, which Initialize sets, so this needs
			// Initialize to have run.
			return Settings.ManagerTypes[name];
		}

		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Инициализирует поставщик менеджеров.
		/// </summary>
		public void Initialize(ConfigurationSection managerProviderConfigurationSection, ManagerScope scope)
		{
			Settings = (ManagerProviderConfigurationSection) managerProviderConfigurationSection;
			// Clearing first lets Initialize run again with another scope without keeping names
			// from the previous call.
			ManagerNames.Clear();
			foreach (ManagerProviderConfigurationElement managerType in Settings.ManagerTypes)
			{
				if (managerType.Scope == scope)
				{
					ManagerNames.Add(managerType.Name);
				}
			}
			// Added whatever the scope, because its element does not come from the section.
			ManagerNames.Add(PageSchemaControlTypeManagerName);
		}

		/// <summary>
		/// Returns an initialized manager instance of the specified type.
		/// </summary>
		/// <param name="name">Имя менеджера.</param>
		/// <returns>Менеджер.</returns>
		public IManager GetManager(string name) {
			IManager manager;
			// Fast path for managers already built, taken without the lock.
			if (Managers.TryGetValue(name, out manager)) {
				return manager;
			}
			lock (_managersLock) {
				// Second check after taking the lock: another thread may have built the manager in
				// between, and Managers.Add would throw on the duplicate key.
				if (Managers.TryGetValue(name, out manager)) {
					return manager;
				}

				ManagerProviderConfigurationElement managerType = GetManagerType(name);
				Type getType = managerType.ManagerType;
				ConstructorInfo constructorWithConnection =
					getType.GetConstructor(new[] { typeof(AppConnection) });
				// A constructor taking AppConnection is preferred; otherwise Activator uses the
				// parameterless constructor.
				if (constructorWithConnection == null) {
					manager = (IManager) Activator.CreateInstance(getType);
				} else {
					manager = (IManager) constructorWithConnection.Invoke(new object[] { AppConnection });
				}
				// The manager is initialised before it is cached, so the fast path never returns
				// one that has not been initialised.
				manager.Initialize(this, managerType);
				Managers.Add(name, manager);
				return manager;
			}
		}
		
		/// <summary>
		/// Очищает кэш.
		/// </summary>
		public void Clear() {
			lock (_managersLock) {
				foreach (var manager in Managers) {
					// Each manager clears its own collections before the cache drops it.
					manager.Value.Clear();
				}
				Managers.Clear();
			}
		}

		#endregion

	}

	#endregion

}
