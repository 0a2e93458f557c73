using System.Configuration;

namespace DorraVex.Core {
	using Common;

	/// <summary>
	/// Группа секций из web.config для конфигурации сайта на ASP.NET.
	/// </summary>
	public class AppConfigurationSectionGroup : ConfigurationSectionGroup {
		
		#region Fields: Private

		/// <summary>
		/// An override assigned through the internal setter; while null, reads fall through to the
		/// loaded "features" section on every access, never caching it.
		/// </summary>
		private ConfigurationSection _featuresConfigurationSection;
		/// <summary>
		/// Caches the loaded section on first read; the internal setter can replace it, and
		/// assigning null makes the next read reload from Sections.
		/// </summary>
		private ConfigurationSection _fileDesignModeSection;
		/// <summary>
		/// Same lazy caching as the design-mode section; the cast on first read throws if the
		/// "serviceBus" entry is declared with another section type.
		/// </summary>
		private ServiceBusConfigurationSection _serviceBusSection;
		private string _appBinDirectory;
		private string _appDataDirectory;
		private string _appResourcesDirectory;
		private string _appTempDirectory;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Секция, указывающая на нужно ли включать настройки дат.
		/// </summary>
		[ConfigurationProperty("entitiesWithDateColumn", IsRequired = true)]
		internal ConfigurationSection EntitiesWithDateColumnSection {
			// Returns null when the "entitiesWithDateColumn" section is not declared in the group;
			// the IsRequired attribute on a group property is not enforced by this lookup.
			get {
				return Sections["entitiesWithDateColumn"];
			}
		}

		/// <summary>
		/// Gets or sets Конфигурация приложения,
		/// содержащая в себе данные об расположении исходных бинарников, ресурсов.
		/// </summary>
		public System.Configuration.Configuration RootConfiguration {
			// Not set anywhere in this class; stays null until a caller assigns it.
			get;
			set;
		}

		/// <summary>
		/// Секция с системными настройками.
		/// </summary>
		[ConfigurationProperty("sysSettings", IsRequired = true)]
		public ConfigurationSection SysSettingsConfigurationSection {
			get {
				return Sections["sysSettings"];
			}
		}

		/// <summary>
		/// Секция, описывающая функциональность продукта, которая может быть
		/// включена или выключена по необходимости.
		/// </summary>
		[ConfigurationProperty("features", IsRequired = true)]
		public ConfigurationSection FeaturesConfigurationSection {
			get {
				// Unlike the other cached sections, this getter does not store the lookup, so only
				// an explicitly set override is retained.
				return _featuresConfigurationSection ?? Sections["features"];
			}
			internal set {
				_featuresConfigurationSection = value;
			}
		}

		/// <summary>
		/// Секция с парами типов менеджеров и имен классов.
		/// </summary>
		[ConfigurationProperty("managers", IsRequired = true)]
		public ConfigurationSection ManagerProviderConfigurationSection {
			get {
				return Sections["managers"];
			}
		}
		
		/// <summary>
		/// Секция с парами типов и имен классов элементов схем.
		/// </summary>
		[ConfigurationProperty("pageSchemaControlTypes", IsRequired = true)]
		public ConfigurationSection PageSchemaControlTypesConfigurationSection {
			get {
				return Sections["pageSchemaControlTypes"];
			}
		}
		
		/// <summary>
		/// Секция с парами типов и имен классов менеджеров схем.
		/// </summary>
		[ConfigurationProperty("schemaManagers", IsRequired = true)]
		public ConfigurationSection SchemaManagerProviderConfigurationSection {
			get {
				return Sections["schemaManagers"];
			}
		}
		
		/// <summary>
		/// Секция с парами типов и имен внешних источников данных для хранилищ.
		/// </summary>
		[ConfigurationProperty("storeDataAdapters", IsRequired = true)]
		public ConfigurationSection StoreDataAdaptersConfigurationSection {
			get {
				return Sections["storeDataAdapters"];
			}
		}
		
