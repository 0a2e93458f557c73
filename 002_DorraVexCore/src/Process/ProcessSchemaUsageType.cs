namespace DorraVex.Core.Process
{
	/// <summary>
	/// Schema application mode.
	/// </summary>
	public enum ProcessSchemaUsageType
	{
		/// <summary>
		/// None means no usage mode has been assigned.
		/// </summary>
		None,
		General,
		Advanced
	}
}
