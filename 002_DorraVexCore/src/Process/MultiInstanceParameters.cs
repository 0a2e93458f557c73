/*
 * Resolves, from an element's parameter collection, the parameters that multi-instance schema
 * options name by UId. These are the output collection and the total, completed and terminated
 * iteration counts.
 */
namespace DorraVex.Core.Process
{
	internal class MultiInstanceParameters
	{
		/// <summary>
		/// Leaves all four parameters null so callers can assign them directly.
		/// </summary>
		internal MultiInstanceParameters()
		{ }

		/// <summary>
		/// Each lookup goes through GetByUId with the UId held in schemaOptions; what an unset UId
		/// resolves to depends on GetByUId.
		/// </summary>
		internal MultiInstanceParameters(ProcessSchemaParameterCollection elementParameters, ProcessSchemaMultiInstanceOptions schemaOptions)
		{
			ProcessSchemaParameter outputCollectionParameter = elementParameters.GetByUId(schemaOptions.OutputCollectionParameterUId);
			OutputCollectionParameter = outputCollectionParameter;
			TotalIterationsCountParameter = elementParameters.GetByUId(schemaOptions.TotalIterationsCountParameterUId);
			CompletedIterationsCountParameter = elementParameters.GetByUId(schemaOptions.CompletedIterationsCountParameterUId);
			TerminatedIterationsCountParameter = elementParameters.GetByUId(schemaOptions.TerminatedIterationsCountParameterUId);
		}

		internal ProcessSchemaParameter OutputCollectionParameter { get; set; }

		internal ProcessSchemaParameter TotalIterationsCountParameter { get; set; }

		internal ProcessSchemaParameter CompletedIterationsCountParameter { get; set; }

		internal ProcessSchemaParameter TerminatedIterationsCountParameter { get; set; }
	}
}
