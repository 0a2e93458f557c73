/*
 * Cache entry with a read-only key, a settable value, and absolute and sliding expirations, either
 * of which may be null.
 */
namespace DorraVex.Core.Store
{
	using System;

	#region Interface: ICacheEntry

	/// <summary>
	/// Cache entry.
	/// </summary>
	internal interface ICacheEntry
	{
		#region Properties: Public

		string Key { get; }

		object Value { get; set; }

		DateTimeOffset? AbsoluteExpiration { get; set; }

		TimeSpan? SlidingExpiration { get; set; }

		#endregion
	}

	#endregion
}