		/// <summary>
		/// Секция с парами типов и имен классов кеширующих адаптеров для хранилищ.
		/// </summary>
		[ConfigurationProperty("storeCacheAdapters", IsRequired = true)]
		public ConfigurationSection StoreCacheAdaptersConfigurationSection {
			get {
				return Sections["storeCacheAdapters"];
			}
		}

		/// <summary>
		/// Группа секций с настройками БД.
		/// </summary>
		[ConfigurationProperty("db", IsRequired = true)]
		public ConfigurationSectionGroup DBConfigurationSectionGroup {
			get {
				return SectionGroups["db"];
			}
		}

		/// <summary>
		/// Группа секций с настройками ресурсов.
		/// </summary>
		[ConfigurationProperty("resources", IsRequired = true)]
		public ConfigurationSectionGroup ResourcesConfigurationSectionGroup {
			get {
				return SectionGroups["resources"];
			}
		}

		/// <summary>
		/// Секция с настройками аутентификации.
		/// </summary>
		[ConfigurationProperty("auth", IsRequired = true)]
		public ConfigurationSection Authentication {
			get {
				return Sections["auth"];
			}
		}

		/// <summary>
		/// Файловый режим для дизайнера.
		/// </summary>
		[ConfigurationProperty("fileDesignMode", IsRequired = true)]
		public ConfigurationSection FileDesignModeSection {
			get {
				// The first non-null lookup is kept, so later changes to Sections are not seen
				// until the setter replaces the cached value.
				return _fileDesignModeSection ?? (_fileDesignModeSection = Sections["fileDesignMode"]);
			}
			internal set{
				_fileDesignModeSection = value;
			}
		}

		/// <summary>
		/// Секция с настройками шины сообщений.
		/// </summary>
		[ConfigurationProperty("serviceBus", IsRequired = true)]
		public ServiceBusConfigurationSection ServiceBusSection {
			get {
				// After the first successful lookup, the cached instance is returned even if the
				// underlying section collection changes.
				return _serviceBusSection
					?? (_serviceBusSection = (ServiceBusConfigurationSection)Sections["serviceBus"]);
			}
			internal set {
				_serviceBusSection = value;
			}
		}

		/// <summary>
		/// Директория с исходными бинарниками приложения.
		/// </summary>
		public string AppBinDirectory {
			get {
				// Null until Initialize is called; nothing in this group derives the directory
				// from RootConfiguration.
				return _appBinDirectory;
			}
		}

		/// <summary>
		/// Physical path for additional application files; null until Initialize is called.
		/// </summary>
		public string AppDataDirectory {
			get {
				return _appDataDirectory;
			}
		}

		/// <summary>
		/// Physical application path passed to Initialize; null before that call.
		/// </summary>
		public string AppResourcesDirectory {
			get {
				return _appResourcesDirectory;
			}
		}

		/// <summary>
		/// Директория с временными файлами приложения.
		/// </summary>
		public string AppTempDirectory {
			get {
				return _appTempDirectory;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Инициирует экземпляр конфигурации группы секций
		/// с настройками основного приложения.
		/// </summary>
		/// <param name="binDirectory">Директория, содержащая бинарники приложения.</param>
		/// <param name="dataDirectory">Физический путь дополнительных файлов приложения.</param>
		/// <param name="resourcesDirectory">Физический путь к приложению.</param>
		/// <param name="tempDirectory">Директория, содержащая temp-файлы приложения.</param>
		public void Initialize(string binDirectory, string dataDirectory, string resourcesDirectory, string tempDirectory) {
			// Values are stored as given, without validation or normalization; null or empty paths
			// are accepted, and calling again overwrites all four.
			_appBinDirectory = binDirectory;
			_appDataDirectory = dataDirectory;
			_appResourcesDirectory = resourcesDirectory;
			_appTempDirectory = tempDirectory;
		}

		#endregion

	}
}
