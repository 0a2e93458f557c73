namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Text;
	using DorraVex.Common;

	#region Class: GraphicUtilities

	/// <summary>
	/// Utilities of images kept as resources.
	/// </summary>
	public static class GraphicUtilities
	{

		#region Fields: Public

		/// <summary>
		/// Extensions of the names of image resources, compared without regard to case.
		/// </summary>
		public static readonly ISet<string> ValidImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			".png", ".jpg", ".jpeg", ".gif", ".bmp", ".ico", ".svg"
		};

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the image held by a resource object: an image, its bytes, a stream, a drawing (saved as
		/// PNG) or the text of an SVG image. The extension of the resource name sets the content type.
		/// </summary>
		/// <param name="resource">Resource object.</param>
		/// <param name="resourceName">Name of the resource, with its extension.</param>
		public static DorraVexImage GetImageFromResourceObject(object resource, string resourceName) {
			string extension = Path.GetExtension(resourceName);
			switch (resource) {
				case DorraVexImage image:
					return image;
				case byte[] data:
					return DorraVexImage.FromStream(data, extension);
				case Stream stream:
					return DorraVexImage.FromStream(stream, extension);
				case Image drawing:
					using (var memoryStream = new MemoryStream()) {
						drawing.Save(memoryStream, ImageFormat.Png);
						return DorraVexImage.FromStream(memoryStream.ToArray(), extension);
					}
				case string text:
					return DorraVexImage.FromStream(Encoding.UTF8.GetBytes(text), extension);
				default:
					throw new UnsupportedTypeException(resource?.GetType().FullName ?? "null");
			}
		}

		#endregion

	}

	#endregion

}
