namespace DorraVex.Core.DesignMode
{

	#region Enum: SchemaContentType

	/// <summary>
	/// Type of a schema content part, stored as a number in SysSchemaContent.ContentType.
	/// </summary>
	public enum SchemaContentType
	{

		/// <summary>
		/// JavaScript part.
		/// </summary>
		Js = 0,

		/// <summary>
		/// LESS styles part.
		/// </summary>
		Less = 1,

		/// <summary>
		/// C# source code part.
		/// </summary>
		SourceCode = 2
	}

	#endregion

}
