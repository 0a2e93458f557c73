namespace DorraVex.Common
{
	using System.Globalization;
	using System.IO;
	using System.Text;

	#region Class: BaseSerializableObjectUtilities

	/// <summary>
	/// Writes serializable objects to JSON together with their types, and reads them back.
	/// </summary>
	public static class BaseSerializableObjectUtilities
	{

		#region Constants: Private

		private const string ValuePropertyName = "Value";

		#endregion

		#region Methods: Private

		private static ISerializableObject Deserialize(JsonDataReader reader) {
			while (reader.Read() != null) {
				if (reader.CurrentName == ValuePropertyName) {
					return reader.GetSerializableObjectValue() as ISerializableObject;
				}
			}
			return null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the JSON text of the object with its type.
		/// </summary>
		public static string SerializeToJson(ISerializableObject value) {
			using (var textWriter = new StringWriter(CultureInfo.InvariantCulture)) {
				using (var writer = new JsonDataWriter(new JsonDataWriterSettings(), textWriter)) {
					writer.WriteSerializableObjectValue(ValuePropertyName, value);
				}
				return textWriter.ToString();
			}
		}

		/// <summary>
		/// Writes the UTF-8 JSON text of the object with its type into the stream and moves the stream to its
		/// start. The stream stays open.
		/// </summary>
		public static void SerializeToJson(this ISerializableObject value, Stream stream) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			byte[] bytes = Serialize(value);
			stream.Write(bytes, 0, bytes.Length);
			if (stream.CanSeek) {
				stream.Position = 0;
			}
		}

		/// <summary>
		/// Returns the UTF-8 bytes of the JSON text of the object with its type.
		/// </summary>
		public static byte[] Serialize(ISerializableObject value) {
			return new UTF8Encoding(false).GetBytes(SerializeToJson(value));
		}

		/// <summary>
		/// Reads the object from the JSON text that <see cref="SerializeToJson(ISerializableObject)"/> wrote.
		/// </summary>
		public static ISerializableObject DeserializeFromJson(string json) {
			if (string.IsNullOrEmpty(json)) {
				return null;
			}
			using (var textReader = new StringReader(json))
			using (var reader = new JsonDataReader(textReader)) {
				return Deserialize(reader);
			}
		}

		/// <summary>
		/// Reads the object from the UTF-8 JSON text of the stream.
		/// </summary>
		public static ISerializableObject DeserializeFromJson(Stream stream) {
			if (stream == null) {
				return null;
			}
			using (var reader = new JsonDataReader(stream)) {
				return Deserialize(reader);
			}
		}

		/// <summary>
		/// Reads the object from the UTF-8 bytes of the JSON text that <see cref="Serialize"/> returned.
		/// </summary>
		public static ISerializableObject DeserializeFromJsonBytes(byte[] bytes) {
			if (bytes == null || bytes.Length == 0) {
				return null;
			}
			return DeserializeFromJson(BytesToStringUtilities.ToString(bytes, Encoding.UTF8));
		}

		#endregion

	}

	#endregion

}
