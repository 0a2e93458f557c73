namespace DorraVex.Common
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using Newtonsoft.Json;

	#region Class: JsonDataWriter

	/// <summary>
	/// Записывает структурированные данные в формате JSON.
	/// </summary>
	/// <remarks>
	/// The output is one JSON object: it is opened by the first write (or at once with
	/// <see cref="JsonDataWriterSettings.AutoStartObject"/>) and closed with every object still open
	/// when the writer is closed. The output stream or text writer is left open.
	/// </remarks>
	public class JsonDataWriter : DataWriter
	{

		#region Constants: Internal

		/// <summary>
		/// Name of the property that holds the type of a serializable object.
		/// </summary>
		internal const string TypePropertyName = "$type";

		#endregion

		#region Fields: Private

		private readonly TextWriter _streamWriter;
		private bool _isClosed;

		#endregion

		#region Fields: Internal

		/// <summary>
		/// Settings of the serializer that writes and reads objects that are not
		/// <see cref="ISerializableObject"/>; the type names make them read back as the same types.
		/// </summary>
		internal static readonly JsonSerializerSettings SerializableObjectSettings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.All,
			Formatting = Formatting.None,
			DateParseHandling = DateParseHandling.None
		};

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает объект записи в текстовый приемник.
		/// </summary>
		/// <param name="settings">Настройки записи.</param>
		/// <param name="output">Текстовый приемник.</param>
		public JsonDataWriter(JsonDataWriterSettings settings, TextWriter output)
			: this(settings, output, false) {
		}

		/// <summary>
		/// Создает объект записи в поток в кодировке из настроек.
		/// </summary>
		/// <param name="settings">Настройки записи.</param>
		/// <param name="output">Поток.</param>
		public JsonDataWriter(JsonDataWriterSettings settings, Stream output)
			: this(settings, CreateStreamWriter(settings, output), true) {
		}

		#endregion

		#region Constructors: Private

		private JsonDataWriter(JsonDataWriterSettings settings, TextWriter output, bool ownsOutput) {
			Settings = settings ?? new JsonDataWriterSettings();
			_streamWriter = ownsOutput ? output : null;
			JsonWriter = new JsonTextWriter(output) {
				Formatting = Settings.Formatting,
				QuoteName = Settings.QuoteName,
				CloseOutput = false
			};
			if (Settings.AutoStartObject) {
				JsonWriter.WriteStartObject();
			}
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Объект записи JSON.
		/// </summary>
		protected JsonWriter JsonWriter { get; }

		/// <summary>
		/// Настройки записи.
		/// </summary>
		protected JsonDataWriterSettings Settings { get; }

		#endregion

		#region Methods: Private

		private static StreamWriter CreateStreamWriter(JsonDataWriterSettings settings, Stream output) {
			Encoding encoding = settings?.Encoding ?? new UTF8Encoding(false);
			if (encoding is UTF8Encoding) {
				// No byte order mark: the text is read back as JSON from the stream and its strings.
				encoding = new UTF8Encoding(false);
			}
			return new StreamWriter(output, encoding, 1024, true);
		}

		private void StartRootObject() {
			if (JsonWriter.WriteState == WriteState.Start) {
				JsonWriter.WriteStartObject();
			}
		}

		/// <summary>
		/// Inside a collection the items have no names, so the name is not written there.
		/// </summary>
		private void WriteName(string name) {
			StartRootObject();
			if (JsonWriter.WriteState != WriteState.Array) {
				// A name that the reader does not take unquoted (the Guid of a process element) is quoted.
				((JsonTextWriter)JsonWriter).QuoteName = Settings.QuoteName || name.Length == 0 ||
					!name.All(character => char.IsLetterOrDigit(character) || character == '_' || character == '$');
				JsonWriter.WritePropertyName(name);
			}
		}

		private static string GetTypeName(Type type) {
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Writes one value with no name; the token kind follows the value type.
		/// </summary>
		protected virtual void WriteUnnamedValue(object value) {
			switch (value) {
				case null:
				case DBNull _:
					JsonWriter.WriteNull();
					return;
				case string stringValue:
					JsonWriter.WriteValue(stringValue);
					return;
				case Guid guidValue:
					JsonWriter.WriteValue(guidValue.ToString());
					return;
				case Enum enumValue:
					JsonWriter.WriteValue(Convert.ToInt64(enumValue, CultureInfo.InvariantCulture));
					return;
				case DateTime dateTimeValue:
					JsonWriter.WriteValue(dateTimeValue.ToString("o", CultureInfo.InvariantCulture));
					return;
				case LocalizableString localizableValue:
					JsonWriter.WriteValue(localizableValue.Value);
					return;
				case byte[] bytes:
					JsonWriter.WriteValue(Convert.ToBase64String(bytes));
					return;
				case Stream stream:
					JsonWriter.WriteValue(Convert.ToBase64String(StreamToBytes(stream)));
					return;
				case ISerializableObject serializableObject:
					WriteSerializableObject(serializableObject);
					return;
			}
			if (value.GetType().IsPrimitive || value is decimal || value is TimeSpan) {
				JsonWriter.WriteValue(value);
				return;
			}
			JsonWriter.WriteRawValue(JsonConvert.SerializeObject(value, SerializableObjectSettings));
		}

		/// <summary>
		/// Reads the whole stream, from its start when it can seek.
		/// </summary>
		protected static byte[] StreamToBytes(Stream stream) {
			if (stream is MemoryStream memoryStream) {
				return memoryStream.ToArray();
			}
			if (stream.CanSeek) {
				stream.Position = 0;
			}
			using (var buffer = new MemoryStream()) {
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// Writes the object with its type name first, then the values it writes itself.
		/// </summary>
		protected void WriteSerializableObject(ISerializableObject value) {
			JsonWriter.WriteStartObject();
			JsonWriter.WritePropertyName(TypePropertyName);
			JsonWriter.WriteValue(GetTypeName(value.GetType()));
			value.Serialize(this);
			JsonWriter.WriteEndObject();
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing) {
			if (_isClosed) {
				return;
			}
			_isClosed = true;
			if (disposing) {
				// Closing completes every object and collection still open.
				JsonWriter.Close();
				if (_streamWriter != null) {
					_streamWriter.Dispose();
				} else {
					JsonWriter.Flush();
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteValue(string name, string value, string defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			if (value == null && !Settings.WriteStringNullAsValue) {
				return;
			}
			WriteName(name);
			JsonWriter.WriteValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Guid value, Guid defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			WriteUnnamedValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, int value, int defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			JsonWriter.WriteValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, decimal value, decimal defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			JsonWriter.WriteValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, double value, double defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			JsonWriter.WriteValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Enum value, Enum defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			WriteUnnamedValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, DateTime value, DateTime defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			WriteUnnamedValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, bool value, bool defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			JsonWriter.WriteValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, LocalizableString value, LocalizableString defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			string text = value?.Value;
			if (text == null && !Settings.WriteStringNullAsValue) {
				return;
			}
			WriteName(name);
			JsonWriter.WriteValue(text);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Type valueType, object value, object defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			if (value == null && valueType == typeof(string) && !Settings.WriteStringNullAsValue) {
				return;
			}
			WriteName(name);
			WriteUnnamedValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Stream value) {
			WriteName(name);
			WriteUnnamedValue(value);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, DataConverter converter, object value, object defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			converter.WriteValue(this, name, value);
		}

		/// <inheritdoc />
		public override void WriteValue(params object[] values) {
			StartRootObject();
			foreach (object value in values) {
				WriteUnnamedValue(value);
			}
		}

		/// <inheritdoc />
		public override void WriteSerializableObjectValue(string name, object value, object defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			WriteName(name);
			WriteUnnamedValue(value);
		}

		/// <inheritdoc />
		public override void WriteStartObject() {
			JsonWriter.WriteStartObject();
		}

		/// <inheritdoc />
		public override void WriteStartObject(string name) {
			WriteName(name);
			JsonWriter.WriteStartObject();
		}

		/// <inheritdoc />
		public override void WriteFinishObject() {
			JsonWriter.WriteEndObject();
		}

		/// <inheritdoc />
		public override void WriteStartCollection(string name) {
			WriteName(name);
			JsonWriter.WriteStartArray();
		}

		/// <inheritdoc />
		public override void WriteFinishCollection() {
			JsonWriter.WriteEndArray();
		}

		/// <inheritdoc />
		public override void Flush() {
			JsonWriter.Flush();
		}

		/// <inheritdoc />
		public override void Close() {
			Dispose(true);
		}

		#endregion

	}

	#endregion

}
