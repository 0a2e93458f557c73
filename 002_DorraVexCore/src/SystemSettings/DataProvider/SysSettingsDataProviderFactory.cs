/*
 * Decides how system settings are read, through a lazily created process-wide singleton that holds
 * an optional configuration. With no configuration, Create returns a provider that queries the
 * database on every call. With one, a non-null result from DataProviderCreator is used. Otherwise
 * a cache-backed provider is built around whatever CacheProviderCreator returns.
 */
using DorraVex.Core.SystemSettings.Cache;
using System;

namespace DorraVex.Core.SystemSettings.DataProvider
{
	internal class SysSettingsDataProviderFactoryConfig
	{
		public Func<ISysSettingsCacheProvider> CacheProviderCreator { get; set; }
		public Func<ISysSettingsDataProvider> DataProviderCreator { get; set; }
	}

	internal class SysSettingsDataProviderFactory : ISysSettingsDataProviderFactory
	{
		private static readonly object _lock = new object();
		private SysSettingsDataProviderFactoryConfig _config;
		private static ISysSettingsDataProviderFactory _instance;

		private SysSettingsDataProviderFactory()
		{
		}

		/// <summary>
		/// Uses double-checked locking, so concurrent first calls still create only one instance.
		/// </summary>
		internal static ISysSettingsDataProviderFactory Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_lock)
					{
						if (_instance == null)
						{
							_instance = new SysSettingsDataProviderFactory();
						}
					}
				}
				return _instance;
			}
		}

		private ISysSettingsDataProvider CreateDataProviderByConfig()
		{
			return _config?.DataProviderCreator?.Invoke();
		}

		private ISysSettingsCacheProvider CreateCacheProviderByConfig()
		{
			return _config?.CacheProviderCreator?.Invoke();
		}

		public void Configure(SysSettingsDataProviderFactoryConfig config)
		{
			// Replaces the whole configuration. Only later Create calls see it, and providers
			// already returned keep what they were built with.
			_config = config;
		}

		/// <summary>
		/// Example: with a configuration whose DataProviderCreator is null and whose
		/// CacheProviderCreator returns a memory cache provider, Create returns a
		/// SysSettingsCacheDataProvider over that provider.
		/// </summary>
		public ISysSettingsDataProvider Create(UserConnection userConnection)
		{
			if (_config == null)
			{
				return new SysSettingsDbDataProvider(userConnection);
			}

			ISysSettingsDataProvider dataProvider = CreateDataProviderByConfig();
			if (dataProvider != null)
			{
				return dataProvider;
			}

			ISysSettingsCacheProvider cacheProvider = CreateCacheProviderByConfig();
			// Reached only when a configuration exists and it either has no data provider creator
			// or that creator returned null.
			return new SysSettingsCacheDataProvider(userConnection, cacheProvider);
		}
	}
}
