namespace DorraVex.Core.Process
{

	#region Enum: ProcessReadDataResultType

	/// <summary>
	/// Represents the data reading task result. 
	/// </summary>
	public enum ProcessReadDataResultType
	{

		/// <summary>
		/// Entity. 
		/// </summary>
		Entity,

		/// <summary>
		/// Functions.
		/// </summary>
		Function,

		/// <summary>
		/// Collection of entities.
		/// </summary>
		EntityCollection
	}

	#endregion


}
