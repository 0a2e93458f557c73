/*
 * Wraps a Newtonsoft JObject as a bag of named values. Callers build it with Add, read values back
 * with a typed default, and move it to and from compact UTF-8 JSON bytes or strings.
 */
namespace DorraVex.Core.Process
{
	using System.Text;
	using DorraVex.Common;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	internal class JsonElementData
	{
		private readonly JObject _elementData = new JObject();

		internal JsonElementData()
		{
		}

		internal JsonElementData(byte[] bytes)
		{
			ValidateUtilities.CheckArgumentNullOrEmpty(bytes, nameof(bytes));
			string serializedValue = BytesToStringUtilities.ToString(bytes, Encoding.UTF8);
			_elementData = JObject.Parse(serializedValue);
		}

		internal JsonElementData(string serializedValue)
		{
			ValidateUtilities.CheckArgumentNullOrEmpty(serializedValue, nameof(serializedValue));
			_elementData = JObject.Parse(serializedValue);
		}

		public void Add(string propertyName, object value)
		{
			// Assigning through the indexer replaces a property of the same name instead of
			// throwing on a duplicate.
			_elementData[propertyName] = JToken.FromObject(value);
		}

		public TValue GetValue<TValue>(string propertyName, TValue defValue)
		{
			JProperty jProperty = _elementData.Property(propertyName);
			return jProperty == null ? defValue : jProperty.Value.ToObject<TValue>();
		}

		public byte[] GetBytes()
		{
			// An empty object gives null, not the bytes of "{}", so callers must treat null as no
			// data.
			return _elementData.Count == 0 ? null : Encoding.UTF8.GetBytes(ToString());
		}
		
		public override string ToString()
		{
			return _elementData.ToString(Formatting.None);
		}
	}
}
