namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;

	#region Class: XmlDataReader

	/// <summary>
	/// Читает структурированные данные в формате XML: элемент с вложенными элементами читается как
	/// объект, остальные - как значения. Позиция стоит перед корневым элементом.
	/// </summary>
	public class XmlDataReader : DataReader
	{

		#region Fields: Private

		private readonly DataNodeCursor _cursor;

		#endregion

		#region Constructors: Private

		private XmlDataReader(DataNode root) {
			_cursor = new DataNodeCursor(root);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает объект чтения из текстового источника.
		/// </summary>
		/// <param name="input">Текстовый источник.</param>
		public XmlDataReader(TextReader input) {
			XDocument document = XDocument.Load(input);
			var root = new DataNode { Name = string.Empty, Children = new List<DataNode>() };
			if (document.Root != null) {
				root.Children.Add(CreateNode(document.Root));
			}
			_cursor = new DataNodeCursor(root);
		}

		/// <summary>
		/// Создает объект чтения из потока.
		/// </summary>
		/// <param name="input">Поток.</param>
		public XmlDataReader(Stream input)
			: this(new StreamReader(input)) {
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		/// <remarks>At the end of an element the name is an empty string.</remarks>
		public override string CurrentName => _cursor.CurrentName ?? string.Empty;

		/// <inheritdoc />
		public override object CurrentValue {
			get {
				DataNode node = _cursor.Current;
				return node?.Children == null ? node?.Value : null;
			}
		}

		#endregion

		#region Methods: Private

		private static DataNode CreateNode(XElement element) {
			var node = new DataNode { Name = element.Name.LocalName };
			if (element.Attribute(XmlDataWriter.TypeAttributeName) != null) {
				node.Value = element;
				node.Children = element.Elements().Select(CreateNode).ToList();
			} else if (element.HasElements) {
				node.Children = element.Elements().Select(CreateNode).ToList();
				node.IsCollection = element.Elements().All(item => item.Name.LocalName == XmlDataWriter.ItemElementName);
			} else {
				node.Value = element.IsEmpty ? null : element.Value;
			}
			return node;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override string Read() {
			return _cursor.Read() ?? string.Empty;
		}

		/// <inheritdoc />
		public override string ReadInto() {
			return _cursor.ReadInto() ?? string.Empty;
		}

		/// <inheritdoc />
		public override string ReadOut() {
			return _cursor.ReadOut() ?? string.Empty;
		}

		/// <inheritdoc />
		public override bool ReadNextCollectionItem() {
			return _cursor.ReadNextCollectionItem();
		}

		/// <summary>
		/// An <see cref="ISerializableObject"/> is created by the type of its element and reads its own
		/// values; any other value is read as text.
		/// </summary>
		public override object GetSerializableObjectValue() {
			DataNode node = _cursor.Current;
			if (!(node?.Value is XElement element)) {
				return CurrentValue;
			}
			Type type = Type.GetType((string)element.Attribute(XmlDataWriter.TypeAttributeName), false);
			if (type == null || !typeof(ISerializableObject).IsAssignableFrom(type)) {
				return null;
			}
			var serializableObject = (ISerializableObject)Activator.CreateInstance(type, true);
			var reader = new XmlDataReader(node);
			reader.Read();
			serializableObject.Deserialize(reader);
			return serializableObject;
		}

		#endregion

	}

	#endregion

}
