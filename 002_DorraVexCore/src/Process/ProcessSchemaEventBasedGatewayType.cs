namespace DorraVex.Core.Process
{
	/// <summary>
	/// Event-based gateway type.
	/// </summary>
	public enum ProcessSchemaEventBasedGatewayType
	{

		/// <summary>
		/// Default type.
		/// </summary>
		Default,

		/// <summary>
		/// Parallel type.
		/// </summary>
		Parallel,

		/// <summary>
		/// Exclusive type.
		/// </summary>
		Exclusive

	}
}
