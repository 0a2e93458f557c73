/*
 * Conditional gateway tagged "IG" whose constructors both hand the Inclusive strategy to the base,
 * so condition evaluation is chosen there.
 */
namespace DorraVex.Core.Process
{
    public class FlowInclusiveGateway : FlowConditionalGateway
    {
        #region Constructors: Public

        public FlowInclusiveGateway(FlowSchema flowSchema)
            : base(flowSchema, "IG", DorraVex.Core.Process.ConditionEvalStrategy.Inclusive)
        {
        }

        public FlowInclusiveGateway(FlowElement flowElement)
            : base(flowElement, DorraVex.Core.Process.ConditionEvalStrategy.Inclusive)
        {
        }

        #endregion
        
        #region Methods: Public

        public override FlowElement Clone()
        {
            // The copy goes through the FlowElement constructor, which again fixes the Inclusive
            // strategy.
            return new FlowInclusiveGateway(this);
        }

        #endregion
    }
}
