namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// Direction of a parameter.
	/// </summary>
	public enum ParameterDirection
	{

		/// <summary>
		/// Not set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Input.
		/// </summary>
		Input = 1,

		/// <summary>
		/// Output.
		/// </summary>
		Output = 2,

		/// <summary>
		/// Input and output.
		/// </summary>
		InputOutput = 3,

		/// <summary>
		/// Return value.
		/// </summary>
		Return = 4,

		/// <summary>
		/// Local variable.
		/// </summary>
		Variable = 5
	}

	#endregion

}
