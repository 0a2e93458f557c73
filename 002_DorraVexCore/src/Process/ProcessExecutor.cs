/*
 * Looks up a process schema item by name, caption or UId, runs it through a ProcessRunner with
 * string input values, and returns the run's ProcessDescriptor. Every public Execute overload ends
 * in the name-based or UId-based full overload, which resolves the item and passes it to the
 * private item overloads. Those choose the schema version, create the process and start it. The
 * generic overloads ask for one result parameter and read it back from the descriptor.
 * Cancellation first publishes a cancel event, then cancels directly when no running process is
 * found for the identifier.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Campaign;
	using DorraVex.Core.DI;
	using DorraVex.Core.PubSub;

	#region Class: ProcessExecutor

	/// <summary>
	/// Runs the processes of <see cref="ProcessSchemaManager"/> by the name, caption or UId of their schema, with
	/// the input parameter values given as strings, and returns the values of the result parameters asked for.
	/// </summary>
	internal class ProcessExecutor : IInternalProcessExecutor
	{

		#region Fields: Private

		/// <summary>
		/// Supplies the schema manager, the engines and the runner factory argument for every call.
		/// </summary>
		private readonly UserConnection _userConnection;
		/// <summary>
		/// Its UseSpecifiedVersion and ShowExecutionPage values are read on each run.
		/// </summary>
		private readonly ProcessExecutorOptions _options;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessExecutor"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="options">Execution options.</param>
		public ProcessExecutor(UserConnection userConnection, ProcessExecutorOptions options) {
			_userConnection = userConnection;
			_options = options;
		}

		#endregion

		#region Properties: Private

		private ProcessSchemaManager ProcessSchemaManager => _userConnection.ProcessSchemaManager;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds the error for a lookup that finds nothing, with the name, caption or UId placed
		/// into the localized message.
		/// </summary>
		private static ItemNotFoundException CreateSchemaNotFoundException(object key) {
			return new ItemNotFoundException(string.Format(new LocalizableString("DorraVex.Core",
				"ProcessEngine.Exception.ProcessSchemaNotFoundBy.Name"), key));
		}

		private ProcessDescriptor Execute(ISchemaManagerItem<ProcessSchema> item,
				IReadOnlyDictionary<string, string> parameterValues, IEnumerable<string> resultParameterNames) {
			// Unless the options ask for the exact version given, the item found is replaced by
			// the active version of the same schema before running.
			if (!_options.UseSpecifiedVersion) {
				item = ProcessSchemaManager.GetActiveVersionItem(item);
			}
			// Name and caption lookups pass through here, so they always get the version choice
			// above.
			return Execute((IBaseProcessSchemaManagerItem)item, parameterValues, resultParameterNames);
		}

		private ProcessDescriptor Execute(IBaseProcessSchemaManagerItem item,
				IReadOnlyDictionary<string, string> parameterValues, IEnumerable<string> resultParameterNames) {
			// A new runner is made for each call from the factory in the core container.
			var runner = (ProcessRunner)CoreApiContainer.Resolve<ProcessRunnerFactory>()(_userConnection, false);
			Process process = runner.CreateProcess(runner.GetSchema(item, ProcessStartType.Manual));
			// A null list of result names becomes an empty array. With that empty array no
			// receiver is installed, and the descriptor is returned without collecting values.
			string[] names = resultParameterNames?.ToArray() ?? Array.Empty<string>();
			if (names.Length > 0) {
				// The receiver is given exactly the requested names. The generic overloads pass a
				// one-element array here.
				process.ParameterValueReceiver = CoreApiContainer.Resolve<ParameterValueReceiverFactory>()(names);
			}
			// The input values are passed as strings; the runner receives them together with the
			// option to show the execution page.
			return runner.Run(process, new StartProcessOptions(_options.ShowExecutionPage, parameterValues));
		}

		private static TResult GetResult<TResult>(ProcessDescriptor descriptor, string resultParameterName) {
			object value = null;
			// If the descriptor has no result dictionary, or the name is missing from it, the
			// value stays null. It is then passed on with default(TResult) as the fallback
			// argument.
			descriptor.ResultParameterValues?.TryGetValue(resultParameterName, out value);
			return CommonProcessUtilities.SafeCastProcessParameterValue(value, default(TResult));
		}

		private ISchemaManagerItem<ProcessSchema> GetItemByName(string processSchemaName) {
			// A null from the lookup becomes an ItemNotFoundException carrying the name.
			return ProcessSchemaManager.FindItemByName(processSchemaName)
				?? throw CreateSchemaNotFoundException(processSchemaName);
		}

		private ISchemaManagerItem<ProcessSchema> GetItemByCaption(string processSchemaCaption) {
			// Captions are looked up through the same manager as names, and they fail the same way
			// when nothing matches.
			return ProcessSchemaManager.FindItemByCaption(processSchemaCaption)
				?? throw CreateSchemaNotFoundException(processSchemaCaption);
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public ProcessDescriptor Execute(string processSchemaName) {
			return Execute(processSchemaName, null, null);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(string processSchemaName, IEnumerable<string> resultParameterNames) {
			return Execute(processSchemaName, null, resultParameterNames);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(string processSchemaName, IReadOnlyDictionary<string, string> parameterValues) {
			return Execute(processSchemaName, parameterValues, null);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(string processSchemaName, IReadOnlyDictionary<string, string> parameterValues,
				IEnumerable<string> resultParameterNames) {
			return Execute(GetItemByName(processSchemaName), parameterValues, resultParameterNames);
		}

		/// <inheritdoc />
		public TResult Execute<TResult>(string processSchemaName, string resultParameterName) {
			return Execute<TResult>(processSchemaName, resultParameterName, null);
		}

		/// <inheritdoc />
		public TResult Execute<TResult>(string processSchemaName, string resultParameterName,
				IReadOnlyDictionary<string, string> parameterValues) {
			// The single result name is wrapped in an array so that the receiver collects it
			// during the run.
			ProcessDescriptor descriptor = Execute(processSchemaName, parameterValues, new[] { resultParameterName });
			return GetResult<TResult>(descriptor, resultParameterName);
		}

		/// <inheritdoc />
		public ProcessDescriptor ExecuteByCaption(string processSchemaCaption) {
			return ExecuteByCaption(processSchemaCaption, null);
		}

		/// <inheritdoc />
		public ProcessDescriptor ExecuteByCaption(string processSchemaCaption,
				IReadOnlyDictionary<string, string> parameterValues) {
			return Execute(GetItemByCaption(processSchemaCaption), parameterValues, null);
		}

		/// <inheritdoc />
		public TResult ExecuteByCaption<TResult>(string processSchemaCaption, string resultParameterName) {
			return ExecuteByCaption<TResult>(processSchemaCaption, resultParameterName, null);
		}

		/// <inheritdoc />
		public TResult ExecuteByCaption<TResult>(string processSchemaCaption, string resultParameterName,
				IReadOnlyDictionary<string, string> parameterValues) {
			// Looks up by caption and then follows the same result path as the name-based generic
			// overload.
			ProcessDescriptor descriptor = Execute(GetItemByCaption(processSchemaCaption), parameterValues,
				new[] { resultParameterName });
			return GetResult<TResult>(descriptor, resultParameterName);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(Guid processSchemaUId) {
			return Execute(processSchemaUId, null, null);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(Guid processSchemaUId, IReadOnlyDictionary<string, string> parameterValues) {
			return Execute(processSchemaUId, parameterValues, null);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(Guid processSchemaUId, IReadOnlyDictionary<string, string> parameterValues,
				IEnumerable<string> resultParameterNames) {
			// A campaign runs as the process of its own schema.
			ISchemaManagerItem<ProcessSchema> item = ProcessSchemaManager.FindItemByUId(processSchemaUId);
			// The process schema manager is searched first. Only when it returns null is the
			// campaign schema manager searched, and if both miss, the UId is put in the exception.
			// A campaign item goes straight to the base-item overload, so the active-version step
			// never applies to it.
			return item != null ? Execute(item, parameterValues, resultParameterNames)
				: Execute((IBaseProcessSchemaManagerItem)(((CampaignSchemaManager)_userConnection
					.GetSchemaManager(nameof(CampaignSchemaManager))).FindItemByUId(processSchemaUId)
					?? throw CreateSchemaNotFoundException(processSchemaUId)), parameterValues, resultParameterNames);
		}

		/// <inheritdoc />
		public ProcessDescriptor Execute(Guid processSchemaUId, IEnumerable<string> resultParameterNames) {
			return Execute(processSchemaUId, null, resultParameterNames);
		}

		/// <inheritdoc />
		public TResult Execute<TResult>(Guid processSchemaUId, string resultParameterName) {
			return Execute<TResult>(processSchemaUId, resultParameterName, null);
		}

		/// <inheritdoc />
		public TResult Execute<TResult>(Guid processSchemaUId, string resultParameterName,
				IReadOnlyDictionary<string, string> parameterValues) {
			// Goes through the UId lookup above, so a campaign schema can also return a typed
			// result.
			ProcessDescriptor descriptor = Execute(processSchemaUId, parameterValues, new[] { resultParameterName });
			return GetResult<TResult>(descriptor, resultParameterName);
		}

		/// <summary>
		/// Asks the process to stop: a process that runs now stops at its next element; a process that waits is
		/// cancelled at once.
		/// </summary>
		/// <param name="processId">Process identifier.</param>
		public void CancelExecutionAsync(Guid processId) {
			// The cancel event is published in every case. A process that is running here is left
			// to act on this event.
			CoreApiContainer.Resolve<IPubSubEventPublisher>().Publish(new ProcessCancelRequestedEvent(processId, true));
			// When the engine reports no running process for this identifier, nothing would
			// receive the event. The process is then loaded and cancelled here directly.
			if (!_userConnection.GetInternalProcessEngine().FindRunningProcess(processId).Process.HasValue) {
				CancelExecution(processId);
			}
		}

		/// <summary>
		/// Cancels the process and its elements.
		/// </summary>
		/// <param name="processId">Process identifier.</param>
		public void CancelExecution(Guid processId) {
			// Loads the process instance by the string form of its identifier and cancels it along
			// with its elements.
			Process process = _userConnection.ProcessEngine.GetProcessByUId(processId.ToString(), true);
			process.CancelExecution();
		}

		#endregion

	}

	#endregion

}
