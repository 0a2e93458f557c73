namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Logical operation that joins conditions, without an empty value.
	/// </summary>
	public enum LogicalOperationStrict
	{

		/// <summary>
		/// Logical AND.
		/// </summary>
		And = 0,

		/// <summary>
		/// Logical OR.
		/// </summary>
		Or = 1
	}

	#endregion

}
