namespace DorraVex.Core.Process
{
	/// <summary>
	/// Multi-instance execution mode.
	/// </summary>
	public enum MultiInstanceExecutionMode
	{

		/// <summary>
		/// Sequential.
		/// </summary>
		Sequential,

		/// <summary>
		/// Parallel.
		/// </summary>
		Parallel

	}
}
