namespace DorraVex.Common
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	/// <summary>
	/// Cache of values by key that many threads can read and change at once.
	/// </summary>
	public class ThreadSafeCache<TKey, TValue>
	{

		#region Fields: Private

		private readonly ConcurrentDictionary<TKey, TValue> _items = new ConcurrentDictionary<TKey, TValue>();

		#endregion

		#region Constructors: Public

		public ThreadSafeCache() {
		}

		/// <summary>
		/// Initializes a new instance for values whose key the selector gives.
		/// </summary>
		public ThreadSafeCache(Func<TValue, TKey> keySelector) {
			KeySelector = keySelector;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gives the key of a value; null when the cache was made without one.
		/// </summary>
		public Func<TValue, TKey> KeySelector { get; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Moves each value whose key has changed since it was cached to its current key.
		/// </summary>
		private void Rekey() {
			foreach (KeyValuePair<TKey, TValue> item in _items) {
				TKey key = KeySelector(item.Value);
				if (!Equals(key, item.Key) && _items.TryRemove(item.Key, out TValue _) && key != null) {
					_items[key] = item.Value;
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the value of the key, or the default value when the key is not cached.
		/// </summary>
		public TValue Find(TKey key) {
			if (key == null) {
				return default(TValue);
			}
			if (_items.TryGetValue(key, out TValue value) && (KeySelector == null || Equals(KeySelector(value), key))) {
				return value;
			}
			if (KeySelector != null) {
				Rekey();
			}
			return _items.TryGetValue(key, out value) ? value : default(TValue);
		}

		/// <summary>
		/// Returns the value of the key, made by the factory and cached when the key is not cached.
		/// </summary>
		public TValue FindAndAdd(TKey key, Func<TValue> valueFactory) {
			return _items.GetOrAdd(key, cacheKey => valueFactory());
		}

		/// <summary>
		/// Caches the value under the key, replacing the value cached before.
		/// </summary>
		public void Add(TKey key, TValue value) {
			_items[key] = value;
		}

		/// <summary>
		/// Removes the key from the cache.
		/// </summary>
		public void Remove(TKey key) {
			if (key == null) {
				return;
			}
			_items.TryRemove(key, out TValue _);
			if (KeySelector != null) {
				foreach (KeyValuePair<TKey, TValue> item in _items) {
					if (Equals(KeySelector(item.Value), key)) {
						_items.TryRemove(item.Key, out TValue _);
					}
				}
			}
		}

		/// <summary>
		/// Removes all keys from the cache.
		/// </summary>
		public void Clear() {
			_items.Clear();
		}

		#endregion

	}
}
