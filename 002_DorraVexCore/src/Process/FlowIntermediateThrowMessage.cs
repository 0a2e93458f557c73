/*
 * Throw message event tagged "ITM" that, when visited, picks the catchers of its message from the
 * schema. Accept always passes itself as predecessor, and the Visited handler wired in each
 * constructor selects the targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.Core.Process
{
    public class FlowIntermediateThrowMessage : FlowIntermediateMessageEvent
    {
        #region Constructors: Private

        private FlowIntermediateThrowMessage(FlowIntermediateThrowMessage flowElement)
            : base(flowElement)
        {
            // The copy subscribes its own handler, since Initialize binds OnVisited of this
            // instance.
            Initialize();
        }

        #endregion

        #region Methods: Private

        private void Initialize()
        {
            Visited += OnVisited;
        }

        /// <summary>
        /// Keeps each schema element tagged "SM" or "ICM" whose Message matches this one under
        /// invariant-culture comparison; a tagged element that isn't a FlowIntermediateMessageEvent
        /// is kept regardless. With Message "A", catchers with "A" stay and catchers with "B" drop.
        /// </summary>
        private IEnumerable<FlowElement> OnVisited(FlowElement flowElement)
        {
            return FlowSchema.FlowElements.Where(element =>
            {
                if (element.BpmnElementName != "SM" && element.BpmnElementName != "ICM")
                {
                    return false;
                }
                FlowIntermediateMessageEvent intermediateMessageEvent = element as FlowIntermediateMessageEvent;
                // silent or wasn't defined catch intermediate message event
                return intermediateMessageEvent == null || string.Equals(intermediateMessageEvent.Message, Message,
                    StringComparison.InvariantCulture);
            }).ToList();
        }

        #endregion

        #region Constructors: Public

        public FlowIntermediateThrowMessage(FlowSchema flowSchema)
            : base(flowSchema, "ITM")
        {
            Initialize();
        }

        #endregion

        #region Methods: Public

        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement)
        {
            // Passing this instead of the received predecessor lets
            // FlowIntermediateCatchMessage.Accept see an "ITM" element and compare messages.
            base.Accept(visitor, this);
        }

        public override FlowElement Clone()
        {
            return new FlowIntermediateThrowMessage(this);
        }

        #endregion
    }
}
