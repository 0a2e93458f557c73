namespace DorraVex.Core.Process
{
	/// <summary>
	/// Shape border types.
	/// </summary>
	public enum ProcessSchemaEditShapeBorderType
	{
		/// <summary>
		/// DoubleBorder draws two outlines rather than a thicker one.
		/// </summary>
		Thin,
		Thick,
		DoubleBorder
	}
}
