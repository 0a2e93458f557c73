/*
 * Tracks process instances at three levels: live Process objects for the current request in the
 * connection's request data, serialized property dictionaries in its session data, and saved
 * process data loaded from storage. Lookups by identifier go through these in that order. A
 * process already live in the request is returned as is, a session entry is rebuilt by a shared
 * utility, and a database load is tried only when the caller asks for it. Initialize must be
 * called with the connection before any other member, because every store is reached through it.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Store;

	#region Class: ProcessInstanceStateManager

	/// <summary>
	/// Keeps the processes that run in the request of the user connection (<see cref="UserConnection.RequestData"/>)
	/// and the state of the processes serialized to memory (<see cref="UserConnection.SessionData"/>); finds the
	/// others in the database.
	/// </summary>
	internal class ProcessInstanceStateManager : IProcessInstanceStateManager
	{

		#region Constants: Private

		/// <summary>
		/// Key under which the per-request dictionary of running processes is kept in the request
		/// data.
		/// </summary>
		private const string RunningProcessesKey = "ProcessInstanceStateManager.RunningProcesses";

		#endregion

		#region Fields: Private

		private UserConnection _userConnection;

		#endregion

		#region Properties: Private

		/// <summary>
		/// Created on first use in each request. If the slot is empty or holds another type, a new
		/// empty dictionary replaces it, so callers always get a usable map keyed by the process
		/// instance identifier string.
		/// </summary>
		private Dictionary<string, Process> RunningProcesses {
			get {
				IDataStore requestData = _userConnection.RequestData;
				if (!(requestData[RunningProcessesKey] is Dictionary<string, Process> processes)) {
					requestData[RunningProcessesKey] = processes = new Dictionary<string, Process>();
				}
				return processes;
			}
		}

		private IDataStore PropertiesDataStore => _userConnection.SessionData;

		/// <summary>
		/// Resolved from the container on each access rather than cached.
		/// </summary>
		private IProcessDataStorage DataStorage => CoreApiContainer.Resolve<IProcessDataStorage>();

		#endregion

		#region Methods: Private

		/// <summary>
		/// Rebuilds a process from saved data. The identifier string is parsed as a Guid, and a
		/// non-Guid string throws a FormatException. The saved data picks the schema item by
		/// manager name and schema id, a new process is created from it and its properties are
		/// restored. The saved flow visitor is replayed only for component-set processes with a
		/// non-empty visitor. Returns null when storage has no entry for the identifier, and the
		/// rebuilt process is not added to the running processes.
		/// </summary>
		private Process FindProcessInDB(string processUId) {
			IDictionary<Guid, ProcessData> processData = DataStorage.GetProcessData(new Guid(processUId));
			if (processData == null || !processData.TryGetValue(new Guid(processUId), out ProcessData data)) {
				return null;
			}
			IBaseProcessSchemaManagerItem schemaItem = _userConnection.GetBaseProcessSchemaItem(data.ManagerName,
				data.SchemaId);
			Process process = ProcessRunner.GetInstance(schemaItem).CreateProcess(_userConnection);
			process.SetProcessProperties(data);
			if (process is ProcessComponentSet processComponentSet && data.FlowVisitor?.Length > 0) {
				processComponentSet.InitFlowVisitor(data.FlowVisitor);
			}
			return process;
		}

		private static ProcessInstanceInfo CreateProcessInstanceInfo(Process process) {
			return new ProcessInstanceInfo {
				Descriptor = CreateDescriptor(process),
				Process = Option<Process>.Some(process)
			};
		}

		private static ProcessDescriptor CreateDescriptor(Process process) {
			return new ProcessDescriptor {
				UId = process.UId,
				ProcessStatus = process.Status,
				IsNextElementReady = process.IsNextInteractiveElementReady,
				WaitingUserTasksCount = process.WaitingUserTasks.Count
			};
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Initialize(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		/// <inheritdoc />
		public void SetProcess(Process process) {
			// Keyed by InstanceUId, so setting a process with the same instance id replaces the
			// earlier one.
			RunningProcesses[process.InstanceUId] = process;
		}

		/// <inheritdoc />
		public bool TryGetProcess(string processUId, out Process process) {
			return RunningProcesses.TryGetValue(processUId, out process);
		}

		/// <inheritdoc />
		public bool RemoveProcess(string processUId) {
			return RunningProcesses.Remove(processUId);
		}

		/// <inheritdoc />
		public void RemoveSubProcessPropertiesDataByOwnerProcessUId(string ownerProcessUId) {
			IDataStore dataStore = PropertiesDataStore;
			// Keys are copied to a list first because entries are removed during the loop. Only
			// entries whose Owner value equals the given id are removed, meaning direct
			// subprocesses written by SetProcessPropertiesData; entries owned by those
			// subprocesses stay.
			foreach (string key in dataStore.Keys.ToList()) {
				if (dataStore[key] is Dictionary<string, string> data &&
						data.TryGetValue(nameof(Process.Owner), out string ownerUId) && ownerUId == ownerProcessUId) {
					dataStore.Remove(key);
				}
			}
		}

		/// <inheritdoc />
		public Process FindProcessByUId(string processUId, bool findInDB) {
			// The live request instance wins over a session copy, and the database is consulted
			// only as the last step when findInDB is true.
			if (TryGetProcess(processUId, out Process process)) {
				return process;
			}
			if (CommonProcessUtilities.TryGetProcessFromDataStore(_userConnection, PropertiesDataStore, processUId,
					out process)) {
				return process;
			}
			return findInDB ? FindProcessInDB(processUId) : null;
		}

		/// <inheritdoc />
		public Process GetProcessByUId(string processUId, bool findInDB) {
			Process process = FindProcessByUId(processUId, findInDB);
			if (process == null) {
				throw new ItemNotFoundException(processUId);
			}
			return process;
		}

		/// <inheritdoc />
		public IEnumerable<Process> GetEmbeddedProcesses(HashSet<string> excludeKeySet) {
			// Materialized with ToList, so the caller gets a snapshot that stays valid if running
			// processes are added or removed later in the request.
			return RunningProcesses.Where(pair => !excludeKeySet.Contains(pair.Key) && pair.Value is EmbeddedProcess)
				.Select(pair => pair.Value).ToList();
		}

		/// <inheritdoc />
		public Dictionary<string, string> FindProcessPropertiesDataByUId(string processUId) {
			// Gives null when the session entry is missing or is not a string dictionary.
			return PropertiesDataStore[processUId] as Dictionary<string, string>;
		}

		/// <inheritdoc />
		public void SetProcessPropertiesData(Process process) {
			// The Owner entry is written only for processes with an owner;
			// RemoveSubProcessPropertiesDataByOwnerProcessUId relies on it to find them.
			var data = new Dictionary<string, string> {
				[Process.PropertiesDataPropertyName] = process.GetPropertiesData(),
				[Process.SchemaUIdPropertyName] = process.Schema.UId.ToString(),
				[Process.SchemaManagerNamePropertyName] = process.SchemaManagerName
			};
			if (process.Owner != null) {
				data[nameof(Process.Owner)] = process.Owner.InstanceUId;
			}
			PropertiesDataStore[process.InstanceUId] = data;
		}

		/// <inheritdoc />
		public bool RemoveProcessPropertiesData(string processUId) {
			// Reports false without removing anything when the session gives null for the
			// identifier.
			if (PropertiesDataStore[processUId] == null) {
				return false;
			}
			PropertiesDataStore.Remove(processUId);
			return true;
		}

		/// <inheritdoc />
		public ProcessActivityInstanceInfo FindRunningActivity(Guid uId) {
			// Scans every running process and all its flow element collections. It returns the
			// first activity with the identifier, together with a descriptor of the process that
			// holds it. With no match, the result has no owner descriptor and an empty activity.
			foreach (Process process in RunningProcesses.Values) {
				ProcessActivity activity = process.FlowElements.Values.SelectMany(elements => elements).OfType<ProcessActivity>()
					.FirstOrDefault(element => element.UId == uId);
				if (activity != null) {
					return new ProcessActivityInstanceInfo {
						OwnerDescriptor = CreateDescriptor(process),
						Activity = Option<ProcessActivity>.Some(activity)
					};
				}
			}
			return new ProcessActivityInstanceInfo { Activity = Option<ProcessActivity>.None };
		}

		/// <inheritdoc />
		public ProcessInstanceInfo FindRunningProcess(Guid uId) {
			// The Guid is turned into its default hyphenated lowercase string, so it only matches
			// processes whose InstanceUId key has that same form.
			return TryGetProcess(uId.ToString(), out Process process)
				? CreateProcessInstanceInfo(process)
				: new ProcessInstanceInfo { Process = Option<Process>.None };
		}

		#endregion

	}

	#endregion

}
