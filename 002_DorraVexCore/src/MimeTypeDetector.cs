/*
 * Finds a MIME type in one of two ways: from a file extension, through a case-insensitive table
 * lookup, or from content, by matching its leading bytes against a signature list and then
 * checking for SVG text. Both overloads fall back to "application/octet-stream". Null or empty
 * input also yields that type, with an ArgumentNullOrEmptyException carried in
 * MimeTypeResult.Error rather than thrown.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;

	#region Class: MimeTypeDetector

	/// <summary>
	/// Finds the MIME type of a file by its extension or by the first bytes of its content.
	/// </summary>
	public static class MimeTypeDetector
	{

		#region Constants: Private

		/// <summary>
		/// Returned for unknown extensions, unmatched content and null or empty input.
		/// </summary>
		private const string DefaultMimeType = "application/octet-stream";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Keys keep the leading dot and compare case-insensitively, so ".PNG" finds "image/png".
		/// </summary>
		private static readonly Dictionary<string, string> _mimeTypesByExtension =
			new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
				{ ".png", "image/png" },
				{ ".jpg", "image/jpeg" },
				{ ".jpeg", "image/jpeg" },
				{ ".gif", "image/gif" },
				{ ".bmp", "image/bmp" },
				{ ".ico", "image/x-icon" },
				{ ".svg", "image/svg+xml" },
				{ ".tif", "image/tiff" },
				{ ".tiff", "image/tiff" },
				{ ".webp", "image/webp" },
				{ ".pdf", "application/pdf" },
				{ ".zip", "application/zip" },
				{ ".gz", "application/gzip" },
				{ ".json", "application/json" },
				{ ".xml", "application/xml" },
				{ ".txt", "text/plain" },
				{ ".csv", "text/csv" },
				{ ".htm", "text/html" },
				{ ".html", "text/html" },
				{ ".css", "text/css" },
				{ ".js", "application/javascript" },
				{ ".doc", "application/msword" },
				{ ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
				{ ".xls", "application/vnd.ms-excel" },
				{ ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
				{ ".ppt", "application/vnd.ms-powerpoint" },
				{ ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
				{ ".mp3", "audio/mpeg" },
				{ ".mp4", "video/mp4" }
			};

		/// <summary>
		/// Leading bytes of the content of each type.
		/// </summary>
		private static readonly KeyValuePair<byte[], string>[] _signatures = {
			new KeyValuePair<byte[], string>(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, "image/png"),
			new KeyValuePair<byte[], string>(new byte[] { 0xFF, 0xD8, 0xFF }, "image/jpeg"),
			new KeyValuePair<byte[], string>(Encoding.ASCII.GetBytes("GIF87a"), "image/gif"),
			new KeyValuePair<byte[], string>(Encoding.ASCII.GetBytes("GIF89a"), "image/gif"),
			new KeyValuePair<byte[], string>(Encoding.ASCII.GetBytes("BM"), "image/bmp"),
			new KeyValuePair<byte[], string>(new byte[] { 0x00, 0x00, 0x01, 0x00 }, "image/x-icon"),
			new KeyValuePair<byte[], string>(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, "image/tiff"),
			new KeyValuePair<byte[], string>(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, "image/tiff"),
			new KeyValuePair<byte[], string>(Encoding.ASCII.GetBytes("%PDF"), "application/pdf"),
			new KeyValuePair<byte[], string>(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, "application/zip"),
			new KeyValuePair<byte[], string>(new byte[] { 0x1F, 0x8B }, "application/gzip")
		};

		#endregion

		#region Methods: Private

		/// <summary>
		/// Data shorter than the signature never matches; otherwise only the first signature.Length
		/// bytes are compared, so a two-byte signature matches any data beginning with those two
		/// bytes.
		/// </summary>
		private static bool StartsWith(byte[] data, byte[] signature) {
			return data.Length >= signature.Length && data.Take(signature.Length).SequenceEqual(signature);
		}

		private static bool IsSvg(byte[] data) {
			// Decodes at most the first 1024 bytes as UTF-8 and trims a leading byte order mark
			// and whitespace before testing the text.
			string text = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 1024)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			// Text starting with "<svg" matches; text starting with "<?xml" matches only if "<svg"
			// appears within those decoded bytes, so other XML falls through to the default.
			return text.StartsWith("<svg", StringComparison.OrdinalIgnoreCase) ||
				(text.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase) &&
					text.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the MIME type of the file extension (with or without the leading dot); an unknown
		/// extension gives "application/octet-stream".
		/// </summary>
		/// <param name="extension">File extension, e.g. ".png".</param>
		public static MimeTypeResult GetMimeType(string extension) {
			if (string.IsNullOrEmpty(extension)) {
				return new MimeTypeResult(DefaultMimeType, new ArgumentNullOrEmptyException(nameof(extension)));
			}
			// Adds a missing dot, so "png" and ".png" both look up ".png". "tar.gz" becomes
			// ".tar.gz", which is not a key, so it gets the default.
			string key = extension.StartsWith(".") ? extension : "." + extension;
			return new MimeTypeResult(_mimeTypesByExtension.TryGetValue(key, out string mimeType)
				? mimeType
				: DefaultMimeType);
		}

		/// <summary>
		/// Returns the MIME type of the content by its first bytes; an unknown content gives
		/// "application/octet-stream".
		/// </summary>
		/// <param name="data">File content.</param>
		public static MimeTypeResult GetMimeType(byte[] data) {
			// An empty array is handled like null: the default type plus an error, with no
			// exception thrown.
			if (data == null || data.Length == 0) {
				return new MimeTypeResult(DefaultMimeType, new ArgumentNullOrEmptyException(nameof(data)));
			}
			// Signatures are tried in array order and the first match wins.
			foreach (KeyValuePair<byte[], string> signature in _signatures) {
				if (StartsWith(data, signature.Key)) {
					return new MimeTypeResult(signature.Value);
				}
			}
			// The SVG text check runs only after no binary signature has matched.
			return new MimeTypeResult(IsSvg(data) ? "image/svg+xml" : DefaultMimeType);
		}

		#endregion

	}

	#endregion

}
