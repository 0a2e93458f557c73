namespace DorraVex.Core.ImageAPI
{
	using System;
	using System.Drawing.Imaging;
	using System.IO;

	#region Interface: IImageAPI

	/// <summary>
	/// Saves, reads and removes images of the image store.
	/// </summary>
	public interface IImageAPI
	{

		#region Methods: Public

		/// <summary>
		/// Saves a new image and returns its identifier.
		/// </summary>
		Guid Save(Stream source, string mimeType, string name);

		/// <summary>
		/// Saves the image under the identifier and returns it.
		/// </summary>
		Guid Save(Stream source, string mimeType, string name, Guid id);

		/// <summary>
		/// Replaces the content of the image with the identifier and returns it.
		/// </summary>
		Guid Save(Stream source, Guid id);

		/// <summary>
		/// Returns the image with the identifier.
		/// </summary>
		ImageData Get(Guid id);

		/// <summary>
		/// Removes the image with the identifier. Returns true when it was removed.
		/// </summary>
		bool Remove(Guid id);

		/// <summary>
		/// Saves a preview of the image, scaled to fit the width and height.
		/// </summary>
		void SaveThumbnail(Guid id, int width, int height, ImageFormat imageFormat = null, long quality = 100L);

		#endregion

	}

	#endregion

}
