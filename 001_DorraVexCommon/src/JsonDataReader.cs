namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	#region Class: JsonDataReader

	/// <summary>
	/// Читает структурированные данные в формате JSON, записанные <see cref="JsonDataWriter"/>.
	/// </summary>
	/// <remarks>
	/// The whole text is parsed when the reader is created; the reader then stands before the first
	/// value of the root object.
	/// </remarks>
	public class JsonDataReader : DataReader
	{

		#region Fields: Private

		private readonly DataNodeCursor _cursor;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект чтения пустых данных.
		/// </summary>
		protected JsonDataReader() {
			_cursor = new DataNodeCursor(null);
		}

		#endregion

		#region Constructors: Internal

		internal JsonDataReader(JToken root) {
			_cursor = new DataNodeCursor(CreateNode(string.Empty, root));
		}

		internal JsonDataReader(DataNode root) {
			_cursor = new DataNodeCursor(root);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает объект чтения из текстового источника.
		/// </summary>
		/// <param name="input">Текстовый источник.</param>
		public JsonDataReader(TextReader input)
			: this(Parse(input)) {
		}

		/// <summary>
		/// Создает объект чтения из потока.
		/// </summary>
		/// <param name="input">Поток.</param>
		public JsonDataReader(Stream input)
			: this(ParseStream(input)) {
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override string CurrentName => _cursor.CurrentName ?? string.Empty;

		/// <summary>
		/// Значение текущего свойства или элемента коллекции; у объекта и коллекции - null.
		/// </summary>
		public override object CurrentValue {
			get {
				DataNode node = _cursor.Current;
				return node?.Children == null ? node?.Value : null;
			}
		}

		#endregion

		#region Methods: Private

		private static JToken Parse(TextReader input) {
			using (var jsonReader = new JsonTextReader(input) {
				DateParseHandling = DateParseHandling.None,
				FloatParseHandling = FloatParseHandling.Decimal,
				CloseInput = false
			}) {
				return jsonReader.Read() ? JToken.ReadFrom(jsonReader) : null;
			}
		}

		private static JToken ParseStream(Stream input) {
			using (var streamReader = new StreamReader(input, System.Text.Encoding.UTF8, true, 1024, true)) {
				return Parse(streamReader);
			}
		}

		private static DataNode CreateNode(string name, JToken token) {
			var node = new DataNode { Name = name };
			switch (token) {
				case JObject jObject:
					node.Value = jObject;
					node.Children = new List<DataNode>();
					foreach (JProperty property in jObject.Properties()) {
						node.Children.Add(CreateNode(property.Name, property.Value));
					}
					break;
				case JArray jArray:
					node.Value = jArray;
					node.IsCollection = true;
					node.Children = new List<DataNode>();
					foreach (JToken item in jArray) {
						node.Children.Add(CreateNode(string.Empty, item));
					}
					break;
				case JValue jValue:
					node.Value = jValue.Value;
					break;
			}
			return node;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override string Read() {
			return _cursor.Read();
		}

		/// <inheritdoc />
		public override string ReadInto() {
			return _cursor.ReadInto();
		}

		/// <inheritdoc />
		public override string ReadOut() {
			return _cursor.ReadOut();
		}

		/// <inheritdoc />
		public override bool ReadNextCollectionItem() {
			return _cursor.ReadNextCollectionItem();
		}

		/// <summary>
		/// An <see cref="ISerializableObject"/> is created by its type name and reads its own values;
		/// any other object is read back by its type names as the serializer wrote it.
		/// </summary>
		public override object GetSerializableObjectValue() {
			object value = _cursor.Current?.Value;
			if (!(value is JToken token)) {
				return value;
			}
			if (token is JObject jObject && jObject.First is JProperty typeProperty &&
					typeProperty.Name == JsonDataWriter.TypePropertyName) {
				Type type = Type.GetType((string)typeProperty.Value, false);
				if (type != null && typeof(ISerializableObject).IsAssignableFrom(type)) {
					var serializableObject = (ISerializableObject)Activator.CreateInstance(type, true);
					using (var reader = new JsonDataReader(_cursor.Current)) {
						reader.Read();
						reader.Read();
						serializableObject.Deserialize(reader);
					}
					return serializableObject;
				}
			}
			return JsonConvert.DeserializeObject(token.ToString(Formatting.None),
				JsonDataWriter.SerializableObjectSettings);
		}

		/// <summary>
		/// Objects that are not <see cref="ISerializableObject"/> are read straight as the type asked for.
		/// </summary>
		public override T GetSerializableObjectValue<T>() {
			if (_cursor.Current?.Value is JToken token && !typeof(ISerializableObject).IsAssignableFrom(typeof(T))) {
				return (T)JsonConvert.DeserializeObject(token.ToString(Formatting.None), typeof(T),
					JsonDataWriter.SerializableObjectSettings);
			}
			return base.GetSerializableObjectValue<T>();
		}

		#endregion

	}

	#endregion

}
