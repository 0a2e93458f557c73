/*
 * Supplies the DCM-specific parts that the base process schema dependency factory asks for: a flow
 * schema generator bound to the given schema, the shared extra-data builder, and an element
 * factory for each component set.
 */
namespace DorraVex.Core.DcmProcess
{
	using DorraVex.Core.Process;

	#region Class: DcmSchemaDependencyFactory

	/// <summary>
	/// Represents a factory of schema dependences.
	/// </summary>
	internal class DcmSchemaDependencyFactory : BaseProcessSchemaDependencyFactory<DcmSchema>
	{
		#region Constructors: Public

		public DcmSchemaDependencyFactory(DcmSchema dcmSchema) {
			Schema = dcmSchema;
		}

		#endregion

		#region Properties: Public

		public override IFlowSchemaGenerator FlowSchemaGenerator {
			get {
				// A new generator is built on every read, each bound to the Schema set in the
				// constructor.
				return new DcmFlowSchemaGenerator(Schema);
			}
		}

		public override IElementExtraDataBuilder ElementExtraDataBuilder {
			get {
				return DcmElementExtraDataBuilder.Instance;
			}
		}

		#endregion

		#region Methods: Public

		public override IProcessElementFactory CreateProcessElementFactory(ProcessComponentSet process) {
			return new DcmProcessElementFactory(process);
		}

		#endregion
	}

	#endregion
}
