namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Type of a localizable resource value.
	/// </summary>
	public enum LocalizableResourceType
	{

		/// <summary>
		/// Text.
		/// </summary>
		String = 0,

		/// <summary>
		/// Text.
		/// </summary>
		Text = String,

		/// <summary>
		/// Raster image.
		/// </summary>
		BinaryImage = 1,

		/// <summary>
		/// Raster image.
		/// </summary>
		Image = BinaryImage,

		/// <summary>
		/// Vector (SVG) image.
		/// </summary>
		SvgImage = 2,

		/// <summary>
		/// Vector (SVG) image.
		/// </summary>
		VectorGraphicsImage = SvgImage
	}

	#endregion

}
