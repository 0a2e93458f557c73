namespace DorraVex.Common
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Resources;
	using System.Xml.Linq;

	/// <summary>
	/// Reader of a resource file in the XML format of .resx files. Text values are read as
	/// strings, base64 byte arrays and references to files of type byte[] as byte arrays.
	/// </summary>
	internal class ResourceFileReader : IResourceReader
	{

		#region Constants: Private

		private const string ByteArrayMimeType = "application/x-microsoft.net.object.bytearray.base64";
		private const string FileReferenceTypePrefix = "System.Resources.ResXFileRef";

		#endregion

		#region Fields: Private

		private readonly Hashtable _entries = new Hashtable();

		#endregion

		#region Constructors: Public

		public ResourceFileReader(string filePath) {
			string directoryPath = Path.GetDirectoryName(filePath);
			XDocument document = XDocument.Load(filePath);
			foreach (XElement data in document.Root.Elements("data")) {
				string name = (string)data.Attribute("name");
				if (string.IsNullOrEmpty(name)) {
					continue;
				}
				_entries[name] = ReadValue(data, directoryPath);
			}
		}

		#endregion

		#region Methods: Private

		private static object ReadValue(XElement data, string directoryPath) {
			string value = (string)data.Element("value") ?? string.Empty;
			string mimeType = (string)data.Attribute("mimetype");
			string type = (string)data.Attribute("type");
			if (mimeType == ByteArrayMimeType) {
				return Convert.FromBase64String(value);
			}
			if (type != null && type.StartsWith(FileReferenceTypePrefix, StringComparison.Ordinal)) {
				// The value is "path;type[;encoding]", the path relative to the resource file.
				string[] parts = value.Split(';');
				string referencedFilePath = Path.Combine(directoryPath, parts[0].Replace('\\', Path.DirectorySeparatorChar));
				bool isString = parts.Length > 1 && parts[1].StartsWith("System.String", StringComparison.Ordinal);
				return isString ? (object)File.ReadAllText(referencedFilePath) : File.ReadAllBytes(referencedFilePath);
			}
			return value;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public IDictionaryEnumerator GetEnumerator() {
			return _entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <inheritdoc />
		public void Close() {
		}

		/// <inheritdoc />
		public void Dispose() {
		}

		#endregion

	}
}
