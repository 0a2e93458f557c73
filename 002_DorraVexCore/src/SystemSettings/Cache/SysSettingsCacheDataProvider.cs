/*
 * Ties each of the four settings collections to its own named slot in a shared
 * ISysSettingsCacheProvider. CacheItem holds only a cache name, the provider and a loader, and
 * forwards every IDataItem call to the provider. It passes the loader along so the provider can
 * fill the slot when it is empty. SysSettingsCacheDataProvider builds one CacheItem per
 * collection, with a fixed name and a loader built by its base class.
 */
using System;
using DorraVex.Core.SystemSettings.Cache;
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.DbLoaders;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Cache
{
	/// <summary>
	/// Keeps no data of its own. Two CacheItems with the same name and provider read and write the
	/// same cached dictionary.
	/// </summary>
	internal class CacheItem<TKey, TValue> : IDataItem<TKey, TValue> where TValue : class, ICloneable
	{
		internal CacheItem(string cacheName, ISysSettingsCacheProvider cacheProvider, IDataLoader<TKey, TValue> loader)
		{
			CacheName = cacheName;
			Loader = loader;
			CacheProvider = cacheProvider;
		}

		private ISysSettingsCacheProvider CacheProvider {get; }
		
		private IDataLoader<TKey, TValue> Loader {get; }

		private string CacheName { get; }

		public System.Collections.Generic.Dictionary<TKey, TValue> GetAll()
		{
			return CacheProvider.GetAll(CacheName, Loader);
		}

		public bool TryGet(TKey key, out TValue value)
		{
			return CacheProvider.TryGet(CacheName, key, out value, Loader);
		}

		public bool TryReload(TKey key)
		{
			return CacheProvider.TryReload(CacheName, key, Loader);
		}

		public void Expire()
		{
			CacheProvider.Expire(CacheName);
		}
	}
}

namespace DorraVex.Core.SystemSettings.DataProvider
{
	internal class SysSettingsCacheDataProvider : BaseSysSettingsDataProvider
	{
		internal SysSettingsCacheDataProvider(UserConnection userConnection, ISysSettingsCacheProvider cacheProvider)
			: base(userConnection)
		{
			// Each collection needs a distinct cache name, because the provider finds a stored
			// dictionary by its name alone, whatever its key and value types.
			SysSettings = new CacheItem<string, ISysSettings>("SysSettingsMetaDataCache", cacheProvider,
				SysSettingsDataLoader);
			AllSettingsValues = new CacheItem<string, SysSettingsValues>("SysSettingsValuesCache",
				cacheProvider, AllSettingsValuesDataLoader);
			AdminUnits = new CacheItem<Guid, SysAdminUnit>("SysSettingsAdminUnitsCache",
				cacheProvider, AdminUnitsDataLoader);
			SettingsRights = new CacheItem<string, ISysSettingsRights>("SysSettingsRightsCache",
				cacheProvider, SysSettingsRightsLoader);
		}
	}
}
