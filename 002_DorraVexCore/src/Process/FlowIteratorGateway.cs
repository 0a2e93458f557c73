/*
 * Gateway tagged "FIG" that runs once per iteration inside the current flow context. Accept
 * advances the iteration number and decides, through a field read by OnVisited, whether to loop
 * along conditional sequence flows or leave along the others.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.Core.Process
{
    using DorraVex.Common;

    internal class FlowIteratorGateway : BaseFlowGateway
    {
        /// <summary>
        /// Written by Accept just before base.Accept and read in OnVisited.
        /// </summary>
        private bool _executeNextIteration;

        protected FlowIteratorGateway(FlowIteratorGateway source)
            : base(source)
        {
        }

        public FlowIteratorGateway(FlowSchema flowSchema)
            : base(flowSchema, "FIG")
        {
        }

        internal override bool UseClonedInstance => false;

        #region Methods: Protected

        protected override IEnumerable<FlowElement> OnVisited(FlowElement flowElement)
        {
            // Takes only conditional flows while another iteration remains, and only
            // non-conditional ones after that.
            return FlowSchema.FindSequenceFlowsBySourceUId(UId)
                .Where(f => _executeNextIteration == (f is ConditionalSequenceFlow))
                .Select(flow => FlowSchema.GetFlowElement(flow.TargetFlowElementUId))
                .ToList();
        }

        #endregion

        #region Methods: Public

        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null)
        {
			MultiInstanceExecutionData iterationData = visitor.FlowContextCollection.Current
                ?.MultiInstanceExecutionData ?? throw new NullOrEmptyException($"Error in {Name}: flowContext is not defined");
	        iterationData.CurrentIterationNumber++;

			// With total 3, the first two visits give numbers 1 and 2, so the loop goes on. The
			// third visit gives 3, which ends the loop and sets AllIterationsStarted.
			_executeNextIteration = iterationData.CurrentIterationNumber < iterationData.TotalNumberOfIterations;
			iterationData.AllIterationsStarted = !_executeNextIteration;

			base.Accept(visitor, this);
		}

        /// <inheritdoc />
        public override FlowElement Clone()
        {
            return new FlowIteratorGateway(this);
        }

        #endregion
    }
}
