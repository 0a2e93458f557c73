/*
 * Supplies the validation rules for a DcmSchema as the base rules plus a rule checking parameter
 * values.
 */
namespace DorraVex.Core.DcmProcess {

	#region Using Directives

	using System.Collections.Generic;
	using DorraVex.Core.Process;

	#endregion

	///<summary>
	/// Проверяет корректность схемы процесса.
	///</summary>
	internal sealed class DcmInterpretationValidator : BaseInterpretationValidator<DcmSchema>
	{

		#region Constructors: Public

		public DcmInterpretationValidator(UserConnection userConnection) : base(userConnection) { }

		#endregion


		#region Methods: Protected

		protected internal override List<IProcessSchemaValidationRule> GetDefaultValidationRules(DcmSchema schema) {
			// The new rule is appended after the base rules and receives this validator's
			// UserConnection.
			var result = base.GetDefaultValidationRules(schema);
			result.Add(new ParameterValuesValidationRule(schema, UserConnection));
			return result;
		}

		#endregion

	}

}
