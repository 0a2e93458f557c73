namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	/// <summary>
	/// Class that represents gateway condition data.
	/// </summary>
	public class ConditionData : Collection<KeyValuePair<Guid, Guid>>
	{
		#region Methods: Public

		/// <summary>
		/// Deserializes <see cref="ConditionData"/> instance.
		/// </summary>
		/// <param name="value">Serialized condition data</param>
		public static ConditionData Deserialize(string value) {
			// Returns null for a null or "null" input.
			return JsonConvert.DeserializeObject<ConditionData>(value);
		}

		/// <summary>
		/// Adds a new item to a collection.
		/// </summary>
		public void Add(Guid key, Guid value) {
			// Duplicate keys are allowed; the collection keeps pairs in insertion order, not as a
			// dictionary.
			Add(new KeyValuePair<Guid, Guid>(key, value));
		}

		/// <summary>
		/// Serializes instance of <see cref="ConditionData"/> class.
		/// </summary>
		public string Serialize() {
			// Type names are embedded in the output so the concrete collection type travels with
			// the data; simple assembly names keep it independent of assembly version.
			return JsonConvert.SerializeObject(this, Formatting.None,
					new JsonSerializerSettings {
						TypeNameHandling = TypeNameHandling.All,
						TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
					});
		}

		#endregion
	}
}
