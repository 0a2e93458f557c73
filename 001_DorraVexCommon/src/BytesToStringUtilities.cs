namespace DorraVex.Common
{
	using System.IO;
	using System.Text;

	#region Class: BytesToStringUtilities

	/// <summary>
	/// Methods that turn bytes into text.
	/// </summary>
	public static class BytesToStringUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the text that the bytes hold in the encoding; a byte order mark, when present, is skipped and
		/// its encoding is used.
		/// </summary>
		public static string ToString(byte[] bytes, Encoding encoding) {
			return ToString(bytes, encoding, true);
		}

		/// <summary>
		/// Returns the text that the bytes hold in the encoding; with detectEncodingFromByteOrderMarks a byte
		/// order mark, when present, is skipped and its encoding is used.
		/// </summary>
		public static string ToString(this byte[] bytes, Encoding encoding, bool detectEncodingFromByteOrderMarks) {
			if (bytes == null) {
				return null;
			}
			using (var stream = new MemoryStream(bytes))
			using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8, detectEncodingFromByteOrderMarks)) {
				return reader.ReadToEnd();
			}
		}

		#endregion

	}

	#endregion

}
