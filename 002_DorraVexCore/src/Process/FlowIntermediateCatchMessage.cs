namespace DorraVex.Core.Process
{
    public class FlowIntermediateCatchMessage : FlowIntermediateMessageEvent
    {
        #region Constructors: Private

        private FlowIntermediateCatchMessage(FlowIntermediateCatchMessage flowIntermediateCatchMessage)
            : base(flowIntermediateCatchMessage)
        {
        }

        #endregion

        #region Constructors: Public

        public FlowIntermediateCatchMessage(FlowSchema flowSchema)
            : base(flowSchema, "ICM")
        {
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Only a throw message element ("ITM") whose Message equals this catcher's Message passes;
        /// any other predecessor is ignored without error.
        /// </summary>
        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement)
        {
            if (previousFlowElement.BpmnElementName != "ITM")
            {
                return;
            }
            // The cast relies on every "ITM" element being a FlowIntermediateThrowMessage; another
            // type with that code would throw here.
            FlowIntermediateThrowMessage throwMessage = (FlowIntermediateThrowMessage)previousFlowElement;
            if (throwMessage.Message != Message)
            {
                return;
            }
            // Passes itself rather than the thrower as the previous element, so later elements see
            // this catcher as their source.
            base.Accept(visitor, this);
        }

        public override FlowElement Clone()
        {
            return new FlowIntermediateCatchMessage((FlowIntermediateCatchMessage)this);
        }

        #endregion
    }
}
