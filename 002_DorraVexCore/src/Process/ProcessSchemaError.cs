namespace DorraVex.Core.Process
{
	/// <summary>
	/// The <see cref="BaseProcessSchemaElement" /> validation error type. Represents graphic errors in the flow schema.
	/// </summary>
	public enum ProcessSchemaError
	{

		/// <summary>
		/// Represents isolated elements.
		/// </summary>
		IsolatedElement,

		/// <summary>
		/// Represents invalid elements.
		/// </summary>
		InvalidElement,

		/// <summary>
		/// Represents isolated elements.
		/// </summary>
		IsolatedElements = IsolatedElement

	}
}
