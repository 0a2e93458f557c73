/*
 * Default transition between DCM schema elements: IsDefault is true, and it turns into a plain
 * sequence flow from source to target once it passes validation. Clone copies it through the
 * protected constructor.
 */
#region Usings


using DorraVex.Core.Process;
using DorraVex.Core.Process.Configuration;

#endregion

namespace DorraVex.Core.DcmProcess
{
	#region Class: DefaultDcmSchemaElementTransition

	[MetaType("{B55ABA93-5590-4806-92F2-C2A7B9D5C379}")]
	public class DefaultDcmSchemaElementTransition : DcmSchemaElementTransition
	{

		#region Constructors: Protected

		protected DefaultDcmSchemaElementTransition(DefaultDcmSchemaElementTransition source) : base(source) {
		}

		#endregion

		#region Constructors: Public

		public DefaultDcmSchemaElementTransition() { }

		#endregion

		#region Properties: Public

		public override bool IsDefault => true;

		#endregion

		#region Methods: Public

		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			// Checked before the sequence flow is added to flowSchema.
			CheckIsValid();
			return flowSchema.AddSequenceFlow(SourceElement, TargetElement);
		}

		public override object Clone() {
			return new DefaultDcmSchemaElementTransition(this);
		}

		#endregion
	}

	#endregion

}
