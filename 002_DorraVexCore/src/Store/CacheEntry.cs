/*
 * A cache entry whose Value setter also stamps SyncDate with the current UTC time, so the date
 * records the last write to Value.
 */
namespace DorraVex.Core.Store
{
	using System;

	/// <summary>
	/// Represents an entry in the local cache.
	/// </summary>
	internal class CacheEntry : ICacheEntry
	{
		private object _value;

		internal DateTimeOffset SyncDate { get; set; }

		public string Key { get; set; }

		public object Value
		{
			get => _value;
			set
			{
				_value = value;
				SyncDate = DateTime.UtcNow;
			}
		}

		public DateTimeOffset? AbsoluteExpiration { get; set; }

		public TimeSpan? SlidingExpiration { get; set; }
	}
}
