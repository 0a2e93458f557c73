namespace DorraVex.Core.Store
{
	using System.Collections.Generic;
	using Microsoft.Extensions.Caching.Memory;
	using System;

	/// <summary>
	/// Хранилище кэша в памяти для сервера распределенного кэширования.
	/// </summary>
	public class MemoryCacheStore : ICacheStore
	{
		private readonly MemoryCache _cache;
		private readonly TimeSpan _slidingExpiration;
		
		/// <summary>
		/// Создает новый экземпляр класса <see cref="MemoryCacheStore"/>.
		/// </summary>
		public MemoryCacheStore()
			: this(null, TimeSpan.FromMinutes(30.0))
		{
		}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="MemoryCacheStore"/>.
		/// </summary>
		/// <param name="name">Имя области кэширования.</param>
		/// <param name="slidingExpiration">Скользящий период.</param>
		public MemoryCacheStore(string name, TimeSpan slidingExpiration)
		{
			// Each instance creates its own MemoryCache, so separate stores never share entries.
			_cache = new MemoryCache(new MemoryCacheOptions());
			_slidingExpiration = slidingExpiration;
		}
		
		/// <summary>
		/// Возвращает или задает значение по ключу.
		/// </summary>
		/// <param name="key">Ключ, по которому расположено значение.</param>
		/// <returns>Значение объекта, если присутствует.</returns>
		public object this[string key]
		{
			// Returns null for a key that was never set or has expired.
			get => _cache.Get(key);
			// Every write resets the idle period, 30 minutes with the default constructor. Reads
			// through the getter also renew it, and an entry left unread longer than the period is
			// evicted.
			set =>
				_cache.Set(key, value, new MemoryCacheEntryOptions
				{
					SlidingExpiration = _slidingExpiration
				});
		}
		
		/// <summary>
		/// Возвращает, какое хранилище используется.
		/// </summary>
		/// <returns>Возвращается true, если используется локальный (в памяти) кеш, и false = распределенный сервис кэширования.</returns>
		public bool IsLocalCache => true;

		/// <summary>
		/// Возвращает список объектов по списку ключей.
		/// </summary>
		/// <param name="keys">Список ключей.</param>
		/// <returns>Список объектов по ключам.</returns>
		public IDictionary<string, object> GetValues(IEnumerable<string> keys)
		{
			// A null key list throws here. An empty one gives an empty raw map.
			var items = new Dictionary<string, object>();
			
			foreach (var key in keys)
			{
				// Absent keys are stored as null rather than skipped. A repeated key keeps a
				// single slot.
				items[key] = _cache.Get(key);
			}

			return CacheStoreUtilities.AdjustRawGetValuesResult(keys, items);
		}

		/// <summary>
		/// Удаляет из кеша элемент по ключу.
		/// </summary>
		/// <param name="key">Ключ для поиска элемента в кеше.</param>
		public void Remove(string key)
		{
			_cache.Remove(key);
		}

		/// <summary>
		/// Обработчик изменения настроек.
		/// </summary>
		/// <param name="parameters">Новые настройки.</param>
		public void Initialize(IDictionary<string, string> parameters)
		{
		}
	}
}
