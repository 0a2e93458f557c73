namespace DorraVex.Core.DB
{
	#region Enum: ValidateResult

	/// <summary>
	/// Result of the validation query.
	/// </summary>
	public enum ValidateResult
	{
		/// <summary>
		/// Validation failed and cannot be fixed by the action chain.
		/// </summary>
		Error = -1,

		/// <summary>
		/// The data needs the first chain of actions.
		/// </summary>
		FirstChain = 0,

		/// <summary>
		/// The data needs no chain of actions.
		/// </summary>
		SecondChain = 1
	}

	#endregion

}
