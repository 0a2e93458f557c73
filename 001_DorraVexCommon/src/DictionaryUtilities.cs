namespace DorraVex.Common
{
	using System.Collections.Generic;

	#region Class: DictionaryUtilities

	/// <summary>
	/// Methods that work with dictionaries.
	/// </summary>
	public static class DictionaryUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the value of the key; when the dictionary has none, adds a new value for the key first.
		/// </summary>
		public static TValue ForceGetValue<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
				where TValue : new() {
			ValidateUtilities.CheckArgumentNull(source, "source");
			if (!source.TryGetValue(key, out TValue value)) {
				value = new TValue();
				source[key] = value;
			}
			return value;
		}

		#endregion

	}

	#endregion

}
