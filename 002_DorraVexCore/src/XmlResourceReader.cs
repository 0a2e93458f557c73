namespace DorraVex.Core
{
	using System.IO;
	using System.Xml;

	#region Class: XmlResourceReader

	/// <summary>
	/// Reader of resource packages written as XML; whitespace between elements is skipped and no DTD is
	/// processed.
	/// </summary>
	public class XmlResourceReader : XmlTextReader
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance that reads from the stream.
		/// </summary>
		public XmlResourceReader(Stream stream) : base(stream) {
			WhitespaceHandling = WhitespaceHandling.None;
			DtdProcessing = DtdProcessing.Prohibit;
		}

		#endregion

	}

	#endregion

}
