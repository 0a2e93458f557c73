namespace DorraVex.Core.Process
{
	/// <summary>
	/// Provides process schema interpretation validation.
	/// </summary>
	public interface IInterpretationValidator<in TProcessSchema> where TProcessSchema : BaseProcessSchema
	{
		/// <summary>
		/// Validates the specified process schema.
		/// </summary>
		/// <param name="processSchema">Process schema.</param>
		/// <param name="checkAllRules">Specifies whether all rules should be validated.</param>
		/// <returns>A value indicating whether the validation is successful.</returns>
		ProcessValidationResult Validate(TProcessSchema processSchema, bool checkAllRules);

		/// <summary>
		/// Validates the specified process schema with check action by user and global settings.
		/// </summary>
		/// <param name="processSchema">Process schema.</param>
		ProcessValidationResult Validate(TProcessSchema processSchema);
	}
}
