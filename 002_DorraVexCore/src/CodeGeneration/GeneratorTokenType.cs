namespace DorraVex.Core.CodeGeneration
{

	#region Enum: GeneratorTokenType

	/// <summary>
	/// Kind of a generated code token.
	/// </summary>
	public enum GeneratorTokenType
	{
		/// <summary>
		/// Namespace.
		/// </summary>
		Namespace,

		/// <summary>
		/// Using directives.
		/// </summary>
		Using,

		/// <summary>
		/// Region.
		/// </summary>
		Region,

		/// <summary>
		/// Documentation comment.
		/// </summary>
		Documentation,

		/// <summary>
		/// Attribute.
		/// </summary>
		Attribute,

		/// <summary>
		/// Class.
		/// </summary>
		Class,

		/// <summary>
		/// Enumeration.
		/// </summary>
		Enum,

		/// <summary>
		/// Field.
		/// </summary>
		Field,

		/// <summary>
		/// Property.
		/// </summary>
		Property,

		/// <summary>
		/// Constructor.
		/// </summary>
		Constructor,

		/// <summary>
		/// Method.
		/// </summary>
		Method,

		/// <summary>
		/// Code written as given.
		/// </summary>
		Code
	}

	#endregion

}
