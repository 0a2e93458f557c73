namespace DorraVex.Core.DcmProcess
{

	#region Enum: TransitionType

	/// <summary>
	/// When a case moves on from a stage by itself.
	/// </summary>
	public enum TransitionType
	{
		/// <summary>
		/// The stage changes only when the user changes it.
		/// </summary>
		Standard = 0,

		/// <summary>
		/// The stage changes once its required elements are completed.
		/// </summary>
		AfterRequired = 1,

		/// <summary>
		/// The stage changes once all its elements are completed.
		/// </summary>
		AfterAll = 2
	}

	#endregion

}
