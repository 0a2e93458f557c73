namespace DorraVex.Core
{
	using System.IO;
	using System.Text;
	using System.Xml;

	#region Class: XmlResourceWriter

	/// <summary>
	/// Writer of resource packages as XML.
	/// </summary>
	public class XmlResourceWriter : XmlTextWriter
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance that writes to the stream in the encoding.
		/// </summary>
		public XmlResourceWriter(Stream stream, Encoding encoding) : base(stream, encoding) {
		}

		#endregion

	}

	#endregion

}
