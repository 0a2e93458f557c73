namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Logical operation that joins a condition to the previous ones.
	/// </summary>
	public enum LogicalOperation
	{

		/// <summary>
		/// No operation; the condition stands alone.
		/// </summary>
		None = 0,

		/// <summary>
		/// Logical AND.
		/// </summary>
		And = 1,

		/// <summary>
		/// Logical AND that the caller did not set explicitly.
		/// </summary>
		ImplicitAnd = And,

		/// <summary>
		/// Logical OR.
		/// </summary>
		Or = 2,

		/// <summary>
		/// Not defined; has no SQL form.
		/// </summary>
		Undefined = 3
	}

	#endregion

}
