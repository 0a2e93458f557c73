/*
 * Lazily computes and caches one value. The second check under the lock lets only one caller run
 * func. If func throws, nothing is cached, so the next call retries.
 */
using System;

namespace DorraVex.Core.Process
{
	class ValueCache<TValue>
	{
		private readonly object _locker = new object();
		private TValue _cachedValue;
		private bool _isInitialized;

		public TValue GetOrInitValue(Func<TValue> func) {
			if (_isInitialized) {
				return _cachedValue;
			}
			lock (_locker) {
				if (_isInitialized) {
					return _cachedValue;
				}
				TValue value = func.Invoke();
				_cachedValue = value;
				_isInitialized = true;
			}
			return _cachedValue;
		}
	}
}
