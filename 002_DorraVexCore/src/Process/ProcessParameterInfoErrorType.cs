namespace DorraVex.Core.Process
{
	/// <summary>
	/// Error type when getting information about process parameter.
	/// </summary>
	internal enum ProcessParameterInfoErrorType
	{
		/// <summary>
		/// Entity schema not found.
		/// </summary>
		EntitySchemaNotFound,

		/// <summary>
		/// Entity schema column not found.
		/// </summary>
		EntitySchemaColumnNotFound,

		/// <summary>
		/// Parameter not found.
		/// </summary>
		ParameterNotFound
	}
}
