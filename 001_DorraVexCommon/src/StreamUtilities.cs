namespace DorraVex.Common
{
	using System;
	using System.IO;
	using System.Text;

	#region Class: StreamUtilities

	/// <summary>
	/// Methods that work with streams.
	/// </summary>
	public static class StreamUtilities
	{

		#region Methods: Private

		private static void MoveToStart(Stream stream) {
			if (stream.CanSeek) {
				stream.Position = 0;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Whether the stream is null or has no bytes.
		/// </summary>
		public static bool IsNullOrEmpty(this Stream stream) {
			return stream == null || (stream.CanSeek && stream.Length == 0);
		}

		/// <summary>
		/// Copies the whole source stream into the destination and moves both streams to their start.
		/// </summary>
		public static void Write(this Stream source, Stream destination) {
			ValidateUtilities.CheckArgumentNull(destination, "destination");
			if (source == null) {
				return;
			}
			MoveToStart(source);
			source.CopyTo(destination);
			destination.Flush();
			MoveToStart(source);
			MoveToStart(destination);
		}

		/// <summary>
		/// Writes into the stream the bytes that the converter makes of the value.
		/// </summary>
		public static void Write<T>(this Stream stream, T value, Func<T, byte[]> converter) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			ValidateUtilities.CheckArgumentNull(converter, "converter");
			byte[] bytes = converter(value);
			if (bytes != null) {
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Copies the whole stream into the destination.
		/// </summary>
		public static void WriteTo(this Stream source, Stream destination) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			ValidateUtilities.CheckArgumentNull(destination, "destination");
			MoveToStart(source);
			source.CopyTo(destination);
		}

		/// <summary>
		/// Returns the bytes of the stream from its current position to its end.
		/// </summary>
		public static byte[] ReadAllBytes(this Stream stream) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			using (var memoryStream = new MemoryStream()) {
				stream.CopyTo(memoryStream);
				return memoryStream.ToArray();
			}
		}

		/// <summary>
		/// Returns all bytes of the stream, from its start.
		/// </summary>
		public static byte[] GetAllBytes(this Stream stream) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			MoveToStart(stream);
			return ReadAllBytes(stream);
		}

		/// <summary>
		/// Returns the text of all bytes of the memory stream, also of a closed one, in the encoding.
		/// </summary>
		public static string ToString(this MemoryStream stream, Encoding encoding) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			return BytesToStringUtilities.ToString(stream.ToArray(), encoding);
		}

		/// <summary>
		/// Returns the text of the whole stream; UTF-8 unless a byte order mark tells otherwise.
		/// </summary>
		public static string GetContent(this Stream stream) {
			ValidateUtilities.CheckArgumentNull(stream, "stream");
			MoveToStart(stream);
			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true)) {
				return reader.ReadToEnd();
			}
		}

		#endregion

	}

	#endregion

}
