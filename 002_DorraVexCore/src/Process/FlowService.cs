/*
 * Drives flow execution for process instances by handling message-bus messages. A start request
 * creates a visitor and walks the schema. Responses for element execution, iteration counts and
 * gateway conditions find the instance's stored visitor, or create a new one, and queue the
 * element for acceptance. When the visitor reaches an element the task service must handle, it
 * goes out as a cancellation, background-token or execute request, and the visitor is saved before
 * the request is sent. When the cancellation feature is on, a cancel event for the process sets
 * the visitor's cancel flag while queued work runs. MessageBus must be set before any message is
 * sent.
 */
namespace DorraVex.Core.Process
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Process.FlowMessages;

	#endregion

	#region Class: FlowService

	/// <summary>
	/// Service for flow schema processing.
	/// </summary>
	[Obsolete("7.18.5 | Class is not in use and will be removed in upcoming releases")]
	internal class FlowService : IDisposable, IFlowService, IHandler<GetIterationsCountResponse>,
		IHandler<ExecuteProcessElementResponse>, IHandler<StartProcessFlowRequest>,
		IHandler<CheckGatewayConditionsResponse>
	{

		/// <summary>
		/// Builds a visitor for a process UId. The public constructor sets it to CreateFlowVisitor,
		/// and the internal constructor replaces it after chaining.
		/// </summary>
		private readonly Func<Guid, FlowVisitor> _flowVisitorFactory;
		private readonly IProcessEventBridge _eventBridge;

		internal FlowService(IFlowSchemaStateService flowSchemaStateService, Func<Guid, FlowVisitor> flowVisitorFactory)
			: this(flowSchemaStateService)
		{
			_flowVisitorFactory = flowVisitorFactory;
		}

		public FlowService(IFlowSchemaStateService flowSchemaStateService)
		{
			FlowEngineStateService = flowSchemaStateService;
			_flowVisitorFactory = CreateFlowVisitor;
			_eventBridge = CoreApiContainer.Resolve<IProcessEventBridge>();
		}

		#region Properties: Private

		private IFlowSchemaStateService FlowEngineStateService { get; }

		#endregion

		#region Methods: Private

		private void SaveVisitor(FlowVisitor visitor, bool forceSave = false)
		{
			// Unless forced, saving happens only when the visitor reports state worth keeping: an
			// element that forces saving, or existing flow contexts.
			if (forceSave || visitor.GetIsStateSaveRequired())
			{
				FlowEngineStateService.SaveFlowVisitor(visitor);
			}
		}

		private FlowVisitor CreateFlowVisitor(Guid processUId) 
		{
			// The state service is cast to IProcessParameterStore, so the instance given to the
			// constructor must implement that interface as well or the cast throws
			// InvalidCastException.
			return new FlowVisitor((IProcessParameterStore)FlowEngineStateService, this, processUId);
		}

		/// <summary>
		/// Обрабатывает запрос на отмену процесса.
		/// </summary>
		private void InvokeWithHandleCancelRequestedEvent(FlowVisitor visitor, Action action)
		{
			// With the feature off, the action runs with no cancel subscription at all.
			if (!GlobalAppSettings.FeatureProcessExecutionCancellation) {
				action();
				return;
			}
			// The bridge event carries a process UId, so the handler flags the visitor only for
			// its own process.
			Action<ProcessCancelRequestedEvent> onCancelRequested = eventData => {
				if (eventData.ProcessUId == visitor.ProcessUId) {
					visitor.IsCancelRequested = true;
				}
			};
			// Unsubscribing in finally ensures the handler does not outlive the action, even when
			// the action throws.
			try {
				_eventBridge.ProcessCancelRequested += onCancelRequested;
				action();
			} finally {
				_eventBridge.ProcessCancelRequested -= onCancelRequested;
			}
		}

		/// <summary>
		/// Возвращает копию шлюза, к которому применяется сообщение
		/// </summary>
		private T GetFlowGateway<T>(CheckGatewayConditionsResponse message) where T : FlowConditionalGateway
		{
			ValidateUtilities.CheckArgumentNull(message, "message");
			FlowElement originalFlowElement =
				FlowEngineStateService.GetFlowSchema(message.FlowSchemaId).GetFlowElement(message.FlowElementName);
			// A clone is used so the result flows added by the gateway-condition handler do not
			// change the element held by the schema. A clone of another type makes the method
			// throw NotImplementedException with the element's BPMN name.
			T flowElement = originalFlowElement.Clone() as T;
			if (flowElement == null)
			{
				throw new NotImplementedException(originalFlowElement.BpmnElementName);
			}
			flowElement.SubscribeOnVisited(null);
			return flowElement;
		}

		/// <summary>
		/// Возвращает посетителя экземпляра процесса по его UId.
		/// </summary>
		/// <param name="flowSchema">Схема процесса, для которой создается или получается посетитель.</param>
		/// <remarks>Если посетитель ранее не был создан, то он создается вновь.</remarks>
		private FlowVisitor ForceGetFlowVisitor(Guid flowInstanceUId, FlowSchema flowSchema)
		{
			// A stored visitor is rebound to this service before use; a newly created one comes
			// from the factory, which already passes this service in.
			FlowVisitor flowVisitor = FlowEngineStateService.FindFlowVisitor(flowInstanceUId, flowSchema);
			if (flowVisitor == null)
			{
				return _flowVisitorFactory(flowInstanceUId);
			}
			flowVisitor.SetFlowService(this);
			return flowVisitor;
		}

		private void SendExecuteProcessElementRequest(FlowElement flowElement, FlowVisitor visitor, FlowSchema schema)
		{
			ExecuteProcessElementRequest message = new ExecuteProcessElementRequest {
				ProcessUId = visitor.ProcessUId,
				FlowSchemaId = schema.SchemaId,
				FlowElementName = flowElement.Name,
				FlowContext = visitor.FlowContextCollection.Current,
			};
			// The visitor is saved before the request goes out, so the response handler can find
			// its state through FindFlowVisitor.
			SaveVisitor(visitor, forceSave: true);
			MessageBus.Send(message);
		}

		private void SendBackgroundTokenRequest(FlowBackgroundToken token, FlowVisitor visitor, FlowSchema schema)
		{
			ExecuteBackgroundTokenRequest message = new ExecuteBackgroundTokenRequest {
				ProcessUId = visitor.ProcessUId,
				FlowSchemaId = schema.SchemaId,
				FlowElementName = token.Name,
				FlowContextId = visitor.FlowContextCollection.Current?.Id ?? default(Guid),
				TokenType = token.Type,
			};
			SaveVisitor(visitor, forceSave: true);
			MessageBus.Send(message);
		}

		private void HandleCancellationToken(FlowElement flowElement, FlowVisitor flowVisitor, FlowCancellationToken cancellationToken, 
				FlowSchema flowSchema) {
			// A cancellation token sends a cancel request for its listed elements and then accepts
			// the token at once. Other tokens wait for a response instead.
			var message = new CancelElementsRequest {
				ProcessUId = flowVisitor.ProcessUId,
				FlowSchemaId = flowSchema.SchemaId,
				FlowElementNames = cancellationToken.ElementsToCancel.ToList()
			};
			MessageBus.Send(message);
			flowVisitor.EnqueueAccept(flowElement);
			SaveVisitor(flowVisitor, forceSave: true);
		}

		private void OnFlowElementVisited(FlowElement flowElement, FlowVisitor flowVisitor)
		{
			// Elements the task service does not process are ignored here; the visitor accepts
			// those itself.
			if (!BpmnElementVocabulary.GetShouldProcessByTaskService(flowElement)) {
				return;
			}
			FlowSchema flowSchema = flowElement.FlowSchema;
			var cancellationToken = flowElement as FlowCancellationToken;
			if (cancellationToken != null) {
				HandleCancellationToken(flowElement, flowVisitor, cancellationToken, flowSchema);
				return;
			}
			var backgroundToken = flowElement as FlowBackgroundToken;
			if (backgroundToken != null)
			{
				SendBackgroundTokenRequest(backgroundToken, flowVisitor, flowSchema);
				return;
			}
			SendExecuteProcessElementRequest(flowElement, flowVisitor, flowSchema);
		}

		private void HandleError(FlowVisitor visitor, FlowSchema flowSchema, FlowElement flowElement,
			ExecuteProcessElementResponse message) 
		{
			// When the failed element has compensating elements, they are queued for compensation
			// with the error text and the failed element, and no error message is sent. Otherwise
			// the error is reported through SendErrorMessage.
			List<FlowElement> compensatingElements = flowSchema.GetCompensatingElements(flowElement);
			if (compensatingElements.Any()) {
				InvokeWithHandleCancelRequestedEvent(visitor, () => {
					CompensationData data = new CompensationData {
						ErrorDescription = message.ErrorMessage,
						FailedElement = flowElement
					};
					visitor.EnqueueCompensate(data, compensatingElements);
				});
				return;
			}
			this.SendErrorMessage(message.ProcessUId, flowElement, null, message.ErrorMessage);
		}

		#endregion

		#region Properties: Protected

		protected bool IsDisposed { get; private set; }

		#endregion

		#region Properties: Internal

		internal IMediator MessageBus { get; set; }

		#endregion

		#region Methods: Public

		public void SendMessage<TMessage>(TMessage message, FlowVisitor visitor)
		{
			// Only iteration-count requests trigger a save, and it is not forced, so the response
			// handler can restore the visitor's state.
			if (message is GetIterationsCountRequest) {
				SaveVisitor(visitor);
			}
			MessageBus.Send(message);
		}

		public void ExecuteElement(FlowElement flowElement, FlowVisitor flowVisitor)
		{
			OnFlowElementVisited(flowElement, flowVisitor);
		}

		public void Dispose()
		{
			// Dispose only sets the flag; a repeated call returns early.
			if (IsDisposed)
			{
				return;
			}
			IsDisposed = true;
		}

		#endregion

		#region Interface: IHandler<GetIterationsCountResponse>

		void IHandler<GetIterationsCountResponse>.Receive(GetIterationsCountResponse message)
		{
			GetIterationsCountRequest query = message.Request;
			FlowSchema flowSchema = FlowEngineStateService.GetFlowSchema(query.FlowSchemaId);
			FlowVisitor visitor = this.ForceGetFlowVisitor(query.ProcessUId, flowSchema);
			FlowElement iteratorToken = flowSchema.GetFlowElement(query.IteratorTokenName);
			// The iterator token is completed with the count from the response through a custom
			// accept strategy. The strategy's cast throws InvalidCastException if the element is
			// not a FlowIterationToken.
			visitor.EnqueueAccept<FlowIterationToken>(iteratorToken, (element, visitor_) => {
				element.Complete(visitor_, message.IterationsCount);
			});
		}

		#endregion

		#region Interface: IHandler<ExecuteProcessElementResponse>

		void IHandler<ExecuteProcessElementResponse>.Receive(ExecuteProcessElementResponse message)
		{
			FlowSchema flowSchema = FlowEngineStateService.GetFlowSchema(message.FlowSchemaId);
			FlowElement flowElement = flowSchema.GetFlowElement(message.FlowElementName);
			FlowVisitor visitor = this.ForceGetFlowVisitor(message.ProcessUId, flowSchema);
			// Restores the flow context the request was sent with, so the queued item captures it
			// as current.
			visitor.FlowContextCollection.SetCurrentContextId(message.FlowContextId);
			if (message.Status == ProcessStatus.Error) 
			{
				HandleError(visitor, flowSchema, flowElement, message);
			}
			else {
				InvokeWithHandleCancelRequestedEvent(visitor, () => {
					visitor.EnqueueAccept(flowElement);
				});
			}
			SaveVisitor(visitor);
		}

		#endregion

		#region Interface: IHandler<StartProcessFlowRequest>

		void IHandler<StartProcessFlowRequest>.Receive(StartProcessFlowRequest message)
		{
			var flowSchema = FlowEngineStateService.GetFlowSchema(message.FlowSchemaId);
			// A start request always creates a new visitor rather than looking one up. It is saved
			// with force before the walk and saved again afterwards only if needed.
			var visitor = _flowVisitorFactory(message.ProcessUId);
			SaveVisitor(visitor, forceSave: true);
			InvokeWithHandleCancelRequestedEvent(visitor, () => {
				// Accepting the schema with a null previous element starts the walk from the
				// schema itself.
				flowSchema.Accept(visitor, null);
			});
			SaveVisitor(visitor);
		}

		#endregion

		#region Interface: IHandler<CheckGatewayConditionsResponse>

		void IHandler<CheckGatewayConditionsResponse>.Receive(CheckGatewayConditionsResponse message)
		{
			FlowConditionalGateway flowGateway = GetFlowGateway<FlowConditionalGateway>(message);
			FlowSchema flowSchema = flowGateway.FlowSchema;
			var sequenceFlows = new List<SequenceFlow>();
			// Item1 holds the sequence flow UId and Item3 the condition result; Item2 is not read.
			// Only flows whose condition succeeded are added to the gateway's results.
			foreach (var condition in message.GatewayConditions) {
				bool isConditionSuccessfull = condition.Item3;
				var sequenceFlowUId = condition.Item1;
				if (isConditionSuccessfull) {
					sequenceFlows.Add(flowSchema.FindSequenceFlow(sequenceFlowUId));
				}
			}
			flowGateway.ResultSequenceFlows.AddRange(sequenceFlows);
			FlowVisitor flowVisitor = ForceGetFlowVisitor(message.ProcessUId, flowSchema);
			flowVisitor.EnqueueAccept(flowGateway);
		}

		#endregion
	}

	#endregion

	#region Static Class: FlowServiceExtensions

	/// <summary>
	/// Each helper builds a message and sends it through SendMessage with a null visitor. The
	/// visitor is only used for GetIterationsCountRequest, which neither helper sends.
	/// </summary>
	internal static class FlowServiceExtensions
	{
		/// <summary>
		/// 	Sends message to <see cref="UpdateProcessElementLogRequest">UpdateProcessElementLogRequest</see>.
		/// </summary>
		/// <param name="source"> Message sender. </param>
		/// <param name="processUId"> Process UId.</param>
		/// <param name="schemaElementUId"> Schema element UId. </param>
		/// <param name="elementId"> Element id. </param>
		/// <param name="status"> Element status. </param>
		/// <param name="errorDescription"> Error description. </param>
		public static void SendUpdateProcessElementLogRequest(this IFlowService source, Guid processUId,
			Guid schemaElementUId, Guid elementId, ProcessStatus status, string errorDescription = null)
		{
			var message = new UpdateProcessElementLogRequest {
				ProcessUId = processUId,
				ElementId = elementId,
				SchemaElementUId = schemaElementUId,
				Status = status,
				ErrorDescription = errorDescription
			};
			source.SendMessage<UpdateProcessElementLogRequest>(message, null);
		}

		/// <summary>
		/// 	Sends message to <see cref="ElementExecutionErrorMessage">ElementExecutionErrorMessage</see>.
		/// </summary>
		/// <param name="source"> Message sender. </param>
		/// <param name="processUId"> Process UId. </param>
		/// <param name="flowElement"> Failed flow element. </param>
		/// <param name="previousFlowElement"> Previous element. </param>
		/// <param name="errorMessage"> Error message. </param>
		public static void SendErrorMessage(this IFlowService source, Guid processUId, FlowElement flowElement,
			FlowElement previousFlowElement, string errorMessage)
		{
			var message = new ElementExecutionErrorMessage {
				ProcessUId = processUId,
				FlowSchemaId = flowElement.FlowSchema.SchemaId,
				FlowElementUId = flowElement.UId,
				FlowElementName = flowElement.Name,
				ErrorMessage = errorMessage
			};
			source.SendMessage<ElementExecutionErrorMessage>(message, null);
		}
	}

	#endregion
}
