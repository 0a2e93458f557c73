namespace DorraVex.Core
{
	using System.Globalization;
	using DorraVex.Core.Factories;

	/// <summary>
	/// Предоставляет возможность получения дескрипторов изображений.
	/// </summary>
	internal interface IImageDecorator
	{

		#region Methods: Public

		/// <summary>
		/// Returns a descriptor for the image that depends on the schema name and the culture.
		/// </summary>
		string GetImageDescriptor(ImageListSchemaItem image, string schemaName, CultureInfo culture);

		#endregion

	}
}
