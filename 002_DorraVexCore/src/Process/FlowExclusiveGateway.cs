/*
 * Conditional gateway tagged "EG" whose base evaluates outgoing conditions with the Exclusive
 * strategy; Clone builds the copy through the element constructor, which keeps that strategy.
 */
namespace DorraVex.Core.Process
{
    public class FlowExclusiveGateway : FlowConditionalGateway
    {
        public FlowExclusiveGateway(FlowSchema flowSchema)
            : base(flowSchema, "EG", DorraVex.Core.Process.ConditionEvalStrategy.Exclusive)
        {
        }

        public FlowExclusiveGateway(FlowElement flowElement)
            : base(flowElement, DorraVex.Core.Process.ConditionEvalStrategy.Exclusive)
        {
        }

        public override FlowElement Clone()
        {
            return new FlowExclusiveGateway(this);
        }
    }
}
