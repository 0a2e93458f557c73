/*
 * Converts a LocalizableString to and from JSON with Newtonsoft.Json. WriteJson builds the JSON
 * text by hand in a StringBuilder and hands it to the writer as a raw value. ReadJson loads a
 * JObject and sets each listed culture's text on a new string. The currentCultureName property is
 * written but ReadJson does not use it, and the resource binding is not written.
 */
namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	#region Class: LocalizableStringJsonConverter

	/// <summary>
	/// Writes a <see cref="LocalizableString"/> to JSON with the name of the current culture and the texts of
	/// the cultures, such as {currentCultureName:"en-US",cultureValues:[{culture:"en-US",value:"Text"}]}, and
	/// reads it back.
	/// </summary>
	public class LocalizableStringJsonConverter : JsonConverter
	{

		#region Constants: Private

		private const string CurrentCultureNamePropertyName = "currentCultureName";
		private const string CultureValuesPropertyName = "cultureValues";
		private const string CulturePropertyName = "culture";
		private const string ValuePropertyName = "value";

		#endregion

		#region Methods: Private

		private static void AppendCultureValue(StringBuilder builder, string cultureName, string value) {
			// Property names are written unquoted, as in the class example; culture names and
			// texts are quoted and escaped by JsonConvert.ToString.
			builder.Append('{').Append(CulturePropertyName).Append(':').Append(JsonConvert.ToString(cultureName))
				.Append(',').Append(ValuePropertyName).Append(':').Append(JsonConvert.ToString(value)).Append('}');
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override bool CanConvert(Type objectType) {
			// Also accepts subclasses of LocalizableString.
			return typeof(LocalizableString).IsAssignableFrom(objectType);
		}

		/// <inheritdoc />
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			var localizableString = value as LocalizableString;
			if (localizableString == null) {
				writer.WriteNull();
				return;
			}
			CultureInfo currentCulture = GeneralResourceStorage.CurrentCulture;
			// The held values are copied into a list so the current culture can be added without
			// changing the string.
			var cultureValues = new List<KeyValuePair<CultureInfo, string>>(localizableString.CultureValues);
			// When the current culture has no held text, Value supplies it through parent and
			// default fallback. For example, with en-US current and only en held, both en and
			// en-US are written, and en-US carries the en text.
			if (!localizableString.HasCultureValue(currentCulture)) {
				cultureValues.Add(new KeyValuePair<CultureInfo, string>(currentCulture, localizableString.Value));
			}
			var builder = new StringBuilder();
			builder.Append('{').Append(CurrentCultureNamePropertyName).Append(':')
				.Append(JsonConvert.ToString(currentCulture.Name)).Append(',').Append(CultureValuesPropertyName)
				.Append(":[");
			// The list always has at least one entry, so the array is never empty.
			for (int i = 0; i < cultureValues.Count; i++) {
				if (i > 0) {
					builder.Append(',');
				}
				AppendCultureValue(builder, cultureValues[i].Key.Name, cultureValues[i].Value);
			}
			builder.Append("]}");
			writer.WriteRawValue(builder.ToString());
		}

		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
				JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.Null) {
				return null;
			}
			JObject jObject = JObject.Load(reader);
			var result = new LocalizableString();
			if (jObject[CultureValuesPropertyName] is JArray cultureValues) {
				foreach (JToken cultureValue in cultureValues) {
					string cultureName = (string)cultureValue[CulturePropertyName];
					// Entries without a culture name are skipped. A null value is stored but
					// counts as not held.
					if (cultureName == null) {
						continue;
					}
					result.SetCultureValue(CultureInfo.GetCultureInfo(cultureName),
						(string)cultureValue[ValuePropertyName]);
				}
			}
			return result;
		}

		#endregion

	}

	#endregion

}
