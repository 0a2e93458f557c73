/*
 * Builds process execution data as one compact UTF-8 JSON object in an in-memory string builder,
 * which ToString returns as text. The base writer opens the object itself, WriteRawProperties
 * splices in ready-made property text, and WriteObject serializes whole objects through Json.NET
 * with camel-case or default naming. Writing plain values through WriteValue is disabled.
 */
using DorraVex.Common;
using DorraVex.Common.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Text;

namespace DorraVex.Core.Process
{
	#region Class: ProcessExecutionDataWriter

	internal class ProcessExecutionDataWriter : JsonDataWriter, IProcessExecutionDataWriter
	{
		#region Fields: Private

		private static readonly JsonDataWriterSettings _writerSettings = new JsonDataWriterSettings {
			Encoding = Encoding.UTF8,
			Formatting = Formatting.None,
			WriteDefValues = true,
			QuoteName = true,
			AutoStartObject = true,
			WriteStringNullAsValue = false
		};

		/// <summary>
		/// The buffer the writer's StringWriter fills, read directly to inspect the last written
		/// character and to produce the result.
		/// </summary>
		private readonly StringBuilder _stringBuilder;
		private readonly JsonSerializerSettings _camelCaseJsonSerializerSettings;
		private readonly JsonSerializerSettings _defaultJsonSerializerSettings;
		#endregion

		#region Constructors: Public

		public ProcessExecutionDataWriter() : this(_writerSettings, new StringBuilder()) {
		}
		#endregion

		#region Constructors: Private

		private ProcessExecutionDataWriter(JsonDataWriterSettings settings, StringBuilder stringBuilder) 
				: base(settings, new StringWriter(stringBuilder)) {
			_stringBuilder = stringBuilder;
			JsonSerializerSettings camelCaseJsonSerializerSettings = GetDefJsonSerializerSettings();
			camelCaseJsonSerializerSettings.ContractResolver = new DefaultContractResolver() {
				NamingStrategy = new CamelCaseNamingStrategy()
			};
			_camelCaseJsonSerializerSettings = camelCaseJsonSerializerSettings;
			_defaultJsonSerializerSettings = GetDefJsonSerializerSettings();
		}

		#endregion

		#region Methods: Private

		private static JsonSerializerSettings GetDefJsonSerializerSettings() {
			return new JsonSerializerSettings {
				Formatting = Formatting.None,
				DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
				TypeNameHandling = TypeNameHandling.None,
				NullValueHandling = NullValueHandling.Include
			};
		}
		#endregion

		#region Methods: Public

		public void WriteRawProperties(string properties) {
			// Raw properties may only go between the braces of an open object; any other writer
			// state throws.
			if (JsonWriter.WriteState != WriteState.Object) {
				throw new InvalidOperationException();
			}
			if (string.IsNullOrWhiteSpace(properties)) {
				return;
			}
			bool isFirstProperty = _stringBuilder.Length <= 1;
			// A buffer holding just "{" or ending in "{" means no property has been written yet.
			bool isWriterClosedBracket = isFirstProperty || '{'.Equals(_stringBuilder[_stringBuilder.Length - 1]);
			if (!isWriterClosedBracket) {
				// Earlier properties exist, so a comma separates them from the new text:
				// "{\"x\":2" becomes "{\"x\":2,\"a\":1".
				JsonWriter.WriteRaw(",");
			}
			JsonWriter.WriteRaw(properties);
			if (isWriterClosedBracket) {
				// The JSON writer does not track raw text, so its next property would get no
				// separator; the trailing comma supplies it: "{" becomes "{\"a\":1,".
				JsonWriter.WriteRaw(",");
			}
		}

		public void WriteObject<TObject>(string name, TObject value, bool camelCase) where TObject : class {
			JsonWriter.WritePropertyName(name);
			if (value == null) {
				JsonWriter.WriteNull();
				return;
			}
			// With camel case, a property FirstName is written as "firstName"; otherwise names
			// keep their declared case.
			JsonSerializerSettings serializerSettings = camelCase ? _camelCaseJsonSerializerSettings 
				: _defaultJsonSerializerSettings;
			string serializedValue = JsonConvert.SerializeObject(value, serializerSettings);
			// Written raw so the serialized object is nested as JSON rather than quoted as a
			// string.
			JsonWriter.WriteRawValue(serializedValue);
		}

		public override string ToString() {
			return _stringBuilder.ToString();
		}

		public override void WriteValue(params object[] values) {
			throw new NotSupportedException();
		}
		#endregion
	}
	#endregion
}
