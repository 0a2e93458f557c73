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
        /// Only a throw message element ("ITM") whose Message equals this catcher's Message passes, or no
        /// predecessor (the catcher's waiting process element has completed); any other is ignored without error.
        /// </summary>
        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement)
        {
            if (previousFlowElement != null && previousFlowElement.BpmnElementName != "ITM")
            {
                return;
            }
            var throwMessage = previousFlowElement as FlowIntermediateThrowMessage;
            if (throwMessage != null && throwMessage.Message != Message)
            {
                return;
            }
            // Passes itself rather than the thrower as the previous element, so later elements see
            // this catcher as their source.
            base.Accept(visitor, this);
        }

        public override FlowElement Clone()
        {
            return new FlowIntermediateCatchMessage(this);
        }

        #endregion
    }
}
