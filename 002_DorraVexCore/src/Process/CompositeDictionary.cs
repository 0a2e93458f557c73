/*
 * Read-only view over several dictionaries that drops null sources when created. Enumeration
 * yields every entry of each source in turn, duplicate keys included.
 */
namespace DorraVex.Core.Process
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	internal class CompositeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly IReadOnlyDictionary<TKey, TValue>[] _sourceDictionaries;

		private CompositeDictionary(IReadOnlyDictionary<TKey, TValue>[] sourceDictionaries)
		{
			_sourceDictionaries = sourceDictionaries;
		}

		public static CompositeDictionary<TKey, TValue> Create(params IReadOnlyDictionary<TKey, TValue>[] sources)
		{
			return new CompositeDictionary<TKey, TValue>(sources.Where(dictionary => dictionary != null).ToArray());
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			foreach (IReadOnlyDictionary<TKey, TValue> sourceDictionary in _sourceDictionaries)
			{
				foreach (KeyValuePair<TKey, TValue> item in sourceDictionary)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Sources are searched in the order passed to Create, and the first one holding the key
		/// wins, so earlier dictionaries shadow later ones; with no match, the value is default and
		/// false is returned.
		/// </summary>
		public bool TryGetValue(TKey key, out TValue value)
		{
			foreach (IReadOnlyDictionary<TKey, TValue> sourceDictionary in _sourceDictionaries)
			{
				if (sourceDictionary.TryGetValue(key, out value))
				{
					return true;
				}
			}

			value = default(TValue);
			return false;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
