using System;

namespace DorraVex.Core.Store
{
	/// <summary>
	/// Interface of concurrent storage, which allows to allocate storage into logical groups.
	/// </summary>
	/// <typeparam name="TItem">Item type which is storing in the storage.</typeparam>
	internal interface IConcurrentStorage<TItem>
	{
		/// <summary>
		/// shouldSkip compares the existing item with the new one and can leave the stored item
		/// unchanged.
		/// </summary>
		void AddOrUpdate(string key, string groupKey, TItem value, Func<TItem, object> updateValueFactory,
			Func<TItem, TItem, bool> shouldSkip);

		void AddOrUpdate(string key, string groupKey, TItem value, Func<TItem, object> updateValueFactory);

		/// <summary>
		/// Keys are scoped by group key, so the same key can appear in different groups.
		/// </summary>
		TItem GetOrInit(string key, string groupKey, Func<object, object> valueFactory);

		void Remove(string key, string groupKey);

		/// <summary>
		/// castDbValueFunc turns a raw stored value into the item type.
		/// </summary>
		bool TryGetOrInitValue(string key, string groupKey, out TItem value, Func<object, object> castDbValueFunc);
	}
}
