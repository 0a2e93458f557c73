/*
 * Builds a non-interactive script task whose script evaluates a schema formula. The result is
 * written to the result parameter path through the owning process's parameter value provider.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	public class ProcessFormulaScriptTask : ProcessScriptTask
	{
	
		#region Fields: Private
		
		private readonly string _resultParameterMetaPath;
		private readonly ProcessParameterMapInfo _bodyParameterMapInfo;

		#endregion

		#region Constructors: Internal

		internal ProcessFormulaScriptTask(ProcessSchemaFormulaTask schemaElement) {
			ValidateUtilities.CheckArgumentNull(schemaElement, "schemaElement");
			_resultParameterMetaPath = schemaElement.ResultParameterMetaPath;
			// The body parameter is addressed by the schema element UId paired with the body
			// parameter UId.
			_bodyParameterMapInfo = new ProcessParameterMapInfo (schemaElement.UId, schemaElement.BodyParameter.UId);
			Script = SetParameterValue;
			IsInteractive = false;
		}

		#endregion

		#region Methods: Private
		
		/// <summary>
		/// Always returns true after evaluating the formula. Owner must be set by the time the
		/// script runs.
		/// </summary>
		private bool SetParameterValue(ProcessExecutingContext context) {
			Owner.ParameterValueProvider.EvaluateFormula(_bodyParameterMapInfo, _resultParameterMetaPath, string.Empty);
			return true;
		}

		#endregion
		
	}

}
