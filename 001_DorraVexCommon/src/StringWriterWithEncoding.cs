namespace DorraVex.Common
{
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// String writer that reports the given encoding, e.g. for the declaration that an XML writer writes.
	/// </summary>
	public class StringWriterWithEncoding : StringWriter
	{

		#region Fields: Private

		private readonly Encoding _encoding;

		#endregion

		#region Constructors: Public

		public StringWriterWithEncoding(IFormatProvider formatProvider, Encoding encoding) : base(formatProvider) {
			_encoding = encoding;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override Encoding Encoding => _encoding;

		#endregion

	}
}
