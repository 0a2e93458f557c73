/*
 * Keeps cached dictionaries in a static ConcurrentDictionary keyed by cache name, so the cache is
 * shared process-wide, and pairs each entry with its own lock object. When a pub/sub server is
 * supplied, ExpireCache publishes an expiry message on one channel. Other nodes that receive it
 * clear their local value for that name and skip messages carrying their own node id. Without a
 * server the cache is purely local and ExpireCache does nothing.
 */
using DorraVex.Common;
using DorraVex.Common.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DorraVex.Core.SystemSettings.Cache
{
	internal class SysSettingsMemoryCacheProvider : BaseSysSettingsCacheProvider
	{
		/// <summary>
		/// Once created, an entry stays in the dictionary. SetCache and RemoveCache change Value
		/// rather than replacing the entry, so the Lock returned for a name never changes.
		/// </summary>
		private class CacheItem
		{
			public object Value { get; set; }
			public object Lock { get; } = new object();
		}

		/// <summary>
		/// Static, so every provider instance in this process shares one id. ApplicationNodeId adds
		/// the tenant id to it.
		/// </summary>
		private static Guid _nodeId = Guid.NewGuid();

		private class SyncSysSettingsCacheMessage
		{
			public string CacheName { get; set; }
			public string Message { get; set; }
			public string NodeId { get; set; }
		}

		private const string _expireCacheMessage = "ExpireCache";
		private const string _channelName = "MemoryCacheDataProviderChannel";
		/// <summary>
		/// Static and shared by every provider instance in the process.
		/// </summary>
		private static readonly ConcurrentDictionary<string, CacheItem> _cache = new ConcurrentDictionary<string, CacheItem>();

		public SysSettingsMemoryCacheProvider(IPubSubServer server)
		{
			Server = server;
			Init();
		}

		/// <summary>
		/// Builds a new settings object on each access. TypeNameHandling.None keeps type names out
		/// of the JSON.
		/// </summary>
		private static JsonSerializerSettings JsonSerializerSettings =>
			new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.None
			};

		private static string ApplicationNodeId => GlobalAppSettings.TenantId + "_" + _nodeId;

		private IPubSubServer Server { get; }

		private void Init()
		{
			if (Server != null)
			{
				// Each construction with a server empties the shared static cache, discarding
				// entries loaded by earlier instances.
				_cache.Clear();
				Server.Subscribe(_channelName, OnMessageReceived);
			}
		}

		private void OnMessageReceived(string channelName, string message)
		{
			var syncMessage = Json.DeserializeObject<SyncSysSettingsCacheMessage>(message,
				JsonSerializerSettings);

			// The publishing node has already updated its own copy, for example TryReload sets the
			// new dictionary right after expiring, so its own message is skipped.
			if (syncMessage.NodeId == ApplicationNodeId)
			{
				return;
			}

			if (syncMessage.Message == _expireCacheMessage)
			{
				lock (GetLocker(syncMessage.CacheName))
				{
					// Setting Value to null makes the next read on this node reload from the
					// loader.
					RemoveCache(syncMessage.CacheName);
				}
			}
		}

		private CacheItem GetCacheItem(string cacheName)
		{
			return _cache.GetOrAdd(cacheName, x => new CacheItem());
		}

		/// <summary>
		/// AddOrUpdate keeps an existing entry and its lock, and it returns the item produced by
		/// one of the two factories, which is never null here, so the result is true.
		/// </summary>
		protected override bool RemoveCache(string cacheName)
		{
			return _cache.AddOrUpdate(cacheName, x => new CacheItem
			{
				Value = null
			}, (key, cacheItem) =>
			{
				cacheItem.Value = null;
				return cacheItem;
			}) != null;
		}

		/// <summary>
		/// Creates an empty entry on first access and returns null. The cast throws
		/// InvalidCastException if the name holds a dictionary of other types.
		/// </summary>
		protected override Dictionary<TKey, TValue> GetCache<TKey, TValue>(string cacheName)
		{
			var cacheItem = GetCacheItem(cacheName);
			return (Dictionary<TKey, TValue>)cacheItem.Value;
		}

		protected override object GetLocker(string cacheName)
		{
			return GetCacheItem(cacheName).Lock;
		}

		protected override void SetCache<TKey, TValue>(string cacheName, Dictionary<TKey, TValue> cache)
		{
			_cache.AddOrUpdate(cacheName, x => new CacheItem
			{
				Value = cache
			}, (key, cacheItem) =>
			{
				cacheItem.Value = cache;
				return cacheItem;
			});
		}

		/// <summary>
		/// Only notifies other nodes. The local value is cleared by RemoveCache, which Expire calls
		/// first.
		/// </summary>
		protected override void ExpireCache(string cacheName)
		{
			if (Server == null)
			{
				return;
			}

			var syncMessage = Json.SerializeObject(new SyncSysSettingsCacheMessage
			{
				CacheName = cacheName,
				Message = _expireCacheMessage,
				NodeId = ApplicationNodeId
			}, JsonSerializerSettings);
			Server.Publish(_channelName, syncMessage);
		}
	}
}
