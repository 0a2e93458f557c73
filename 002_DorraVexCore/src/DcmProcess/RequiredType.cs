namespace DorraVex.Core.DcmProcess
{

	#region Enum: RequiredType

	/// <summary>
	/// Whether a case stage element must be completed before the case leaves the stage.
	/// </summary>
	public enum RequiredType
	{
		/// <summary>
		/// The element may stay uncompleted.
		/// </summary>
		Optional = 0,

		/// <summary>
		/// The element must be completed.
		/// </summary>
		Required = 1
	}

	#endregion

}
