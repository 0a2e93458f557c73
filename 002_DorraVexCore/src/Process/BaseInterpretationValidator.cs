/*
 * Checks a process schema against a list of validation rules for interpretable execution and
 * gathers the non-empty rule results into one ProcessValidationResult. The public overloads get
 * their rules from GetDefaultValidationRules, which here yields an empty list, so the result holds
 * no entries unless a subclass overrides it.
 */
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: BaseInterpretationValidator

	internal class BaseInterpretationValidator<TProcessSchema> : IInterpretationValidator<TProcessSchema>
		where TProcessSchema : BaseProcessSchema
	{

	#region Constructors: Public
	
		public BaseInterpretationValidator(UserConnection userConnection) 
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			UserConnection = userConnection;
			
		}

	#endregion

	#region Properties: Protected

		protected UserConnection UserConnection { get; }

	#endregion

	#region Methods: Internal

		/// <summary>
		/// Rules run in list order. Null results, and results with no entries and no message, are
		/// dropped. Unless checkAllRules is set, the first kept result that is an error or is not
		/// interpretable ends the loop. Example: with rules A (interpretable warning), B (error)
		/// and C, the results hold A and B and C never runs. With checkAllRules set, C also runs,
		/// and if C is an error its message replaces B's.
		/// </summary>
		internal ProcessValidationResult Validate(TProcessSchema processSchema, List<IProcessSchemaValidationRule> validationRules, bool checkAllRules = false)
		{

			ValidateUtilities.CheckArgumentNull(processSchema, "processSchema");
			ValidateUtilities.CheckArgumentNull(validationRules, "validationRules");
			
			var processValidationResult = new LinkedList<IProcessValidationResult>();
			var validationResult = new ProcessValidationResult(){
				ExecutionMode = ExecutionMode.Interpretable,
				Results = processValidationResult
			};
			foreach (var validationRule in validationRules) {
				IProcessValidationResult rule = validationRule.Validate();
				if (rule != null) {
					if (rule.Results.Count != 0 || rule.Message.IsNotNullOrEmpty()) { 
						bool isError = rule.MessageType == MessageType.Error;
						if (isError) {
							validationResult.MessageType = MessageType.Error;
							validationResult.Message = rule.Message;
						}
						processValidationResult.AddLast(rule);
						if (checkAllRules == false && (rule.IsInterpretable == false | isError)) {
							break;
						}
					}
				}
			}
			
			return validationResult;
		}

		#endregion

	#region Methods: Protected

		protected internal virtual List<IProcessSchemaValidationRule> GetDefaultValidationRules(TProcessSchema schema) {
			return new List<IProcessSchemaValidationRule>();
		}
		
	#endregion

	#region Methods: Public

		public ProcessValidationResult Validate(TProcessSchema processSchema, bool checkAllRules) {
			List<IProcessSchemaValidationRule> validationRules = GetDefaultValidationRules(processSchema);		
			return Validate(processSchema, validationRules, checkAllRules);
		}
		
		public ProcessValidationResult Validate(TProcessSchema processSchema) {
			return Validate(processSchema, checkAllRules: false);
		}
		
	#endregion

	}

	#endregion

}
