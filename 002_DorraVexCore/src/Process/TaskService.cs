/*
 * Handles process engine messages through explicit IHandler Receive methods. Most handlers first
 * give the thread the internal principal when it has no DorraVexPrincipal. They then find the
 * ProcessComponentSet by the message's ProcessUId through FlowEngineStateService and delegate the
 * work to it. Several handlers reply through MessageBus, which the constructor does not set, so it
 * must be assigned before those messages arrive.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Principal;
	using System.Threading;
	using DorraVex.Common;
	using DorraVex.Core.Process;
	using DorraVex.Core.Process.FlowMessages;

	[Obsolete("7.18.5 | Class is not in use and will be removed in upcoming releases.")]
	public class TaskService : IHandler<GetIterationsCountRequest>,
		IHandler<ExecuteProcessElementRequest>,
		IHandler<ExecuteBackgroundTokenRequest>,
		IHandler<RegisterProcessElementLogRequest>,
		IHandler<UpdateProcessElementLogRequest>,
		IHandler<(ActualizeResultParametersRequest, UpdateProcessElementLogRequest)>,
		IHandler<ElementExecutionErrorMessage>,
		IHandler<CancelElementsRequest>,
		IHandler<CheckGatewayConditionsRequest>
	{
		#region Fields: Private

		/// <summary>
		/// Created once per service with an empty identity name, no roles, and a session name made
		/// of "SystemSession" plus a fresh GUID.
		/// </summary>
		private IPrincipal _internalPrincipal;

		#endregion Fields: Private

		#region Constructors: Public

		/// <summary>
		/// A null settings object or a null state service throws here, so a constructed instance
		/// always has a state service.
		/// </summary>
		public TaskService(TaskServiceSettings taskServiceSettings) {
			if (taskServiceSettings == null) {
				throw new ArgumentNullOrEmptyException("taskServiceSettings");
			}
			FlowEngineStateService = taskServiceSettings.FlowEngineStateService ??
				throw new NullOrEmptyException("FlowEngineStateService");
			_internalPrincipal = new DorraVexPrincipal(new GenericIdentity(string.Empty), new string[] { },
				"SystemSession" + Guid.NewGuid().ToString());
		}

		#endregion Constructors: Public

		#region Properties: Public

        internal IMediator MessageBus { get; set; }

		#endregion Properties: Public

		#region Properties: Private

		private IProcessComponentSetStateService FlowEngineStateService
		{
			get;
		}

		#endregion Properties: Private

		#region Methods: Private

		/// <summary>
		/// Keeps conditions in input order. Entries already flagged true are copied unchanged.
		/// Other entries have their expression evaluated as a boolean; a true result adds them with
		/// the flag set, and a false result drops them. Under the Single strategy the loop stops at
		/// the first expression that evaluates true, but entries that were already true do not stop
		/// it. For example, [X already true, Y true, Z true] yields [X, Y] under Single and [X, Y,
		/// Z] under any other strategy.
		/// </summary>
		private static LinkedList<Tuple<Guid, string, bool>> GetGatewayResultConditions(
				ProcessComponentSet processComponentSet, CheckGatewayConditionsRequest request) {
			var resultConditions = new LinkedList<Tuple<Guid, string, bool>>();
			ProcessParameterValueProvider valueProvider = processComponentSet.ParameterValueProvider;
			foreach (Tuple<Guid, string, bool> conditionData in request.GatewayConditions) {
				if (conditionData.Item3) {
					resultConditions.AddLast(conditionData);
				} else {
					string expression = conditionData.Item2;
					bool expressionResult = valueProvider.EvalExpression<bool>(expression);
					if (expressionResult) {
						var resultConditionData = new Tuple<Guid, string, bool>(conditionData.Item1, expression, true);
						resultConditions.AddLast(resultConditionData);
						if (request.EvalStrategy == ConditionEvalStrategy.Single) {
							break;
						}
					}
				}
			}
			return resultConditions;
		}

		/// <summary>
		/// An empty UId and an unknown UId both throw; the unknown case includes the UId in braced
		/// uppercase form. Before returning, the current culture is set from the set's user
		/// connection, so the handler's later work runs under that culture.
		/// </summary>
		private ProcessComponentSet GetProcessComponentSet(Guid processComponentSetUId) {
			if (GuidUtilities.IsEmpty(processComponentSetUId)) {
				throw new ArgumentNullOrEmptyException("processComponentSetUId");
			}
			ProcessComponentSet processComponentSet = FlowEngineStateService.FindProcessComponentSet(processComponentSetUId);
			if (processComponentSet == null) {
				throw new ItemNotFoundException(
						new LocalizableString("DorraVex.Core", "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
						processComponentSetUId.ToString("B").ToUpperInvariant());
			}
			ProcessEngineUtilities.SpecifyCurrentCulture(processComponentSet.UserConnection);
			return processComponentSet;
		}

		/// <summary>
		/// An existing DorraVexPrincipal is kept; any other principal, or none, is replaced by the
		/// internal one.
		/// </summary>
		private void SpecifyThreadProperties() {
			if (!(Thread.CurrentPrincipal is DorraVexPrincipal)) {
				Thread.CurrentPrincipal = _internalPrincipal;
			}
		}

		/// <summary>
		/// Sends nothing in three cases: the element produced neither a result nor an error, the
		/// process disallows continuing, or the process is already Done or Cancelled. Otherwise it
		/// sends the element's flow context, name and process ids, with status Error after an error
		/// and Executing otherwise, plus the exception text.
		/// </summary>
		private void ProcessFlowElementExecuted(object sender, ProcessActivityAfterEventArgs args) {
			#region Вариант с доп-ой сущностью
			// если элемент процесса не сработал (не вернул результат),
			// то ждем срабатывания вторичных триггеров
			if (!args.Result && !args.ErrorOccured) {
				return;
			}
			Process process = args.Context.Process;
			if (!process.GetContinueExecutingAllowed()) {
				return;
			}
			// если процесс в остановленном состоянии, то выполнение лишено смысла
			if (process.Status == ProcessStatus.Done || process.Status == ProcessStatus.Cancelled) {
				return;
			}
			Schema flowSchema = process.Schema;
			var executionResultMessage = new ExecuteProcessElementResponse() {
				FlowContextId = args.FlowContextId,
				FlowElementName = args.Context.SenderName,
				ProcessUId = process.UId,
				FlowSchemaId = flowSchema.Id,
				Status = args.ErrorOccured ? ProcessStatus.Error : ProcessStatus.Executing,
				ErrorMessage = args.Exception?.ToString()
			};
			MessageBus.Send(executionResultMessage);
			#endregion Вариант с доп-ой сущностью
		}

		private void WriteElementInLog(BaseProcessElementLogRequest message) {
			// With the multi-instance log feature off, register and update log messages are
			// dropped without any lookup.
			if (GlobalAppSettings.FeatureWriteMultiInstanceProcessElementLog) {
				SpecifyThreadProperties();
				ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);
				processComponentSet.WriteElementInLog(message);
			}
		}

		#endregion Methods: Private

		#region Methods: Public

		/// <summary>
		/// The response carries the original request next to the computed count; this handler
		/// leaves the thread principal unchanged.
		/// </summary>
		void IHandler<GetIterationsCountRequest>.Receive(GetIterationsCountRequest message) {

			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);
			int iterationsCount = processComponentSet.GetElementIterationsCount(message.IterableElementUId);
			var response = new GetIterationsCountResponse {
				Request = message,
				IterationsCount = iterationsCount
			};
			MessageBus.Send(response);
		}

		void IHandler<RegisterProcessElementLogRequest>.Receive(RegisterProcessElementLogRequest message) {
			WriteElementInLog(message);
		}

		void IHandler<UpdateProcessElementLogRequest>.Receive(UpdateProcessElementLogRequest message) {
			WriteElementInLog(message);
		}

		void IHandler<ExecuteProcessElementRequest>.Receive(ExecuteProcessElementRequest message) {
			SpecifyThreadProperties();
			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);
			processComponentSet.RunFlowElement(message.FlowElementName, message.FlowContext);
		}

		void IHandler<ExecuteBackgroundTokenRequest>.Receive(
				ExecuteBackgroundTokenRequest message) {
			SpecifyThreadProperties();
			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);
			// A start token is not executed here when synchronous startup is off or the set is a
			// subprocess. In that case a response with Status left at its default is sent, and the
			// method returns. A start token in synchronous mode for a top-level process, and every
			// non-start token, is executed directly.
			if (message.TokenType == BackgroundTokenType.Start) {
				if (!GlobalAppSettings.FeatureUseSynchronousProcessStartup || processComponentSet.IsSubProcess) {
					// Положить сообщение без выполнения токена в очередь для того, чтобы вернуть управление родителю
					var response = new ExecuteProcessElementResponse() {
						FlowContextId = message.FlowContextId,
						FlowElementName = message.FlowElementName,
						ProcessUId = processComponentSet.UId,
						FlowSchemaId = message.FlowSchemaId
					};
					MessageBus.Send(response);
					return;
				}
				// В синхронном режиме выполнения процесса необходимо отработать первый токен напрямую.
			}
			processComponentSet.ExecuteBackgroundToken(message.FlowElementName, message.FlowContextId);
		}

		/// <summary>
		/// Result parameters are actualized before the log entry is written, and both use the set
		/// found by the first item's ProcessUId. Unlike the separate log handlers, this write does
		/// not depend on the multi-instance log feature flag.
		/// </summary>
		void IHandler<(ActualizeResultParametersRequest, UpdateProcessElementLogRequest)>.Receive(
				(ActualizeResultParametersRequest, UpdateProcessElementLogRequest) message) {
			SpecifyThreadProperties();
			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.Item1.ProcessUId);
			processComponentSet.ActualizeMiElementResultParameters(message.Item1);
			processComponentSet.WriteElementInLog(message.Item2);
		}

		/// <summary>
		/// The error is always written to the process log. The Error response is sent only when the
		/// feature for handling process errors here is on and the set has an owner process; it
		/// names the current schema element and the set's flow context.
		/// </summary>
		void IHandler<ElementExecutionErrorMessage>.Receive(ElementExecutionErrorMessage message) {
			SpecifyThreadProperties();
			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);
			processComponentSet.WriteErrorToProcessLog(message);

			Process process = processComponentSet.Owner;
			if (!GlobalAppSettings.FeatureHandleProcessErrorsByTaskService || process == null) {
				return;
			}
			BaseProcessSchemaElement element = processComponentSet.GetCurrentSchemaElement();
			var response = new ExecuteProcessElementResponse {
				FlowContextId = processComponentSet.FlowContextId,
				FlowElementName = element.Name,
				ProcessUId = process.UId,
				FlowSchemaId = process.BaseProcessSchema.Id,
				Status = ProcessStatus.Error,
				ErrorMessage = message.ErrorMessage
			};
			MessageBus.Send(response);
		}

		void IHandler<CancelElementsRequest>.Receive(CancelElementsRequest message) {
			SpecifyThreadProperties();
			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);

			// Each named element is cancelled first, and properties data is written once
			// afterwards; an empty list only writes the properties data.
			foreach (string flowElementName in message.FlowElementNames) {
				processComponentSet.CancelElementExecuting(flowElementName);
			}
			processComponentSet.WritePropertiesData();
		}

		void IHandler<CheckGatewayConditionsRequest>.Receive(CheckGatewayConditionsRequest message) {
			SpecifyThreadProperties();
			ProcessComponentSet processComponentSet = GetProcessComponentSet(message.ProcessUId);
			LinkedList<Tuple<Guid, string, bool>> resultConditions = GetGatewayResultConditions(processComponentSet, message);

			// No response is sent when no condition is satisfied.
			if (resultConditions.Count == 0) {
				return;
			}
			var response = new CheckGatewayConditionsResponse() {
				ProcessUId = message.ProcessUId,
				FlowSchemaId = message.FlowSchemaId,
				FlowElementName = message.FlowElementName,
				GatewayConditions = resultConditions
			};
			MessageBus.Send(response);
		}

		#endregion Methods: Public
	}
}
