namespace DorraVex.Core.Process
{
	using System;
	using System.Linq;

	#region Class: ImageUrlBuilder

	/// <summary>
	/// Builds the relative addresses of the images that the designer shows for the process elements.
	/// </summary>
	internal static class ImageUrlBuilder
	{

		#region Constants: Private

		/// <summary>
		/// Relative address of the image service.
		/// </summary>
		private const string ImageServiceUrl = "ImageService";

		#endregion

		#region Methods: Private

		private static string BuildUrl(params string[] segments) {
			return ImageServiceUrl + "/" + string.Join("/", segments.Select(Uri.EscapeDataString));
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the address of the image kept in the resources.
		/// </summary>
		/// <param name="resourceManagerName">Name of the resource manager that holds the image.</param>
		/// <param name="imageName">Image name.</param>
		/// <param name="imageSource">Source of the image, for example "res" for the resources.</param>
		public static string GetImageUrl(string resourceManagerName, string imageName, string imageSource) {
			return BuildUrl(imageSource, resourceManagerName, imageName);
		}

		/// <summary>
		/// Returns the address of the image kept in a schema.
		/// </summary>
		/// <param name="schemaManagerName">Name of the schema manager.</param>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <param name="imagePropertyName">Name of the schema property that holds the image.</param>
		public static string GetImageUrl(string schemaManagerName, Guid schemaUId, string imagePropertyName) {
			return BuildUrl(imagePropertyName, schemaManagerName, schemaUId.ToString());
		}

		#endregion

	}

	#endregion

}
