namespace DorraVex.Core.Process
{
	/// <summary>
	/// Pool direction.
	/// </summary>
	public enum ProcessSchemaPoolDirectionType
	{
		/// <summary>
		/// Vertical pool.
		/// </summary>
		Vertical,

		/// <summary>
		/// Horizontal pool.
		/// </summary>
		Horizontal
	}
}
