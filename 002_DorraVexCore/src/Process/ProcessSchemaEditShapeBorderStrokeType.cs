namespace DorraVex.Core.Process
{
	/// <summary>
	/// Shape border stroke types.
	/// </summary>
	public enum ProcessSchemaEditShapeBorderStrokeType
	{
		/// <summary>
		/// Stroke pattern is independent of the border thickness chosen by
		/// ProcessSchemaEditShapeBorderType.
		/// </summary>
		Solid,
		Dotted,
		FrequentDotted,
		Dashed
	}
}
