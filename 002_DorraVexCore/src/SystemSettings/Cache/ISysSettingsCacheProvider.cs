/*
 * Named caches of system settings data. Each call takes a cache name and a loader, and TValue must
 * be a cloneable reference type. It supports get-all, try-get and try-reload by key, and expiring
 * a whole named cache.
 */
namespace DorraVex.Core.SystemSettings.Cache
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Store;
	using DorraVex.Core.SystemSettings.DbLoaders;

	internal interface ISysSettingsCacheProvider
	{
		Dictionary<TKey, TValue> GetAll<TKey, TValue>(string cacheName, IDataLoader<TKey, TValue> loader)
			where TValue : class, ICloneable;

		bool TryGet<TKey, TValue>(string cacheName, TKey key, out TValue value, IDataLoader<TKey, TValue> loader)
			where TValue : class, ICloneable;

		bool TryReload<TKey, TValue>(string cahceName, TKey key, IDataLoader<TKey, TValue> loader)
			where TValue : class, ICloneable;

		void Expire(string cacheName);
	}
}
