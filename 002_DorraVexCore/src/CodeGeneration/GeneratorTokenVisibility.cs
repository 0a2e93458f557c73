namespace DorraVex.Core.CodeGeneration
{

	#region Enum: GeneratorTokenVisibility

	/// <summary>
	/// Visibility of a generated code element; its lower-case name is the C# access modifier.
	/// </summary>
	public enum GeneratorTokenVisibility
	{
		/// <summary>
		/// No access modifier is written.
		/// </summary>
		None,

		/// <summary>
		/// Public element.
		/// </summary>
		Public,

		/// <summary>
		/// Protected element.
		/// </summary>
		Protected,

		/// <summary>
		/// Internal element.
		/// </summary>
		Internal,

		/// <summary>
		/// Private element.
		/// </summary>
		Private,

		/// <summary>
		/// Tokens that hold the flow element information of a process schema; no access modifier is written.
		/// </summary>
		ProcessSchemaFlowElementInformation
	}

	#endregion

}
