namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	#region Class: InMemoryDistributedLock

	/// <summary>
	/// Lock by key among the threads of this application (as <see cref="PubSub.InMemoryPubSubServer"/> serves the
	/// events within it).
	/// </summary>
	internal class InMemoryDistributedLock : IDistributedLock
	{

		#region Class: LockEntry

		private class LockEntry
		{
			public readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
			public int UsageCount;
		}

		#endregion

		#region Class: Releaser

		private class Releaser : IDisposable
		{
			private readonly InMemoryDistributedLock _owner;
			private readonly string _key;
			private int _isReleased;

			public Releaser(InMemoryDistributedLock owner, string key) {
				_owner = owner;
				_key = key;
			}

			public void Dispose() {
				if (Interlocked.Exchange(ref _isReleased, 1) == 0) {
					_owner.Release(_key, true);
				}
			}
		}

		#endregion

		#region Fields: Private

		private readonly Dictionary<string, LockEntry> _entries = new Dictionary<string, LockEntry>();

		#endregion

		#region Methods: Private

		private LockEntry Acquire(string key) {
			lock (_entries) {
				if (!_entries.TryGetValue(key, out LockEntry entry)) {
					_entries[key] = entry = new LockEntry();
				}
				entry.UsageCount++;
				return entry;
			}
		}

		private void Release(string key, bool isLocked) {
			lock (_entries) {
				LockEntry entry = _entries[key];
				if (isLocked) {
					entry.Semaphore.Release();
				}
				if (--entry.UsageCount == 0) {
					_entries.Remove(key);
					entry.Semaphore.Dispose();
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Takes the lock of the key within the timeout (<see cref="DistributedLock.WaitIndefinitely"/>: without one);
		/// returns the handle that releases it, or null when the time ran out.
		/// </summary>
		public IDisposable TryLock(string key, TimeSpan timeout) {
			LockEntry entry = Acquire(key);
			bool isLocked = timeout == DistributedLock.WaitIndefinitely
				? entry.Semaphore.Wait(Timeout.Infinite)
				: entry.Semaphore.Wait(timeout);
			if (!isLocked) {
				Release(key, false);
				return null;
			}
			return new Releaser(this, key);
		}

		/// <inheritdoc />
		public void Dispose() {
		}

		#endregion

	}

	#endregion

}
