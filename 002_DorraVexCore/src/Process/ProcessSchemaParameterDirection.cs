namespace DorraVex.Core.Process
{

	#region Enum: ProcessSchemaParameterDirection

	/// <summary>
	/// Parameter direction.
	/// </summary>
	public enum ProcessSchemaParameterDirection
	{

		/// <summary>
		/// Input parameter.
		/// </summary>
		In,

		/// <summary>
		/// Output parameter.
		/// </summary>
		Out,

		/// <summary>
		/// Variable.
		/// </summary>
		Variable

	}

	#endregion
}
