/*
 * Join point tagged "FJIG" for the iterations of the current flow context. Each arrival raises
 * CompletedIterationsCount, and the flow continues only when all iterations have started and the
 * count equals the total plus one. Arrivals beyond that are logged as a warning and mark the
 * iterated element's log as Error; earlier arrivals just return.
 */
namespace DorraVex.Core.Process
{
    using System;
    using DorraVex.Common;

    internal class FlowJoinIteratorGateway : FlowElement
    {
        /// <summary>
        /// Key under which IterableElementUId is stored; Guid.Empty is passed as the default on
        /// write.
        /// </summary>
        private const string IterableElementUIdPropertyName = "JD1";
        internal Guid IterableElementUId { get; set; }

        private FlowJoinIteratorGateway(FlowJoinIteratorGateway source)
            : base(source)
        {
            IterableElementUId = source.IterableElementUId;
        }

        public FlowJoinIteratorGateway(FlowSchema flowSchema)
            : base(flowSchema, "FJIG")
        {
        }
        
        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null)
        {
            FlowContext currentFlowContext = visitor.FlowContextCollection.Current;
            MultiInstanceExecutionData iterationData = currentFlowContext.MultiInstanceExecutionData;
            // The increment is stored back into the context's data, so each arrival counts once.
            int completedIterationsCount = ++iterationData.CompletedIterationsCount;
            int totalNumberOfIterations = iterationData.TotalNumberOfIterations + 1;
            // With total 3, the count must reach 4, and only after the iterator gateway has set
            // AllIterationsStarted; arrivals with counts 1 to 3 fall through and return silently.
            if (iterationData.AllIterationsStarted && completedIterationsCount == totalNumberOfIterations)
            {
                base.Accept(visitor, this);
                return;
            }

            // A count above total plus one, such as 5 against 4, never continues the flow.
            if (completedIterationsCount > totalNumberOfIterations)
            {
	            string errorMessage = $"Error in flow context {currentFlowContext.Id} in {FlowSchema.Name}.{Name} of process " +
                                      $"{visitor.ProcessUId}. Total completed items: {completedIterationsCount} should be less or equal " +
                                      $"{totalNumberOfIterations}";
	            CommonProcessUtilities.ProcessLog.Warn(errorMessage);
	            FlowService.SendUpdateProcessElementLogRequest(visitor.ProcessUId, IterableElementUId,
		            currentFlowContext.Id, ProcessStatus.Error);
			}
		}

        public override FlowElement Clone()
        {
            return new FlowJoinIteratorGateway(this);
        }
        public override void WriteProperties(DataWriter dataWriter)
        {
            base.WriteProperties(dataWriter);
            dataWriter.WriteValue(IterableElementUIdPropertyName, IterableElementUId, Guid.Empty);
        }

        public override void ReadProperties(DataReader dataReader)
        {
            base.ReadProperties(dataReader);
            switch (dataReader.CurrentName)
            {
                case IterableElementUIdPropertyName:
                    IterableElementUId = dataReader.GetGuidValue();
                    break;
            }
        }
    }
}
