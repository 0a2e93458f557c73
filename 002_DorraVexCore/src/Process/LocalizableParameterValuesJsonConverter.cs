/*
 * Writes a LocalizableParameterValues as one JSON object: ItemUId comes first, then one nested
 * object per entry with an optional isLczValue flag and an optional value string. It reads the
 * same shape back, creating the result only when ItemUId is met and skipping any properties before
 * it. A StreamingContext in state Other whose context is IgnoreLczValues makes WriteJson drop the
 * value of localizable entries and keep only their flag.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using Newtonsoft.Json;

	public sealed class LocalizableParameterValuesJsonConverter : JsonConverter
	{
		/// <summary>
		/// Maps each type that ReadTypedValue supports to the token kind it expects; any other T
		/// throws KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<Type, JsonToken> _jsonTokenTypes = new Dictionary<Type, JsonToken>
		{
			{ typeof(string), JsonToken.String },
			{ typeof(bool), JsonToken.Boolean }
		};

		private T ReadTypedValue<T>(JsonReader reader, string itemName)
		{
			T result = default;
			// Takes the property only when the reader sits on its name; otherwise it returns
			// default and leaves the reader where it is. So a missing isLczValue gives false and a
			// missing value gives null.
			if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == itemName)
			{
				reader.Read();
				if (reader.TokenType == _jsonTokenTypes[typeof(T)])
				{
					result = (T)reader.Value;
					reader.Read();
				}
			}
			return result;
		}

		private KeyValuePair<string, LocalizableParameterValue> GetItem(string key, JsonReader reader)
		{
			// Moves from the entry's StartObject to its first property, or to EndObject when the
			// entry is empty.
			reader.Read();
			if (StringUtilities.IsNullOrEmpty(key))
			{
				throw new InvalidDataException();
			}
			// Order matters: isLczValue must be read before value, the same order in which
			// WriteJson writes them.
			bool isLocalizable = ReadTypedValue<bool>(reader, "isLczValue");
			var parameterValue = new LocalizableParameterValue(ReadTypedValue<string>(reader, "value"), isLocalizable);
			return new KeyValuePair<string, LocalizableParameterValue>(key, parameterValue);
		}

		private bool GetIsContextIgnoresLcz(StreamingContext streamingContext)
		{
			if (streamingContext.State != StreamingContextStates.Other)
			{
				return false;
			}
			var ctxBehavior = streamingContext.Context as LocalizableParameterValuesJsonConverterBehavior?;
			return ctxBehavior == LocalizableParameterValuesJsonConverterBehavior.IgnoreLczValues;
		}
		
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (!(value is LocalizableParameterValues parameterValues))
			{
				throw new UnsupportedTypeException(value.GetType());
			}

			bool isContextIgnoresLcz = GetIsContextIgnoresLcz(serializer.Context);
			writer.WriteStartObject();
			writer.WritePropertyName("ItemUId");
			writer.WriteValue(parameterValues.ItemUId);
			foreach (KeyValuePair<string, LocalizableParameterValue> item in parameterValues)
			{
				var itemName = item.Key;
				writer.WritePropertyName(itemName);
				writer.WriteStartObject();
				LocalizableParameterValue itemValue = item.Value;
				bool isLczValues = itemValue.IsLocalizable;
				if (isLczValues)
				{
					writer.WritePropertyName("isLczValue");
					writer.WriteValue(true);
				}
				string strValue = itemValue.Value;
				// Example: a localizable entry under IgnoreLczValues becomes {"isLczValue":true},
				// and a plain entry with a null Value becomes {}.
				if (isContextIgnoresLcz && isLczValues || strValue == null)
				{
					writer.WriteEndObject();
					continue;
				}
				writer.WritePropertyName("value");
				writer.WriteValue(strValue);
				writer.WriteEndObject();
			}
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (objectType != typeof(LocalizableParameterValues))
			{
				throw new UnsupportedTypeException(objectType);
			}
			LocalizableParameterValues result = null;
			while (reader.Read())
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string propertyName = reader.Value.ToString();
						reader.Read();
						if (result == null && propertyName == "ItemUId")
						{
							result = new LocalizableParameterValues(new Guid(reader.Value.ToString()));
						}
						else if (result != null)
						{
							KeyValuePair<string, LocalizableParameterValue> item = GetItem(propertyName, reader);
							result.Add(item);
						}
						break;
					case JsonToken.EndObject:
						// GetItem's reads stop on the nested EndObject, and the loop's next Read
						// steps past it, so this case is reached only at the end of the outer
						// object.
						return result;
				}
			}
			return result;
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(LocalizableParameterValues).IsAssignableFrom(objectType);
		}
	}
}
