namespace DorraVex.Common
{

	#region Enum: BitwiseOperation

	/// <summary>
	/// Bitwise operation.
	/// </summary>
	public enum BitwiseOperation
	{
		/// <summary>
		/// Bitwise AND.
		/// </summary>
		And,

		/// <summary>
		/// Bitwise OR.
		/// </summary>
		Or,

		/// <summary>
		/// Bitwise exclusive OR.
		/// </summary>
		Xor,

		/// <summary>
		/// Bitwise NOT (ones' complement).
		/// </summary>
		Not,

		/// <summary>
		/// Ones' complement, the same as Not.
		/// </summary>
		OnesComplement = Not
	}

	#endregion

}
