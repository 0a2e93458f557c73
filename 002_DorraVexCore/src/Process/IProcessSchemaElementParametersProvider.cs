namespace DorraVex.Core.Process
{
	using System.Collections.Generic;

	#region Interface: IProcessSchemaElementParametersProvider

	///<summary>
	/// Provides actual parameters of the process schema element.
	///</summary>
	internal interface IProcessSchemaElementParametersProvider
	{

		#region Methods: Public

		/// <summary>
		/// Returns actual parameters.
		/// </summary>
		/// <param name="processSchemaElement">Process schema element.</param>
		/// <param name="schemaManagerProvider">Schema manager provider.</param>
		/// <returns>Actual parameters.</returns>
		IReadOnlyCollection<ProcessSchemaParameter> GetActualParameters(ProcessSchemaParametrizedFlowNode processSchemaElement,
				SchemaManagerProvider schemaManagerProvider);
		#endregion

	}

	#endregion
}
