namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Content type of an image.
	/// </summary>
	public enum DorraVexImageContentType
	{

		/// <summary>
		/// Not specified; a raster image.
		/// </summary>
		Empty = 0,

		/// <summary>
		/// Vector (SVG) image.
		/// </summary>
		Svg = 1
	}

	#endregion

}
