namespace DorraVex.Common
{
	using System;
	using System.IO;

	#region Class: DorraVexImage

	/// <summary>
	/// Image kept as its bytes together with its content type.
	/// </summary>
	[Serializable]
	public class DorraVexImage
	{

		#region Constants: Private

		private const string SvgExtension = ".svg";

		#endregion

		#region Fields: Private

		private readonly byte[] _data;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance with the bytes and the content type of the image.
		/// </summary>
		public DorraVexImage(byte[] data, DorraVexImageContentType contentType) {
			_data = data ?? new byte[0];
			ContentType = contentType;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Content type of the image.
		/// </summary>
		public DorraVexImageContentType ContentType { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Creates an image from its bytes. The extension of the image file, when given, sets the content type.
		/// </summary>
		public static DorraVexImage FromStream(byte[] data, string extension = null) {
			return new DorraVexImage(data, GetContentType(extension));
		}

		/// <summary>
		/// Creates an image from the content of the stream. The extension of the image file, when given, sets
		/// the content type.
		/// </summary>
		public static DorraVexImage FromStream(Stream stream, string extension = null) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			using (var memoryStream = new MemoryStream()) {
				stream.CopyTo(memoryStream);
				return FromStream(memoryStream.ToArray(), extension);
			}
		}

		/// <summary>
		/// Returns the content type that the extension of an image file stands for.
		/// </summary>
		public static DorraVexImageContentType GetContentType(string extension) {
			return string.Equals(extension, SvgExtension, StringComparison.OrdinalIgnoreCase)
				? DorraVexImageContentType.Svg
				: DorraVexImageContentType.Empty;
		}

		/// <summary>
		/// Returns a copy of the bytes of the image.
		/// </summary>
		public byte[] ToByteArray() {
			return (byte[])_data.Clone();
		}

		#endregion

	}

	#endregion

}
