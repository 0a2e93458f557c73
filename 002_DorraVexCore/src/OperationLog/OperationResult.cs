namespace DorraVex.Core.OperationLog
{

	#region Enum: OperationResult

	/// <summary>
	/// Result of a logged operation; the name is the code of the SysOperationResult record.
	/// </summary>
	public enum OperationResult
	{
		Success,
		Failure
	}

	#endregion

}
