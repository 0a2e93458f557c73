/*
 * Keyed data item that supports reading all entries, try-get, reloading one key and expiration.
 */
namespace DorraVex.Core.SystemSettings.DataProvider
{
	using System.Collections.Generic;

	internal interface IDataItem<TKey, TValue>
	{

		#region Methods: Public

		Dictionary<TKey, TValue> GetAll();

		bool TryGet(TKey key, out TValue value);
			
		bool TryReload(TKey key);

		void Expire();

		#endregion
	}
}
