/*
 * Supplies the parts that depend on ProcessSchema: a flow schema generator over the schema and an
 * element factory for a given process set.
 */
namespace DorraVex.Core.Process
{

	#region Class: ProcessSchemaDependencyFactory

	/// <summary>
	/// Represents a factory of the process schema dependences.
	/// </summary>
	internal class ProcessSchemaDependencyFactory : BaseProcessSchemaDependencyFactory<ProcessSchema>
	{

		#region Constructors: Public

		/// <summary>
		/// FlowSchemaGenerator reads this Schema and builds a new generator on each access.
		/// </summary>
		public ProcessSchemaDependencyFactory(ProcessSchema processSchema) {
			Schema = processSchema;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override IFlowSchemaGenerator FlowSchemaGenerator => new FlowSchemaGenerator(Schema);

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override IProcessElementFactory CreateProcessElementFactory(ProcessComponentSet process) {
			return new ProcessElementFactory(process);
		}

		#endregion

	}

	#endregion

}
