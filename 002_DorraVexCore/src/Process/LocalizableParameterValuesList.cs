/*
 * A list of LocalizableParameterValues items that stores itself as one JSON string, both for
 * JSON.NET and for ISerializable under the ListData key. DeserializeData accepts the converter's
 * format and falls back to a list of plain dictionaries, where only Caption is treated as
 * localizable. Localizable entries can be bound to resource storage by a name built from the
 * group, the item UId and the key, and can then be loaded or collected.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using Newtonsoft.Json;

	[Serializable]
	public class LocalizableParameterValuesList : List<LocalizableParameterValues>, ISerializable
	{
		/// <summary>
		/// Rebuilds the list from the JSON string that GetObjectData stores under the same ListData
		/// key; an empty string leaves the list empty.
		/// </summary>
		protected LocalizableParameterValuesList(SerializationInfo info, StreamingContext context)
		{
			ValidateUtilities.CheckArgumentNull(info, nameof(info));
			string serializedData = info.GetString("ListData");
			if (StringUtilities.IsNullOrEmpty(serializedData))
			{
				return;
			}
			LocalizableParameterValuesList parameterValuesList = DeserializeData(serializedData);
			AddRange(parameterValuesList);
		}

		public LocalizableParameterValuesList()
		{
		}

		/// <summary>
		/// Copies each item with the same ItemUId but keeps only the entries whose IsLocalizable
		/// matches. Items with no match stay in the result as empty dictionaries, so positions line
		/// up with the source.
		/// </summary>
		private LocalizableParameterValuesList GetItemsByLocalizableFlag(bool isLocalizable)
		{
			var result = new LocalizableParameterValuesList();
			foreach (LocalizableParameterValues sourceItem in this)
			{
				var resultItem = new LocalizableParameterValues(sourceItem.ItemUId);
				sourceItem.Where(resultItemValue => resultItemValue.Value.IsLocalizable == isLocalizable)
					.ForEach(item => resultItem.Add(item));
				result.Add(resultItem);
			}
			return result;
		}

		public static LocalizableParameterValuesList DeserializeData(string source)
		{
			if (StringUtilities.IsNullOrEmpty(source))
			{
				return new LocalizableParameterValuesList();
			}
			var settings = new JsonSerializerSettings
			{
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
			};
			var listData = JsonConvert.DeserializeObject<LocalizableParameterValuesList>(source, settings);
			// JSON in the dictionary-only shape has no ItemUId properties, so the converter
			// returns null for every item; that case is parsed again as a list of dictionaries.
			if (listData == null || listData.All(parameterValue => parameterValue == null))
			{
				List<Dictionary<string, object>> old77Format = null;
				old77Format = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(source, settings);
				if (old77Format != null)
				{
					return GetFrom77FormatList(old77Format, new [] {"Caption"});
				}
			}
			return listData;
		}

		public static LocalizableParameterValuesList GetFrom77FormatList(List<Dictionary<string, object>> source, params string[] localizableItems)
		{
			var result = new LocalizableParameterValuesList();
			foreach (Dictionary<string, object> rawItem in source)
			{
				var resultItem = new LocalizableParameterValues();
				// Each raw value is stored through ToString, so numbers and other non-string JSON
				// values become their text form.
				rawItem.ForEach(item => 
					resultItem.Add(item.Key, item.Value, localizableItems.Contains(item.Key)));
				result.Add(resultItem);
			}
			return result;
		}

		public static LocalizableParameterValuesList DeserializeFrom77FormatData(string source, params string[] localizableItems)
		{
			if (StringUtilities.IsNullOrEmpty(source))
			{
				return new LocalizableParameterValuesList();
			}
			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.None,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
			};
			var listData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(source, settings);
			return GetFrom77FormatList(listData, localizableItems);
		}

		public string GetSerializedItems()
		{
			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
			};
			return JsonConvert.SerializeObject(this, Formatting.None, settings);
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ValidateUtilities.CheckArgumentNull(info, nameof(info));
			string serializedData = GetSerializedItems();
			info.AddValue("ListData", serializedData);
		}

		/// <summary>
		/// Replaces only the entries under recordName whose Value is null or empty, and keeps each
		/// one's IsLocalizable flag; items without the key are left as they are.
		/// </summary>
		public void SetupDefaultLocalizableValues(string recordName, string defaultValue)
		{
			foreach (LocalizableParameterValues item in this.Where(item =>
				item.ContainsKey(recordName) && StringUtilities.IsNullOrEmpty(item[recordName].Value)))
			{
				LocalizableParameterValue currentValue = item[recordName];
				item[recordName] = new LocalizableParameterValue(defaultValue, currentValue.IsLocalizable);
			}
		}

		public LocalizableParameterValuesList GetLocalizableItems()
		{
			return GetItemsByLocalizableFlag(true);
		}

		/// <summary>Сериализация происходит в формате, при котором в объекте LocalizableParameterValue выгружается
		/// только значение Value и дополнительно только при необходимости флаг IsLocalizable.</summary>
		/// <returns>Json-строка с сервализованным списком</returns>
		public string GetSerializedMetaDataItems()
		{
			// IgnoreLczValues in a context with state Other tells the converter to leave out the
			// values of localizable entries and write only their flag.
			var context = new StreamingContext(StreamingContextStates.Other,
				LocalizableParameterValuesJsonConverterBehavior.IgnoreLczValues);
			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
				Context = context
			};
			return JsonConvert.SerializeObject(this, Formatting.None, settings);
		}

		public List<Dictionary<string, object>> To77FormatList()
		{
			// Flattens each item to its keys and current Value text, dropping the ItemUId and the
			// localizable flag.
			return this.Select(sourceItem => sourceItem.ToDictionary(record => record.Key, record => (object)record.Value.Value)).ToList();
		}

		public virtual void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName, bool resetCachedValues = false)
		{
			ValidateUtilities.CheckArgumentNull(storage, nameof(storage));
			ValidateUtilities.CheckArgumentNullOrEmpty(resourceManagerName, nameof(resourceManagerName));
			ValidateUtilities.CheckArgumentNullOrEmpty(resourceGroupName, nameof(resourceGroupName));
			// GetLocalizableItems makes new item dictionaries but holds the same
			// LocalizableParameterValue instances, so the resource info set here reaches this
			// list's own entries.
			foreach (LocalizableParameterValues item in GetLocalizableItems())
			{
				foreach (KeyValuePair<string, LocalizableParameterValue> record in item)
				{
					LocalizableParameterValue lczValue = record.Value;
					// The resource name is built from the group name, the item UId and the record
					// key, with "." as the separator.
					var fullResourceName = StringUtilities.ConcatIfNotEmpty(resourceGroupName, item.ItemUId.ToString(), ".");
					fullResourceName = StringUtilities.ConcatIfNotEmpty(fullResourceName, record.Key, ".");
					lczValue.LocalizableValue.SetResourceInfo(storage, resourceManagerName, fullResourceName, resetCachedValues);
				}
			}
		}

		public virtual void LoadLocalizableValues()
		{
			foreach (LocalizableParameterValues item in GetLocalizableItems())
			{
				foreach (KeyValuePair<string, LocalizableParameterValue> record in item)
				{
					record.Value.LocalizableValue.LoadCultureValues();
				}
			}
		}

		/// <summary>
		/// Appends to the caller's collection and does not clear it first.
		/// </summary>
		public virtual void GetLocalizableValues(ICollection <LocalizableValue> values)
		{

			foreach (LocalizableParameterValues item in GetLocalizableItems())
			{
				foreach (KeyValuePair<string, LocalizableParameterValue> record in item)
				{
					values.Add(record.Value.LocalizableValue);
				}
			}
		}
	}
}
