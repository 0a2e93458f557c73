/*
 * Implements the process engine for one user connection. Initialize must run first, because every
 * state-manager call depends on the manager it resolves. Element lookups check the running
 * activities held for the request first, then fall back to stored completion info and load the
 * root process from the database. Record listeners take this path: AddProcessListener stores them;
 * GetProcessListeners and GetProcessSchemaListeners filter them by changed columns and condition;
 * ContinueExecuting then completes waiting elements, and RunProcesses starts new processes. DCM
 * processes are handled separately, selected by their manager name.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Common.Data;
	using DorraVex.Common.Json;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.DcmProcess;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Process;

	#region Class: ProcessEngineImplementation

	/// <summary>
	/// The process engine of a user connection: runs processes through the <see cref="IProcessRunner"/>, keeps the
	/// processes of the request in the <see cref="IProcessInstanceStateManager"/>, and reads and writes the stored
	/// process state and listeners through the process storages.
	/// </summary>
	internal class ProcessEngineImplementation : IInternalProcessEngine
	{

		#region Constants: Private

		/// <summary>
		/// Manager name used to pick DCM processes out of stored process ids and listeners.
		/// </summary>
		private const string DcmSchemaManagerName = "DcmSchemaManager";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Assigned only in Initialize; all methods that delegate to the state manager depend on
		/// it.
		/// </summary>
		private IProcessInstanceStateManager _stateManager;
		/// <summary>
		/// Created lazily by ProcessExecutor with default executor options, then reused.
		/// </summary>
		private IProcessExecutor _processExecutor;
		private IProcessInteractionManager _interactionManager;
		/// <summary>
		/// Caches the system setting after the first read, so later reads of MaxLoopCount do not
		/// query settings again.
		/// </summary>
		private int? _maxLoopCount;

		#endregion

		#region Properties: Private

		/// <summary>
		/// Resolved from the container on every access rather than cached.
		/// </summary>
		private IProcessDataStorage DataStorage => CoreApiContainer.Resolve<IProcessDataStorage>();

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public UserConnection UserConnection { get; set; }

		/// <inheritdoc />
		public ProcessSchemaManager ProcessSchemaManager => UserConnection.ProcessSchemaManager;

		/// <inheritdoc />
		public DcmSchemaManager DcmSchemaManager => UserConnection.DcmSchemaManager;

		/// <inheritdoc />
		public EntitySchemaManager EntitySchemaManager => UserConnection.EntitySchemaManager;

		/// <inheritdoc />
		public int MaxLoopCount => _maxLoopCount ??= SysSettings.GetValue(UserConnection,
			ProcessEngineConstants.MaxLoopCountSysSettingsCode, ProcessEngineConstants.DefMaxLoopCount);

		/// <inheritdoc />
		public Dictionary<ProcessStatus, Guid> ProcessActivityStatus { get; } = new Dictionary<ProcessStatus, Guid>();

		/// <inheritdoc />
		public Dictionary<Guid, List<ProcessSchemaListener>> SysEntityPrcStartEvents =>
			CoreApiContainer.Resolve<ISysEntityPrcStartEventsHelper>().SysEntityPrcStartEvents;

		/// <inheritdoc />
		public IProcessExecutor ProcessExecutor => _processExecutor ??= CoreApiContainer
			.Resolve<ProcessExecutorFactory>()(UserConnection, new ProcessExecutorOptions());

		/// <inheritdoc />
		public string ProcessListenersColumnName => ProcessEngineConstants.ProcessListenersColumnName;

		/// <inheritdoc />
		public IProcessInteractionManager InteractionManager =>
			_interactionManager ??= new ProcessInteractionManager();

		/// <inheritdoc />
		public IProcessEntityDataStorage ProcessEntityDataStorage =>
			CoreApiContainer.Resolve<IProcessEntityDataStorage>();

		#endregion

		#region Methods: Private

		/// <summary>
		/// A new runner is created for each start; nothing is kept between runs.
		/// </summary>
		private IProcessRunner CreateRunner() {
			return CoreApiContainer.Resolve<ProcessRunnerFactory>()(UserConnection, false);
		}

		/// <summary>
		/// Snapshot of a process for callers; ResultParameterValues is null when the process has no
		/// parameter value receiver.
		/// </summary>
		private static ProcessDescriptor CreateDescriptor(Process.Process process) {
			return new ProcessDescriptor {
				UId = process.UId,
				ProcessStatus = process.Status,
				IsNextElementReady = process.IsNextInteractiveElementReady,
				WaitingUserTasksCount = process.WaitingUserTasks.Count,
				ResultParameterValues = process.ParameterValueReceiver?.ReceivedValues
			};
		}

		/// <summary>
		/// FlowElements maps to collections of elements, so this flattens them into one sequence of
		/// that process's own elements, without descending into sub-processes.
		/// </summary>
		private static IEnumerable<ProcessFlowElement> GetFlowElements(Process.Process process) {
			return process.FlowElements.Values.SelectMany(elements => elements);
		}

		/// <summary>
		/// Finds the flow element in the process or in its sub-processes.
		/// </summary>
		private static ProcessFlowElement FindFlowElement(Process.Process process, Guid elementUId) {
			// Searches depth first: the process's own elements, then each nested sub-process in
			// turn, returning the first match. A null process yields null, so an unknown root
			// process yields no element.
			return process == null ? null : process.FindFlowElementByUId(elementUId) ?? GetFlowElements(process)
				.OfType<Process.Process>().Select(subProcess => FindFlowElement(subProcess, elementUId))
				.FirstOrDefault(element => element != null);
		}

		/// <summary>
		/// A null or empty changedColumns value, or an empty JSON list, means the listener does not
		/// restrict columns and always passes. Otherwise it passes only when one of the entity's
		/// changed columns has a listed UId, compared case-insensitively. For example, a list
		/// holding only the status column's UId passes only when the status was changed.
		/// </summary>
		private static bool GetIsColumnChanged(Entity entity, string changedColumns) {
			if (changedColumns.IsNullOrEmpty()) {
				return true;
			}
			var columnUIds = Json.Deserialize<List<string>>(changedColumns);
			if (columnUIds.IsNullOrEmpty()) {
				return true;
			}
			return entity.GetChangedColumnValues().Any(columnValue => columnValue.Column != null &&
				columnUIds.Contains(columnValue.Column.UId.ToString(), StringComparer.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Makes sure the owner has an executing context before running. Activities complete
		/// through Complete, while other elements such as events are executed by the owner. A false
		/// result returns null, which callers treat as not completed. The descriptor describes the
		/// process returned by GetParentProcess, not necessarily the direct owner.
		/// </summary>
		private ProcessDescriptor Complete(ProcessFlowElement element, params object[] parameters) {
			Process.Process process = element.Owner;
			process.InternalContext ??= new ProcessExecutingContext(UserConnection) { Process = process };
			bool result = element is ProcessActivity activity
				? activity.Complete(parameters)
				: process.Execute(element, parameters);
			if (!result) {
				return null;
			}
			Process.Process parentProcess = process.GetParentProcess();
			return CreateDescriptor(parentProcess);
		}

		private void RunSchemaListener(Entity entity, ProcessSchemaListener listener,
				Collection<ProcessDescriptor> descriptors) {
			// The schema item is resolved through the listener's manager name. The process starts
			// at the listener's start element, with the record's primary value passed in the start
			// signal.
			IBaseProcessSchemaManagerItem item = UserConnection.GetBaseProcessSchemaItem(listener.ManagerName,
				listener.ProcessSchemaId);
			Process.Process process = CreateRunner().Run(item,
				new StartSignalOptions(listener.ProcessSchemaElementUId, entity.PrimaryColumnValue, false));
			descriptors.Add(CreateDescriptor(process));
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Whether the record passes the listener's condition (filters of
		/// <see cref="IProcessDataContractFilterConverter"/>); a listener without one passes.
		/// </summary>
		internal static bool GetIsConditionMet(UserConnection userConnection, Entity entity, Guid entityId,
				string conditionData) {
			// An empty condition passes without any query.
			if (conditionData.IsNullOrEmpty()) {
				return true;
			}
			// The query selects only the primary column and is filtered by the converted
			// condition. The record meets the condition when the filtered query still finds it by
			// id, so the check reflects the stored state, not unsaved changes.
			var esq = new EntitySchemaQuery(entity.Schema);
			esq.PrimaryQueryColumn.IsAlwaysSelect = true;
			esq.Filters.Add(ClassFactory.Get<IProcessDataContractFilterConverter>(
					new ConstructorArgument("userConnection", userConnection))
				.ConvertToEntitySchemaQueryFilterItem(esq, conditionData));
			return esq.GetEntity(userConnection, entityId) != null;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Initialize(UserConnection userConnection) {
			// Must run before any other call that uses the state manager.
			UserConnection = userConnection;
			_stateManager = CoreApiContainer.Resolve<IProcessInstanceStateManager>();
			_stateManager.Initialize(userConnection);
		}

		/// <inheritdoc />
		public void SetProcessPropertiesData(Process.Process process) {
			_stateManager.SetProcessPropertiesData(process);
		}

		/// <inheritdoc />
		public void SetProcess(Process.Process process) {
			_stateManager.SetProcess(process);
		}

		/// <inheritdoc />
		public bool RemoveCurrentProcess(string processUId) {
			return _stateManager.RemoveProcess(processUId);
		}

		/// <inheritdoc />
		public bool RemoveProcessPropertiesData(string processUId) {
			return _stateManager.RemoveProcessPropertiesData(processUId);
		}

		/// <inheritdoc />
		public void RemoveSubProcessPropertiesDataByOwnerProcessUId(string ownerProcessUId) {
			_stateManager.RemoveSubProcessPropertiesDataByOwnerProcessUId(ownerProcessUId);
		}

		/// <inheritdoc />
		public void ThrowSignal(ProcessExecutingContext context, string signal) {
			// Every element id of every stored intermediate event waiting for this signal is
			// completed. Ids whose element can no longer be found make CompleteExecuting return
			// false and are skipped.
			foreach (ProcessIntermediateEventData eventData in DataStorage.GetProcessIntermediateEvents(signal)) {
				foreach (Guid elementId in eventData.ElementIds) {
					CompleteExecuting(elementId);
				}
			}
		}

		/// <inheritdoc />
		public void ThrowMessage(string processUId, string message) {
			Process.Process process = GetProcessByUId(processUId, true);
			// A compiled process waits at the message as an activated event element of its own: the message starts the
			// element, which then waits as an interpreted one does.
			if (!(process is ProcessComponentSet)) {
				process.InternalContext ??= new ProcessExecutingContext(UserConnection) { Process = process };
				process.ThrowEvent(process.InternalContext, message);
				process.ProcessQueue(process.InternalContext);
			}
			// Only the process's own message events are considered, not those of sub-processes.
			// They are collected into a list first because completing them changes their status.
			List<ProcessIntermediateCatchMessageEvent> waitingElements = GetFlowElements(process)
				.OfType<ProcessIntermediateCatchMessageEvent>()
				.Where(element => element.Message == message && element.Status == ProcessStatus.Running)
				.ToList();
			foreach (ProcessIntermediateCatchMessageEvent element in waitingElements) {
				Complete(element);
			}
		}

		/// <inheritdoc />
		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases. Use FindProcessByUId method instead")]
		public bool TryGetSysProcessData(Guid sysProcessDataId, out SysProcessData sysProcessData) {
			sysProcessData = new SysProcessData(UserConnection);
			if (sysProcessData.FetchFromDB(sysProcessDataId)) {
				return true;
			}
			// Reset so that a failed fetch hands back no partly filled object.
			sysProcessData = null;
			return false;
		}

		/// <inheritdoc />
		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases. Use FindProcessByUId method instead")]
		public SysProcessData GetProcessFromDBByUId(Guid processUId) {
			if (TryGetSysProcessData(processUId, out SysProcessData sysProcessData)) {
				return sysProcessData;
			}
			throw new ItemNotFoundException(processUId.ToString());
		}

		/// <inheritdoc />
		public Process.Process FindProcessByUId(string processUId, bool findInDB) {
			return _stateManager.FindProcessByUId(processUId, findInDB);
		}

		/// <inheritdoc />
		public Process.Process FindProcessByUId(string processUId) {
			return FindProcessByUId(processUId, false);
		}

		/// <inheritdoc />
		public Process.Process GetProcessByUId(string processUId, bool findInDB) {
			return _stateManager.GetProcessByUId(processUId, findInDB);
		}

		/// <inheritdoc />
		public Process.Process GetProcessByUId(string processUId) {
			return GetProcessByUId(processUId, false);
		}

		/// <inheritdoc />
		public Dictionary<string, string> FindProcessPropertiesDataByUId(string processUId) {
			return _stateManager.FindProcessPropertiesDataByUId(processUId);
		}

		/// <inheritdoc />
		public void AddProcessListener(Guid recordId, Guid entitySchemaUId, Guid processElementUId,
				string conditionData = null, string changedColumns = null,
				EntityChangeType entityChangeType = EntityChangeType.Updated) {
			// The listener is stored with the current user's id; the change type defaults to
			// Updated.
			AddProcessListener(new ProcessListenerData {
				EntitySchemaUId = entitySchemaUId,
				RecordId = recordId,
				ProcessElementUId = processElementUId,
				RecordChangeType = entityChangeType,
				ConditionData = conditionData,
				ChangedColumns = changedColumns,
				UserId = UserConnection.CurrentUser.Id
			});
		}

		/// <inheritdoc />
		public void AddProcessListener(Entity entity, Guid processElementUId, string conditionData = null,
				string changedColumns = null, EntityChangeType entityChangeType = EntityChangeType.Updated) {
			// Takes the record id and schema UId from the entity itself.
			AddProcessListener(entity.PrimaryColumnValue, entity.Schema.UId, processElementUId, conditionData,
				changedColumns, entityChangeType);
		}

		/// <inheritdoc />
		public void AddProcessListener(ProcessListenerData config) {
			DataStorage.Register(config, false);
		}

		/// <inheritdoc />
		public void RemoveProcessListener(Guid entityId, Guid entitySchemaUId, Guid processElementUId,
				EntityChangeType entityChangeType = EntityChangeType.Updated, Guid? workspaceId = null) {
			EntitySchema entitySchema = EntitySchemaManager.GetInstanceByUId(entitySchemaUId);
			// The connection is held only for the removal and released afterwards.
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				DataStorage.RemoveProcessListener(entitySchema.Name, entitySchema.PrimaryColumn.Name, entityId,
					processElementUId, entityChangeType, dbExecutor);
			}
		}

		/// <inheritdoc />
		public void RemoveProcessListener(Guid processElementUId, Entity entity, EntityChangeType changeType) {
			RemoveProcessListener(entity.PrimaryColumnValue, entity.Schema.UId, processElementUId, changeType);
		}

		/// <inheritdoc />
		public bool RemoveActivityProcessListener(Guid activityId, Guid processElUId, Guid activityStatusId) {
			// Without an activity schema nothing is removed and the method returns false.
			EntitySchema activitySchema = EntitySchemaManager.FindInstanceByName(ProcessEngineConstants.ActivitySchemaName);
			if (activitySchema == null) {
				return false;
			}
			RemoveProcessListener(activityId, activitySchema.UId, processElUId);
			return true;
		}

		/// <inheritdoc />
		public bool CompleteExecuting(Guid processElementUId, params object[] parameters) {
			ProcessFlowElement element = FindProcessFlowElementByUId(processElementUId);
			// Returns false both when no element is found and when the element does not complete.
			return element != null && Complete(element, parameters) != null;
		}

		/// <inheritdoc />
		public ProcessDescriptor CompleteExecuting(Guid processElementId,
				IReadOnlyDictionary<string, object> parameterValues, params object[] arguments) {
			ProcessFlowElement element = FindProcessFlowElementByUId(processElementId);
			if (element == null) {
				throw new ItemNotFoundException(processElementId.ToString());
			}
			// Only parameters the schema element declares and the dictionary contains are applied;
			// extra keys are ignored. For example, {"A":1,"X":2} against a single declared
			// parameter A applies only A=1.
			if (parameterValues.IsNotEmpty() && element is ProcessActivity activity) {
				var schemaElement = (IProcessParametersMetaInfo)activity.GetSchemaElement();
				activity.ApplyParameterValues(schemaElement.ForceGetParameters()
					.Where(parameter => parameterValues.ContainsKey(parameter.Name))
					.ToDictionary(parameter => parameter.Name, parameter => parameterValues[parameter.Name]));
			}
			return Complete(element, arguments);
		}

		/// <inheritdoc />
		public bool ExecuteProcessElementByUId(Guid processElementUId, params object[] parameters) {
			ProcessActivity element = FindProcessElementByUId(processElementUId);
			return element != null && ExecuteProcessElement(element, parameters);
		}

		/// <inheritdoc />
		public bool ExecuteProcessElement(ProcessActivity processElement, params object[] parameters) {
			return ExecuteProcessFlowElement(processElement, parameters);
		}

		/// <inheritdoc />
		public bool ExecuteProcessFlowElement(ProcessFlowElement processElement, params object[] parameters) {
			Process.Process process = processElement.Owner;
			// Creates an executing context only if the owner has none.
			process.InternalContext ??= new ProcessExecutingContext(UserConnection) { Process = process };
			return process.Execute(processElement, parameters);
		}

		/// <inheritdoc />
		public bool TryGetSysProcessId(Guid processElementUId, out Guid sysProcessId) {
			// An empty id from storage means no process is known for the element.
			sysProcessId = DataStorage.GetProcessId(processElementUId);
			return sysProcessId != Guid.Empty;
		}

		/// <inheritdoc />
		public ProcessActivity FindProcessElementByUId(Guid processElementUId) {
			return FindProcessFlowElementByUId(processElementUId) as ProcessActivity;
		}

		/// <inheritdoc />
		public ProcessFlowElement FindProcessFlowElementByUId(Guid processElementUId) {
			// An activity already running in this request is returned directly. Otherwise the
			// stored completion info names the root process, which is loaded from the database and
			// searched recursively. No info means null.
			ProcessActivityInstanceInfo runningActivity = _stateManager.FindRunningActivity(processElementUId);
			if (runningActivity.Activity.HasValue) {
				return runningActivity.Activity.Value;
			}
			ProcessElementCompletionInfo info = DataStorage.GetElementCompletionInfo(processElementUId);
			return info == null ? null
				: FindFlowElement(FindProcessByUId(info.RootProcessUId.ToString(), true), processElementUId);
		}

		/// <inheritdoc />
		public Process.Process FindProcessByProcessElementUId(Guid processElementUId) {
			// Loads the process from the database when the storage knows its id; otherwise returns
			// null.
			return TryGetSysProcessId(processElementUId, out Guid sysProcessId)
				? FindProcessByUId(sysProcessId.ToString(), true)
				: null;
		}

		/// <inheritdoc />
		public Process.Process GetProcessByElementUId(Guid elementUId) {
			Process.Process process = FindProcessByProcessElementUId(elementUId);
			if (process == null) {
				throw new ItemNotFoundException(elementUId.ToString());
			}
			return process;
		}

		/// <inheritdoc />
		public void LinkProcessToEntity(Process.Process process, Guid entitySchemaUId, Guid entityId) {
			// Linking is idempotent: an existing link returns early. A record that cannot be
			// fetched is linked with an empty display value, and the link is registered on the
			// parent process's UId.
			if (GetIsProcessLinkedToEntity(process, entitySchemaUId, entityId)) {
				return;
			}
			EntitySchema entitySchema = EntitySchemaManager.GetInstanceByUId(entitySchemaUId);
			Entity entity = entitySchema.CreateEntity(UserConnection);
			string displayValue = entity.FetchFromDB(entityId) ? entity.PrimaryDisplayColumnValue : string.Empty;
			ProcessEntityDataStorage.RegisterProcessEntity(process.GetParentProcess().UId, entitySchemaUId, entityId,
				UserConnection.CurrentUser.Id, displayValue);
		}

		/// <inheritdoc />
		public bool GetIsProcessLinkedToEntity(Process.Process process, Guid entitySchemaUId, Guid entityId) {
			return ProcessEntityDataStorage.GetIsProcessEntityExist(process.GetParentProcess().UId, entitySchemaUId,
				entityId);
		}

		/// <inheritdoc />
		public Collection<ProcessListener> GetProcessListeners(UserConnection userConnection, Entity entity,
				EntityChangeType changeType) {
			// This overload always checks changed columns.
			return GetProcessListeners(userConnection, entity, entity.PrimaryColumnValue, changeType, true);
		}

		/// <inheritdoc />
		public Collection<ProcessListener> GetProcessListeners(UserConnection userConnection, Entity entity,
				Guid entityId, EntityChangeType changeType, bool checkIsColumnChanged) {
			IList<ProcessListener> listeners;
			// The connection is released before filtering; the condition checks then run their own
			// queries, one per listener.
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				listeners = DataStorage.GetProcessListeners(entity.Schema.UId, entityId, changeType, dbExecutor);
			}
			// A listener is kept when the column check is off or one of its columns changed, and
			// its condition is met.
			return new Collection<ProcessListener>(listeners.Where(listener => (!checkIsColumnChanged ||
				GetIsColumnChanged(entity, listener.ChangedColumns)) &&
				GetIsConditionMet(userConnection, entity, entityId, listener.ConditionData)).ToList());
		}

		/// <inheritdoc />
		public Collection<ProcessSchemaListener> GetProcessSchemaListeners(Entity entity, EntityChangeType changeType) {
			var result = new Collection<ProcessSchemaListener>();
			// Start events are looked up by entity schema UId; a schema without any returns an
			// empty collection.
			if (!SysEntityPrcStartEvents.TryGetValue(entity.Schema.UId, out List<ProcessSchemaListener> listeners)) {
				return result;
			}
			foreach (ProcessSchemaListener listener in listeners) {
				// The change type must match, and changed columns are checked only for updates, so
				// insert and delete start events ignore ChangedColumns.
				if (listener.RecordChangetype == changeType &&
						(changeType != EntityChangeType.Updated || GetIsColumnChanged(entity, listener.ChangedColumns)) &&
						GetIsConditionMet(UserConnection, entity, entity.PrimaryColumnValue, listener.ConditionData)) {
					result.Add(listener);
				}
			}
			return result;
		}

		/// <inheritdoc />
		public Collection<ProcessDescriptor> ContinueExecuting(UserConnection userConnection, Entity entity,
				Collection<ProcessListener> processListeners) {
			var descriptors = new Collection<ProcessDescriptor>();
			foreach (ProcessListener listener in processListeners) {
				ProcessFlowElement element = FindProcessFlowElementByUId(listener.Id);
				// The listener's Id is used as the element UId. Elements that are missing or do
				// not complete contribute no descriptor.
				ProcessDescriptor descriptor = element == null ? null : Complete(element, entity);
				if (descriptor != null) {
					descriptors.Add(descriptor);
				}
			}
			return descriptors;
		}

		/// <inheritdoc />
		public Collection<ProcessDescriptor> RunProcesses(UserConnection userConnection, Entity entity,
				Collection<ProcessSchemaListener> listeners) {
			var descriptors = new Collection<ProcessDescriptor>();
			foreach (ProcessSchemaListener listener in listeners) {
				// ProcessStartupException passes through unchanged, and other errors are wrapped
				// with the listener's text. Either way, the first failure stops the remaining
				// listeners from starting.
				try {
					RunSchemaListener(entity, listener, descriptors);
				} catch (ProcessStartupException) {
					throw;
				} catch (Exception exception) {
					throw new ProcessRunBySignalException(listener.ToString(), exception);
				}
			}
			return descriptors;
		}

		/// <inheritdoc />
		public void RunProcessByStartTimerEvent(Guid processSchemaId, Guid processSchemaElementUId) {
			IBaseProcessSchemaManagerItem item = ((IBaseProcessSchemaManager)ProcessSchemaManager)
				.GetItemById(processSchemaId);
			// Unlike RunSchemaListener, timer starts run synchronously and pass no record id.
			CreateRunner().RunSync(item, new StartSignalOptions(processSchemaElementUId, Guid.Empty, false));
		}

		/// <inheritdoc />
		public Process.Process RunDcmProcess(Guid entityPrimaryColumnValue, DcmSchema dcmSchema) {
			Process.Process process = dcmSchema.CreateProcess(UserConnection);
			// Always sets a fresh executing context, replacing any the new process had.
			process.InternalContext = new ProcessExecutingContext(UserConnection) { Process = process };
			process.Run(new StartSignalOptions(DcmSchema.StartSignalUId, entityPrimaryColumnValue, false));
			return process;
		}

		/// <inheritdoc />
		public void CancelNotEnabledDcmProcess(Guid entitySchemaUId, Guid entityId) {
			// Each stored DCM process of the record whose schema is disabled is cancelled;
			// processes that cannot be loaded are skipped.
			foreach (Guid processId in DataStorage.GetProcessIds(entitySchemaUId, entityId, DcmSchemaManagerName)) {
				Process.Process process = FindProcessByUId(processId.ToString(), true);
				if (process?.Schema is DcmSchema dcmSchema && !dcmSchema.GetIsEnabled()) {
					process.CancelExecution();
				}
			}
		}

		/// <inheritdoc />
		public Collection<Process.Process> RunDcmProcesses(Entity entity, IList<ProcessListener> listeners) {
			var processes = new Collection<Process.Process>();
			// Only DCM listeners are used; each one with an enabled schema starts one new process,
			// and missing or disabled schemas are skipped.
			foreach (ProcessListener listener in listeners.Where(item => item.ManagerName == DcmSchemaManagerName)) {
				DcmSchema dcmSchema = DcmSchemaManager.FindInstanceByUId(listener.ProcessSchemaUId);
				if (dcmSchema != null && dcmSchema.GetIsEnabled()) {
					processes.Add(RunDcmProcess(entity.PrimaryColumnValue, dcmSchema));
				}
			}
			return processes;
		}

		/// <inheritdoc />
		public void SynchronizeProcessNotification(IEntity activity, ProcessExecutingContext savingContext) {
			Guid processElementId = activity.GetTypedColumnValue<Guid>("ProcessElementId");
			// Nothing is done for an activity not linked to an element, or when the save runs
			// within a context that carries a process.
			if (processElementId == Guid.Empty || savingContext?.Process != null) {
				return;
			}
			if (FindProcessElementByUId(processElementId) is ProcessActivity element) {
				new ProcessNotifier(UserConnection).Update(element.GetNotificationData());
			}
		}

		/// <inheritdoc />
		public void ActualizeProcessSchemaListeners(Entity entity, Collection<ProcessSchemaListener> listeners) {
			// Iterates over a copy so that listeners can be removed from the original collection
			// inside the loop.
			foreach (ProcessSchemaListener listener in listeners.ToList()) {
				var manager = (IBaseProcessSchemaManager)UserConnection.GetSchemaManager(listener.ManagerName);
				if (!manager.GetIsProcessEnabled(listener.ProcessSchemaId) ||
						!manager.GetIsActiveVersion(listener.ProcessSchemaId)) {
					listeners.Remove(listener);
				}
			}
		}

		/// <inheritdoc />
		public BaseProcessSchemaElement GetSchemaElement(Guid processElementId) {
			return FindProcessFlowElementByUId(processElementId)?.GetCurrentSchemaElement();
		}

		/// <inheritdoc />
		public ProcessActivityInstanceInfo FindRunningActivity(Guid uId) {
			return _stateManager.FindRunningActivity(uId);
		}

		/// <inheritdoc />
		public ProcessInstanceInfo FindRunningProcess(Guid uId) {
			return _stateManager.FindRunningProcess(uId);
		}

		/// <inheritdoc />
		public void ChangeToAppropriateDcmInstance(ChangeToAppropriateDcmInstanceOptions options) {
			// The first running DCM process of the record becomes the current process, and the
			// method stops there. Otherwise the first enabled DCM schema for the entity schema is
			// started and set; with no such schema nothing changes.
			EntitySchema entitySchema = EntitySchemaManager.GetInstanceByName(options.EntitySchemaName);
			IList<Guid> processIds = DataStorage.GetProcessIds(entitySchema.UId, options.RecordId,
				DcmSchemaManagerName);
			foreach (Guid processId in processIds) {
				Process.Process process = FindProcessByUId(processId.ToString(), true);
				if (process != null && process.Status == ProcessStatus.Running) {
					SetProcess(process);
					return;
				}
			}
			DcmSchema dcmSchema = new DcmEntityUtilities(UserConnection).FindEnabledDcmSchemas(entitySchema.UId)
				.FirstOrDefault();
			if (dcmSchema != null) {
				SetProcess(RunDcmProcess(options.RecordId, dcmSchema));
			}
		}

		/// <inheritdoc />
		public void ChangeProcessElementState(ChangeProcessElementStateOptions options) {
			ProcessFlowElement element = FindProcessFlowElementByUId(options.ElementUId);
			if (element == null) {
				throw new ItemNotFoundException(options.ElementUId.ToString());
			}
			foreach (object command in options.StateChangeCommands) {
				// Each command is dispatched by its runtime type. A command of type T invokes
				// Receive only when the element implements IHandler<T>; other commands are skipped
				// silently.
				Type handlerType = typeof(IHandler<>).MakeGenericType(command.GetType());
				if (handlerType.IsInstanceOfType(element)) {
					handlerType.GetMethod(nameof(IHandler<object>.Receive)).Invoke(element, new[] { command });
				}
			}
		}

		/// <inheritdoc />
		public void ExecuteOrOpenExecutionPage(Guid processElementUId) {
			ProcessActivity element = FindProcessElementByUId(processElementUId);
			if (element == null) {
				throw new ItemNotFoundException(processElementUId.ToString());
			}
			// The flag is set on the owner before execution, so the execution step sees it.
			element.Owner.ShowExecutionPage = true;
			ExecuteProcessElement(element);
		}

		/// <inheritdoc />
		public Process.Process FindDcmInstanceByElementUId(Guid elementUId) {
			Process.Process process = FindProcessByProcessElementUId(elementUId);
			// Returns the parent process only when its schema is a DCM schema; otherwise, or when
			// no process is found, returns null.
			return process?.GetParentProcess().Schema is DcmSchema ? process.GetParentProcess() : null;
		}

		/// <inheritdoc />
		public void SetProcessListener(EntityProcessListenerData listenerData) {
			ProcessEntityDataStorage.SetProcessListener(listenerData, UserConnection);
		}

		#endregion

	}

	#endregion

}
