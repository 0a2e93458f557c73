namespace DorraVex.Core.Store
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provides access for store data in DB.
	/// </summary>
	internal interface IPersistentStoreDBProvider
	{
		/// <summary>
		/// Gets an item from the persistent store.
		/// </summary>
		/// <param name="key">Item key.</param>
		/// <param name="groupKey">Group key by which the item is stored in the persistent store.</param>
		/// <returns>The value.</returns>
		object Get(string key, string groupKey);

		/// <summary>
		/// Adds an item in the persistent store.
		/// </summary>
		/// <param name="key">Item key.</param>
		/// <param name="value">The value.</param>
		/// <param name="groupKey">Group key by which the item is stored in the persistent store.</param>
		void Add(string key, object value, string groupKey);

		/// <summary>
		/// Removes an item from the persistent store.
		/// </summary>
		/// <param name="key">Item key.</param>
		/// <param name="groupKey">Group key by which the item is stored in the persistent store.</param>
		void Remove(string key, string groupKey);

		/// <summary>
		/// Removes a group of items from the persistent store.
		/// </summary>
		/// <param name="groupKey">Group key by which the items is stored in the persistent store.</param>
		void RemoveGroup(string groupKey);

		/// <summary>
		/// Removes a group of items from the persistent store.
		/// </summary>
		/// <param name="groupKeys">Collection of group keys by which the items is stored in the persistent store.</param>
		void Remove(ICollection<Guid> groupKeys);
	}
}
