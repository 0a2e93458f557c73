namespace DorraVex.Core.Process
{
	/// <summary>
	/// Alignment directions.
	/// </summary>
	public enum ProcessSchemaEditItemAlignment
	{
		/// <summary>
		/// None means no alignment is applied.
		/// </summary>
		None,
		Top,
		Right,
		Bottom,
		Left
	}
}
