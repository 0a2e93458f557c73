/*
 * Opens and closes a multi-instance iteration over the element named by IterableElementUId. A
 * Start-type token only requests the iteration count, and Complete then opens a new flow context
 * holding that count, registers a log entry and continues. A token of any other type closes the
 * current context by deriving the completed count, sending result and Done log requests, removing
 * the context and continuing. Compensate counts failures and either continues or reports an error.
 */
namespace DorraVex.Core.Process
{
    using System;
    using DorraVex.Common;
    using DorraVex.Core.Process.FlowMessages;

    internal class FlowIterationToken : FlowElement, ICompensationFlowElement
    {
        #region Constants: Private

        /// <summary>
        /// Не переименовывайте константу. Поле "IE" сериализованных IterationToken в БД!
        /// </summary>
        private const string IterableElementUIdPropertyName = "IE";

        /// <summary>
        /// Key for Type; WriteProperties passes Start as its default value.
        /// </summary>
        private const string TypePropertyName = "TT";

        #endregion

        #region Properties: Internal

        /// <summary>
        /// Identifies the iterated element in every request this token sends.
        /// </summary>
        internal Guid IterableElementUId { get; set; }

        /// <summary>
        /// Start makes Accept only request the count; any other value makes it finalise the current
        /// context.
        /// </summary>
        internal FlowIterationTokenType Type { get; set; }

        #endregion

        #region Constructors: Private

        /// <summary>
        /// IterableElementUId and Type are copied to the clone.
        /// </summary>
        private FlowIterationToken(FlowIterationToken source)
            : base(source)
        {
            IterableElementUId = source.IterableElementUId;
            Type = source.Type;
        }

        #endregion

        #region Constructors: Public

        public FlowIterationToken(FlowSchema flowSchema)
            : base(flowSchema, "FIT")
        {
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Both requests go out as one tuple message tied to the context Id; the result request
        /// carries a Clone() of the execution data rather than the context's own instance.
        /// </summary>
        private void CompleteIterations(FlowVisitor visitor, FlowContext context)
        {
            var updateProcessElementLogRequest = new UpdateProcessElementLogRequest
            {
                ProcessUId = visitor.ProcessUId,
                ElementId = context.Id,
                SchemaElementUId = IterableElementUId,
                Status = ProcessStatus.Done
            };
            var inetationData = context.MultiInstanceExecutionData;
            var actualizeResultParameters = new ActualizeResultParametersRequest
            {
                ProcessUId = visitor.ProcessUId,
                FlowContextId = context.Id,
                SchemaElementUId = IterableElementUId,
                MultiInstanceExecutionData = inetationData.Clone()
            };
            FlowService.SendMessage((actualizeResultParameters, updateProcessElementLogRequest), visitor);
        }

        /// <summary>
        /// Only asks for the count, keyed by process, iterated element, this token's Name and
        /// schema id; no context is created and the flow does not move on here.
        /// </summary>
        private void InitIterationsCount(FlowVisitor visitor)
        {
            var message = new GetIterationsCountRequest
            {
                ProcessUId = visitor.ProcessUId,
                IterableElementUId = IterableElementUId,
                IteratorTokenName = Name,
                FlowSchemaId = FlowSchema.SchemaId
            };
            FlowService.SendMessage(message, visitor);
        }

        #endregion
        
        #region Methods: Internal

        /// <summary>
        /// Each call creates a fresh context. For example, count 4 gives TotalNumberOfIterations 4
        /// and a log entry with the same total under the FlowIteratorGateway type name, sent before
        /// the flow continues.
        /// </summary>
        internal virtual void Complete(FlowVisitor visitor, int count)
        {
            FlowContext iteratorContext = visitor.FlowContextCollection.CreateContext();
            iteratorContext.MultiInstanceExecutionData.TotalNumberOfIterations = count;
            var message = new RegisterProcessElementLogRequest
            {
                ProcessUId = visitor.ProcessUId,
                ElementId = iteratorContext.Id,
                SchemaElementUId = IterableElementUId,
                TypeName = typeof(FlowIteratorGateway).FullName,
                CaptionSuffix = new LocalizableString("DorraVex.Core", "FlowIteratorGateway.Caption.Suffix"),
                TotalNumberOfIterations = count
            };
            FlowService.SendMessage(message, visitor);

            base.Accept(visitor, this);
        }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteProperties(DataWriter dataWriter)
        {
            base.WriteProperties(dataWriter);
            dataWriter.WriteValue(IterableElementUIdPropertyName, IterableElementUId, Guid.Empty);
            dataWriter.WriteValue(TypePropertyName, Type, FlowIterationTokenType.Start);
        }

        /// <inheritdoc />
        public override void ReadProperties(DataReader dataReader)
        {
            base.ReadProperties(dataReader);
            // Called once per property name; names other than "IE" and "TT" are ignored here.
            switch (dataReader.CurrentName)
            {
                case IterableElementUIdPropertyName:
                    IterableElementUId = dataReader.GetGuidValue();
                    break;
                case TypePropertyName:
                    Type = dataReader.GetEnumValue<FlowIterationTokenType>();
                    break;
            }
        }

        public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null)
        {
            if (Type == FlowIterationTokenType.Start)
            {
                InitIterationsCount(visitor);
                // Returning here stops the flow until Complete is called with the count.
                return;
            }
            // The closing branch needs a current context and throws NullOrEmptyException without
            // one.
            FlowContext iteratorContext = visitor.FlowContextCollection.Current
                ?? throw new NullOrEmptyException($"Error in {Name}: flowContext is not defined");
            MultiInstanceExecutionData iterationData = iteratorContext.MultiInstanceExecutionData;
            // Overwrites whatever the join counted; for example, total 5 with 2 failures gives 3
            // completed.
            iterationData.CompletedIterationsCount = iterationData.TotalNumberOfIterations - iterationData.FailedIterationsCount;
            CompleteIterations(visitor, iteratorContext);
            // Removed only after the requests are built from its Id, so later elements no longer
            // get it as Current.
            visitor.FlowContextCollection.RemoveCurrentContext();

            base.Accept(visitor, this);
        }

        /// <inheritdoc />
        public override FlowElement Clone()
        {
            return new FlowIterationToken(this);
        }

        /// <inheritdoc />
        public void Compensate(FlowVisitor visitor, CompensationData compensationData)
        {
            FlowContext iteratorContext = visitor.FlowContextCollection.Current;
            // Incremented before the IgnoreErrors check, so ignored failures still lower the
            // completed count that Accept computes.
            iteratorContext.MultiInstanceExecutionData.FailedIterationsCount++;
            if (IgnoreErrors)
            {
                base.Accept(visitor, this);
                return;
            }

            // Without IgnoreErrors, the iterated element's log turns to Error, an error message
            // names the failed element, and the flow stops here.
            FlowService.SendUpdateProcessElementLogRequest(visitor.ProcessUId, IterableElementUId, iteratorContext.Id,
                ProcessStatus.Error, compensationData.ErrorDescription);
            FlowService.SendErrorMessage(visitor.ProcessUId, compensationData.FailedElement, null, compensationData.ErrorDescription);
        }

		#endregion
	}
}
