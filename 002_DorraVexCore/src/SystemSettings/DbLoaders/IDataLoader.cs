/*
 * Loader that returns all entries as a dictionary, or one value by key.
 */
namespace DorraVex.Core.SystemSettings.DbLoaders
{
	using System.Collections.Generic;

	internal interface IDataLoader<TKey, TValue>
	{
		Dictionary<TKey, TValue> LoadAll();

		TValue Load(TKey key);
	}
}
