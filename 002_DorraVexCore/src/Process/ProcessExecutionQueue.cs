/*
 * Queues outgoing flow messages for one process instance and moves its flow visitor forward as
 * responses come back. Start obtains a visitor, saves it and lets the schema accept it, while
 * ExecuteElement and SendMessage append requests to a linked list that callers drain in arrival
 * order through TryDequeue. The FillNextItems overloads take responses for executed elements,
 * iteration counts and gateway conditions. Each finds the visitor (cached, loaded from the state
 * service or newly built) and enqueues further acceptance. Visitor state is written to the state
 * service only when no visitor was passed in at construction.
 */
namespace DorraVex.Core.Process
{
	#region Classes: ProcessExecutionQueue

	using DorraVex.Common;
	using DorraVex.Core.Process.FlowMessages;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class ProcessExecutionQueue : IProcessExecutionQueue, IFlowService
	{

		#region Fields: Private

		private readonly Guid _processInstanceUId;
		private readonly IFlowSchemaStateService _stateService;
		private readonly IProcessInstanceParameterStore _instanceParameterStore;
		/// <summary>
		/// Outgoing messages in arrival order: InternalSend appends at the tail and TryDequeue
		/// takes from the head.
		/// </summary>
		private readonly LinkedList<object> _items = new LinkedList<object>();
		private readonly Func<FlowVisitor> _flowVisitorFactory;
		private readonly Func<FlowSchema> _flowSchemaFactory;
		/// <summary>
		/// Cleared only when the internal constructor receives a visitor; while false, SaveVisitor
		/// does nothing and Start keeps the supplied visitor instead of building a new one.
		/// </summary>
		private readonly bool _useStateService = true;
		/// <summary>
		/// Kept here so that a visitor assigned later through Visitor still picks up a cancellation
		/// requested before it existed.
		/// </summary>
		private volatile bool _isCancelRequested;
		private readonly ProcessDataStorageModes _storageModes;
		private volatile FlowVisitor _visitor;

		#endregion

		#region Constructors: Internal

		internal ProcessExecutionQueue(Guid processInstanceUId, IFlowSchemaStateService stateService,
				Func<FlowSchema> flowSchemaFactory, Func<FlowVisitor> flowVisitorFactory, FlowVisitor flowVisitor = null) {
			_processInstanceUId = processInstanceUId;
			_stateService = stateService;
			_flowSchemaFactory = flowSchemaFactory;
			// CreateFlowVisitor reads _storageModes, which the six-argument constructor sets after
			// this body runs; the delegate is not called here, only later from Start or
			// ForceGetFlowVisitor.
			_flowVisitorFactory = flowVisitorFactory ?? CreateFlowVisitor;
			// A supplied visitor is bound to this queue and replaces state-service persistence.
			if (flowVisitor != null) {
				Visitor = flowVisitor;
				flowVisitor.SetFlowService(this);
				_useStateService = false;
			}
		}

		#endregion

		#region Constructors: Public

		public ProcessExecutionQueue(Guid processInstanceUId, IFlowSchemaStateService stateService,
				Func<FlowSchema> flowSchemaFactory) : this(processInstanceUId, stateService, flowSchemaFactory, null) {
		}

		public ProcessExecutionQueue(Guid processInstanceUId, IFlowSchemaStateService stateService,
				IProcessInstanceParameterStore instanceParameterStore, Func<FlowSchema> flowSchemaFactory, FlowVisitor flowVisitor,
				ProcessDataStorageModes storageModes) : this(
					processInstanceUId, stateService, flowSchemaFactory, null, flowVisitor) {
			_instanceParameterStore = instanceParameterStore;
			_storageModes = storageModes;
		}

		public ProcessExecutionQueue(Guid processInstanceUId, IFlowSchemaStateService stateService,
				IProcessInstanceParameterStore instanceParameterStore, Func<FlowSchema> flowSchemaFactory) : this(
					processInstanceUId, stateService, instanceParameterStore, flowSchemaFactory, null, ProcessDataStorageModes.None) {
		}

		#endregion

		#region Properties: Private

		private FlowVisitor Visitor {
			get =>  _visitor;
			set {
				// Every visitor assigned through this setter inherits the pending cancellation
				// flag.
				value.IsCancelRequested = _isCancelRequested;
				_visitor = value;
			}
		}

		#endregion

		#region Methods: Private

		private FlowSchema GetFlowSchema() => _flowSchemaFactory();

		/// <summary>
		/// If the schema lists compensating elements for the failed element, compensation is
		/// enqueued with the error text and the failed element, and the error is not reported;
		/// otherwise the error is sent for the process.
		/// </summary>
		private void HandleError(FlowVisitor visitor, FlowSchema flowSchema, FlowElement flowElement, ExecuteProcessElementResponse message) {
			List<FlowElement> compensatingElements = flowSchema.GetCompensatingElements(flowElement);
			if (compensatingElements.Any()) {
				var compensationData = new CompensationData() { ErrorDescription = message.ErrorMessage, FailedElement = flowElement};
				visitor.EnqueueCompensate(compensationData, compensatingElements);
				return;
			}
			this.SendErrorMessage(message.ProcessUId, flowElement, null, message.ErrorMessage);
		}

		/// <summary>
		/// Lookup order is the cached visitor, then the state service's saved visitor for this
		/// instance and schema, then the factory. A restored visitor is rebound to this queue and
		/// parameter store, and whichever is found is cached for later calls.
		/// </summary>
		private FlowVisitor ForceGetFlowVisitor(FlowSchema flowSchema) {
			if (Visitor != null) {
				return Visitor;
			}
			FlowVisitor visitor = _stateService.FindFlowVisitor(_processInstanceUId, flowSchema);
			if (visitor != null) {
				visitor.SetFlowService(this);
				visitor.InstanceParameterStore = _instanceParameterStore;
			} else {
				visitor = _flowVisitorFactory();
			}
			Visitor = visitor;
			return visitor;
		}

		/// <summary>
		/// The element is cloned, so result flows are filled on the copy rather than on the
		/// schema's element; an element that is not a T raises NotImplementedException carrying its
		/// BPMN element name.
		/// </summary>
		private T GetFlowGateway<T>(CheckGatewayConditionsResponse message) where T : FlowConditionalGateway {
			ValidateUtilities.CheckArgumentNull(message, nameof(message));
			FlowElement flowElement = GetFlowSchema().GetFlowElement(message.FlowElementName);
			var clonedGateway = flowElement.Clone() as T;
			if (clonedGateway == null) {
				throw new NotImplementedException(flowElement.BpmnElementName);
			}
			clonedGateway.SubscribeOnVisited(null);
			return clonedGateway;
		}

		private FlowVisitor CreateFlowVisitor() {
			// With the UseProcessParameterDataOptimization flag the visitor is built over the
			// instance parameter store; without it, over the state service.
			if (!_storageModes.HasFlag(ProcessDataStorageModes.UseProcessParameterDataOptimization)) {
				return new FlowVisitor(_stateService, this, _processInstanceUId);
			}
			return new FlowVisitor(_instanceParameterStore, this, _processInstanceUId);
		}

		private void SaveVisitor(FlowVisitor visitor, bool forceSave = false) {
			if (!_useStateService) {
				return;
			}
			// A forced save ignores the visitor's own check of whether its state changed.
			if (forceSave || visitor.GetIsStateSaveRequired()) {
				_stateService.SaveFlowVisitor(visitor);
			}
		}

		/// <summary>
		/// Queues a cancel request for the token's listed elements, then continues the flow past
		/// the token and force-saves the visitor.
		/// </summary>
		private void HandleCancellationToken(FlowElement flowElement,
			FlowVisitor flowVisitor, FlowCancellationToken cancellationToken, FlowSchema flowSchema) {
			InternalSend(new CancelElementsRequest {
				ProcessUId = flowVisitor.ProcessUId,
				FlowSchemaId = flowSchema.SchemaId,
				FlowElementNames = cancellationToken.ElementsToCancel.ToList()
			});
			flowVisitor.EnqueueAccept(flowElement);
			SaveVisitor(flowVisitor, true);
		}

		private void SendBackgroundTokenRequest(FlowBackgroundToken token, FlowVisitor visitor, FlowSchema schema) {
			var message = new ExecuteBackgroundTokenRequest {
				ProcessUId = visitor.ProcessUId,
				FlowSchemaId = schema.SchemaId,
				FlowElementName = token.Name,
				FlowContextId = visitor.FlowContextCollection.Current?.Id ?? Guid.Empty,
				TokenType = token.Type
			};
			// The visitor is saved before the request is queued.
			SaveVisitor(visitor, true);
			InternalSend(message);
		}

		private void SendExecuteProcessElementRequest(FlowElement flowElement, FlowVisitor visitor, FlowSchema schema) {
			var message = new ExecuteProcessElementRequest {
				ProcessUId = visitor.ProcessUId,
				FlowSchemaId = schema.SchemaId,
				FlowElementName = flowElement.Name,
				FlowContext = visitor.FlowContextCollection.Current?.Clone()
			};
			SaveVisitor(visitor, true);
			InternalSend(message);
		}

		private void InternalSend(object message) => _items.AddLast(message);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Only a GetIterationsCountRequest triggers a save, and only if the visitor reports its
		/// state needs saving; every message is then queued.
		/// </summary>
		public void SendMessage<TMessage>(TMessage message, FlowVisitor visitor) {
			if (message is GetIterationsCountRequest) {
				SaveVisitor(visitor);
			}
			InternalSend(message);
		}

		/// <summary>
		/// In state-service mode a fresh visitor is built on each call, while a supplied visitor is
		/// reused. The visitor is force-saved before the schema accepts it and saved again
		/// afterwards only if its state changed.
		/// </summary>
		public void Start() {
			FlowSchema flowSchema = GetFlowSchema();
			// Для бесстатусного сервиса процессов visitor  для каждого процесса свой.
			if (_useStateService) {
				Visitor = _flowVisitorFactory();
			}
			SaveVisitor(Visitor, true);
			flowSchema.Accept(Visitor);
			SaveVisitor(Visitor);
		}

		/// <summary>
		/// Stores the flag for visitors assigned later and passes it to the current visitor, if
		/// any.
		/// </summary>
		public void OnCancelRequested() {
			_isCancelRequested = true;
			if (Visitor != null) {
				Visitor.IsCancelRequested = true;
			}
		}

		public void FillNextItems(ExecuteProcessElementResponse message) {
			FlowSchema flowSchema = GetFlowSchema();
			FlowElement flowElement  = flowSchema.GetFlowElement(message.FlowElementName);
			FlowVisitor flowVisitor = ForceGetFlowVisitor(flowSchema);
			// The response's context becomes current before the visitor continues from this
			// element.
			flowVisitor.FlowContextCollection.SetCurrentContextId(message.FlowContextId);
			if (message.Status == ProcessStatus.Error) {
				HandleError(flowVisitor, flowSchema, flowElement, message);
			} else {
				flowVisitor.EnqueueAccept(flowElement);
			}
			SaveVisitor(flowVisitor);
		}

		/// <summary>
		/// Re-enqueues the iterator token named in the original request, with a callback that
		/// completes it using the returned count.
		/// </summary>
		public void FillNextItems(GetIterationsCountResponse response) {
			GetIterationsCountRequest request = response.Request;
			FlowSchema flowSchema = GetFlowSchema();
			FlowVisitor flowVisitor = ForceGetFlowVisitor(flowSchema);
			FlowElement flowElement = flowSchema.GetFlowElement(request.IteratorTokenName);
			flowVisitor.EnqueueAccept<FlowIterationToken>(flowElement, (element, visitor) => {
				element.Complete(visitor, response.IterationsCount);
			});
		}

		/// <summary>
		/// For conditions (A, true), (B, false), (C, true), flows A and C are added to the cloned
		/// gateway's result flows, and the clone is then enqueued for acceptance.
		/// </summary>
		public void FillNextItems(CheckGatewayConditionsResponse response) {
			FlowConditionalGateway gateway = GetFlowGateway<FlowConditionalGateway>(response);
			FlowSchema flowSchema = gateway.FlowSchema;
			var resultConditions = new List<SequenceFlow>();
			foreach ((Guid sequenceFlowId, string conditionMessage, bool conditionResult) in response.GatewayConditions) {
				if (conditionResult) {
					SequenceFlow flow = flowSchema.FindSequenceFlow(sequenceFlowId);
					resultConditions.Add(flow);
				}
			}
			CollectionUtilities.AddRange(gateway.ResultSequenceFlows, resultConditions);
			FlowVisitor flowVisitor = ForceGetFlowVisitor(flowSchema);
			flowVisitor.EnqueueAccept(gateway);
		}

		/// <summary>
		/// Removes and returns the oldest message; on an empty queue returns false with a null
		/// item.
		/// </summary>
		public bool TryDequeue(out object item) {
			if (_items.Count > 0) {
				item = _items.First.Value;
				_items.RemoveFirst();
				return true;
			}
			item = null;
			return false;
		}

		/// <summary>
		/// Elements the task service does not handle are skipped. Cancellation tokens are checked
		/// before background tokens, and every other element becomes an execute request.
		/// </summary>
		public void ExecuteElement(FlowElement flowElement, FlowVisitor flowVisitor) {
			if (!BpmnElementVocabulary.GetShouldProcessByTaskService(flowElement)) {
				return;
			}
			FlowSchema schema = flowElement.FlowSchema;
			if (flowElement is FlowCancellationToken cancellationToken) {
				HandleCancellationToken(flowElement, flowVisitor, cancellationToken, schema);
				return;
			}
			if (flowElement is FlowBackgroundToken backgroundToken) {
				SendBackgroundTokenRequest(backgroundToken, flowVisitor, schema);
				return;
			}
			SendExecuteProcessElementRequest(flowElement, flowVisitor, schema);
		}

		#endregion
	}

	#endregion
}
