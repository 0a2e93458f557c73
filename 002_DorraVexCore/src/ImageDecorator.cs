/*
 * Builds a JSON-like descriptor string for an image list item from the item name, the owning
 * schema name and a hash of the item's image content for a given culture.
 */
using System.Globalization;

namespace DorraVex.Core
{
	
	using DorraVex.Common;

	internal class ImageDecorator : IImageDecorator
	{
		private const string NoImageHash = "noimagehash";
		
		private const string ImageResourceTemplate =
			"{{\"source\": 3, \"params\": {{ \"schemaName\": \"{1}\", \"resourceItemName\": \"{0}\", \"hash\": \"{2}\" }}}}";
		
		/// <summary>
		/// Returns the NoImageHash marker when there is no image or no value for the culture;
		/// otherwise it returns the MD5 hash of the image bytes, so the descriptor changes whenever
		/// the content does.
		/// </summary>
		private string GetImageHash(LocalizableImage image, CultureInfo culture) {
			if (image == null) {
				return NoImageHash;
			}

			var value = image.GetCultureValueWithFallback(culture, false);
			if (value == null) {
				return NoImageHash;
			}

			var bytes = value.ToByteArray();
			var hash = FileUtilities.GetMD5Hash(bytes);
			return hash;
		}
		
		public string GetImageDescriptor(ImageListSchemaItem image, string schemaName, CultureInfo culture)
		{
			ValidateUtilities.CheckArgumentNull(image, nameof(image));
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaName, "schemaName");
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			string imageHash = GetImageHash(image.Image, culture);
			return string.Format(ImageResourceTemplate, image.Name, schemaName, imageHash);
		}
	}
}
