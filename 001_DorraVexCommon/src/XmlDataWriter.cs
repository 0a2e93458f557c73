/*
 * Writes structured data as XML through one XmlWriter. Named values become elements holding their
 * text, objects and collections become elements opened and closed by paired start and finish
 * calls, and unnamed objects and loose values become Item elements. Serializable objects get a
 * type attribute and then write their own values through this writer as child elements.
 * XmlDataReader depends on the Item and type names to read the data back. Closing ends any element
 * still open but leaves the output itself open.
 */
namespace DorraVex.Common
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Xml;

	#region Class: XmlDataWriter

	/// <summary>
	/// Записывает структурированные данные в формате XML: объект и значение - элементом с их именем,
	/// элемент коллекции - элементом Item.
	/// </summary>
	public class XmlDataWriter : DataWriter
	{

		#region Constants: Internal

		/// <summary>
		/// Name of the element of a collection item.
		/// </summary>
		internal const string ItemElementName = "Item";

		/// <summary>
		/// Name of the attribute that holds the type of a serializable object.
		/// </summary>
		internal const string TypeAttributeName = "type";

		#endregion

		#region Fields: Private

		private readonly XmlWriter _xmlWriter;
		/// <summary>
		/// Makes repeated Close or Dispose calls do nothing after the first.
		/// </summary>
		private bool _isClosed;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает объект записи в текстовый приемник.
		/// </summary>
		/// <param name="settings">Настройки записи.</param>
		/// <param name="output">Текстовый приемник.</param>
		public XmlDataWriter(XmlDataWriterSettings settings, TextWriter output) {
			// Null settings fall back to defaults, so Settings is never null for the
			// default-skipping checks below.
			Settings = settings ?? new XmlDataWriterSettings();
			_xmlWriter = XmlWriter.Create(output, CreateXmlWriterSettings(Settings));
		}

		/// <summary>
		/// Создает объект записи в поток.
		/// </summary>
		/// <param name="settings">Настройки записи.</param>
		/// <param name="output">Поток.</param>
		public XmlDataWriter(XmlDataWriterSettings settings, Stream output) {
			Settings = settings ?? new XmlDataWriterSettings();
			_xmlWriter = XmlWriter.Create(output, CreateXmlWriterSettings(Settings));
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Настройки записи.
		/// </summary>
		protected XmlDataWriterSettings Settings { get; }

		#endregion

		#region Methods: Private

		private static XmlWriterSettings CreateXmlWriterSettings(XmlDataWriterSettings settings) {
			// A null encoding means UTF-8, and any UTF8Encoding, even one that emits a byte order
			// mark, is swapped for one that does not. Auto conformance lets the output be a full
			// document or a fragment, depending on what is written.
			Encoding encoding = settings.Encoding ?? new UTF8Encoding(false);
			return new XmlWriterSettings {
				Encoding = encoding is UTF8Encoding ? new UTF8Encoding(false) : encoding,
				Indent = settings.Indent,
				CloseOutput = false,
				ConformanceLevel = ConformanceLevel.Auto
			};
		}

		/// <summary>
		/// Turns a value into invariant-culture text: an enum becomes its underlying number (a
		/// member equal to 2 writes "2"), a DateTime uses the round-trip "o" format, a bool becomes
		/// lowercase, and bytes become Base64.
		/// </summary>
		private static string ToText(object value) {
			switch (value) {
				// Null and DBNull give no text, so the element is written empty, and XmlDataReader
				// reads an empty element back as null.
				case null:
				case DBNull _:
					return null;
				case Enum enumValue:
					return Convert.ToInt64(enumValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				case DateTime dateTimeValue:
					return dateTimeValue.ToString("o", CultureInfo.InvariantCulture);
				case bool boolValue:
					return boolValue ? "true" : "false";
				case LocalizableString localizableValue:
					return localizableValue.Value;
				case byte[] bytes:
					return Convert.ToBase64String(bytes);
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		private void WriteElement(string name, object value, object defValue) {
			// The default check comes first, so a skipped value writes no element at all.
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			string text = ToText(value);
			_xmlWriter.WriteStartElement(name);
			if (text != null) {
				_xmlWriter.WriteString(text);
			}
			_xmlWriter.WriteEndElement();
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void Dispose(bool disposing) {
			if (_isClosed) {
				return;
			}
			_isClosed = true;
			if (disposing) {
				// Closing ends every element still open.
				_xmlWriter.Dispose();
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteValue(string name, string value, string defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Guid value, Guid defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, int value, int defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, decimal value, decimal defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, double value, double defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Enum value, Enum defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, DateTime value, DateTime defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, bool value, bool defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, LocalizableString value, LocalizableString defValue) {
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Type valueType, object value, object defValue) {
			// Serializable objects go through the typed path so they carry the type attribute.
			// Everything else is written as text.
			if (value is ISerializableObject) {
				WriteSerializableObjectValue(name, value, defValue);
				return;
			}
			WriteElement(name, value, defValue);
		}

		/// <inheritdoc />
		public override void WriteValue(string name, Stream value) {
			using (var buffer = new MemoryStream()) {
				// A seekable stream is rewound, so its whole content is written whatever its
				// position. The bytes are then written as Base64 with null as the default.
				if (value.CanSeek) {
					value.Position = 0;
				}
				value.CopyTo(buffer);
				WriteElement(name, buffer.ToArray(), null);
			}
		}

		/// <inheritdoc />
		public override void WriteValue(string name, DataConverter converter, object value, object defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			// The converter writes the value in its own form, but only after the default check has
			// passed.
			converter.WriteValue(this, name, value);
		}

		/// <inheritdoc />
		public override void WriteValue(params object[] values) {
			foreach (object value in values) {
				// Each value becomes an Item element, so the reader can treat the enclosing
				// element as a collection.
				WriteElement(ItemElementName, value, null);
			}
		}

		/// <inheritdoc />
		public override void WriteSerializableObjectValue(string name, object value, object defValue) {
			if (Settings.GetSkipDefValue(value, defValue)) {
				return;
			}
			if (value is ISerializableObject serializableObject) {
				Type type = value.GetType();
				_xmlWriter.WriteStartElement(name);
				// The attribute holds the full type name, a comma and the assembly's simple name.
				// XmlDataReader passes it to Type.GetType to create the object again. Serialize
				// then writes the object's values as children of this element.
				_xmlWriter.WriteAttributeString(TypeAttributeName, type.FullName + ", " + type.Assembly.GetName().Name);
				serializableObject.Serialize(this);
				_xmlWriter.WriteEndElement();
				return;
			}
			// A value that is not serializable falls back to a plain element. The default was
			// already checked above, so null is passed here.
			WriteElement(name, value, null);
		}

		/// <inheritdoc />
		public override void WriteStartObject() {
			// An unnamed object is written as Item, so a collection of objects reads back as a
			// collection.
			_xmlWriter.WriteStartElement(ItemElementName);
		}

		/// <inheritdoc />
		public override void WriteStartObject(string name) {
			_xmlWriter.WriteStartElement(name);
		}

		/// <inheritdoc />
		public override void WriteFinishObject() {
			_xmlWriter.WriteEndElement();
		}

		/// <inheritdoc />
		public override void WriteStartCollection(string name) {
			_xmlWriter.WriteStartElement(name);
		}

		/// <inheritdoc />
		public override void WriteFinishCollection() {
			_xmlWriter.WriteEndElement();
		}

		/// <inheritdoc />
		public override void Flush() {
			_xmlWriter.Flush();
		}

		/// <inheritdoc />
		public override void Close() {
			// Close and Dispose share one path, so both end open elements and both run only once.
			Dispose(true);
		}

		#endregion

	}

	#endregion

}
