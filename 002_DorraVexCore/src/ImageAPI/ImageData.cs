/*
 * Carries an image's file name, MIME type, main stream and preview stream; disposing it releases
 * both streams.
 */
namespace DorraVex.Core.ImageAPI {
	using System;
	using System.IO;

	public class ImageData : IDisposable
	{
		public string FileName { get; set; } = default;
		public string MimeType { get; set; } = default;
		public Stream Stream { get; set; } = default;

		public Stream PreviewStream { get; set; } = default;

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stream?.Dispose();
				PreviewStream?.Dispose();
			}

			// References are dropped so that a second Dispose call finds nothing to release.
			PreviewStream = null;
			Stream = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
