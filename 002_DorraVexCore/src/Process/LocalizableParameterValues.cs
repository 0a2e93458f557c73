/*
 * A dictionary of named parameter values for one item, tagged with an ItemUId. The ItemUId is new
 * for each instance unless it is passed in, and JSON goes through
 * LocalizableParameterValuesJsonConverter.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using Newtonsoft.Json;

	[Serializable]
	[JsonConverter(typeof(LocalizableParameterValuesJsonConverter))]
	public class LocalizableParameterValues : Dictionary<string, LocalizableParameterValue>
	{
		private readonly Guid _itemUId;
		protected LocalizableParameterValues(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public LocalizableParameterValues()
		{
			_itemUId = Guid.NewGuid();
		}

		public LocalizableParameterValues(Guid itemUId)
		{
			_itemUId = itemUId;
		}

		public Guid ItemUId => _itemUId;

		public void Add(string key, string value, bool isLocalizable)
		{
			Add(key, new LocalizableParameterValue(value, isLocalizable));
		}

		public void Add(string key, object value, bool isLocalizable)
		{
			// Stores the value's ToString text, so a null value throws NullReferenceException
			// here.
			Add(key, value.ToString(), isLocalizable);
		}
		
		public void Add(KeyValuePair<string, LocalizableParameterValue> item)
		{
			// As with the base Add, a duplicate key throws ArgumentException.
			Add(item.Key, item.Value);
		}
	}
}
