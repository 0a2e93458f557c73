/*
 * Keeps named groups of name-value pairs and writes each group as a nested object whose fields are
 * the non-null values. Reading rebuilds the groups in the same shape.
 */
namespace DorraVex.Core.Profiles
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	[Serializable]
	public class ProfileDataItem
	{

		public Dictionary<string, object> Values {
			get { return _values; }
		}
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

	}

	[Serializable]
	public class ProfileData: IProfileSerializable
	{
		public Guid UId { get; set; }

		/// <summary>
		/// Reading a missing key returns null instead of throwing; setting adds the item or
		/// replaces an existing one.
		/// </summary>
		public ProfileDataItem this[string key] {
			get {
				if (Items.ContainsKey(key)) {
					return Items[key];
				}
				return null;
			}
			set { Items[key] = value; }
		}

		public Dictionary<string, ProfileDataItem> Items {
			get { return _items; }
		}
		private readonly Dictionary<string, ProfileDataItem> _items = new Dictionary<string, ProfileDataItem>();

		public void WriteProfileData(DataWriter writer) {
			foreach (var itemKey in Items.Keys) {
				var item = Items[itemKey];
				writer.WriteStartObject(itemKey);
				var values = item.Values;
				foreach (var valueKey in values.Keys) {
					// A null value has no runtime type to take with GetType, so it is not written.
					if (values[valueKey] == null) {
						continue;
					}
					writer.WriteValue(valueKey, values[valueKey].GetType(), values[valueKey], string.Empty);
				}
				writer.WriteFinishObject();
			}
		}

		public void ReadProfileData(DataReader reader) {
			// The first item name is the reader's current name, positioned by the caller's
			// ReadInto. The loop ends on an empty or null name. Items.Add throws on a key already
			// present, so reading into an instance that already holds that key fails.
			for (string key = reader.CurrentName; !string.IsNullOrEmpty(key); key = reader.Read()) {
				var item = new ProfileDataItem();
				Items.Add(key, item);
				for (string valueKey = reader.ReadInto(); !string.IsNullOrEmpty(valueKey); valueKey = reader.Read()) {
					item.Values.Add(valueKey, reader.CurrentValue);
				}
				reader.ReadOut();
			}
		}

		public ProfileDataItem FindProfileItemByName(string name) {
			return this[name];
		}
	}

}
