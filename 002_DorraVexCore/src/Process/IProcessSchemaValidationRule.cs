#region Interface: IProcessSchemaValidationRule

namespace DorraVex.Core.Process
{

	/// <summary>
	/// Provides access to the process schema validation rule.
	/// </summary>
	internal interface IProcessSchemaValidationRule
	{
		
		#region Methods: Public

		/// <summary>
		/// Validates the schema.
		/// </summary>
		/// <returns>Validation result.</returns>
		IProcessValidationResult Validate();

		#endregion

	}

	#endregion

}
