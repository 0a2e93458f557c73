namespace DorraVex.Core.Process
{
	using System;
	using System.Threading;
	using DorraVex.Core.DI;

	#region Class: BaseProcess

	/// <summary>
	/// Represents the base class of the process: running, registering, logging and completing the process.
	/// </summary>
	public abstract class BaseProcess : ProcessActivity
	{

		#region Fields: Private

		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		private IProcessDataStorage _dataStorage;
		private IProcessLogStorage _logStorage;
		private DateTime _startDate = DateTime.UtcNow;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseProcess"/> class.
		/// </summary>
		protected BaseProcess() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseProcess"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		protected BaseProcess(UserConnection userConnection) : base(userConnection) {
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Storage of the process and element data.
		/// </summary>
		internal virtual IProcessDataStorage DataStorage {
			get => _dataStorage ??= CoreApiContainer.Resolve<IProcessDataStorage>();
			set => _dataStorage = value;
		}

		/// <summary>
		/// Storage of the process log.
		/// </summary>
		internal IProcessLogStorage LogStorage {
			get => _logStorage ??= CoreApiContainer.Resolve<IProcessLogStorage>();
			set => _logStorage = value;
		}

		/// <summary>
		/// Modes of storing the process data.
		/// </summary>
		internal ProcessDataStorageModes StorageModes { get; set; }

		/// <summary>
		/// Defines whether the process start is written to the process log in any case.
		/// </summary>
		internal virtual bool IsForceLogging => false;

		/// <summary>
		/// Indicates whether the process is registered in the process log.
		/// </summary>
		internal virtual bool IsRegisteredElementInLog { get; set; }

		/// <summary>
		/// Indicates whether the process parameters are traced.
		/// </summary>
		internal virtual bool IsTracing { get; set; }

		/// <summary>
		/// Indicates whether the errors of the process are handled by the task service.
		/// </summary>
		internal virtual bool HandleErrorsByTaskService => false;

		/// <summary>
		/// Lock key of the process instance.
		/// </summary>
		internal string LockKey => $"Process_{UId}";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Cancellation token of the process execution.
		/// </summary>
		public CancellationToken CancellationToken => _cancellationTokenSource.Token;

		/// <summary>
		/// Indicates whether the process state is stored in the memory.
		/// </summary>
		public virtual bool SerializeToMemory { get; set; }

		/// <summary>
		/// Indicates whether the script tasks of the process run in the system security context.
		/// </summary>
		public bool UseSystemSecurityContext { get; set; }

		/// <summary>
		/// Indicates whether the execution page of the process is shown to the user.
		/// </summary>
		public bool ShowExecutionPage { get; set; }

		/// <summary>
		/// Process start date.
		/// </summary>
		public virtual DateTime StartDate {
			get => _startDate;
			set => _startDate = value;
		}

		#endregion

		#region Methods: Private Protected

		/// <summary>
		/// Registers the process and starts its execution.
		/// </summary>
		private protected abstract void Register();

		/// <summary>
		/// Runs the process with the specified options.
		/// </summary>
		/// <param name="options">Start options.</param>
		private protected abstract void InternalRun(StartProcessOptions options);

		/// <summary>
		/// Called when the cancellation of the process is requested.
		/// </summary>
		private protected virtual void OnCancellationRequested() {
			if (!_cancellationTokenSource.IsCancellationRequested) {
				_cancellationTokenSource.Cancel();
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Completes the process.
		/// </summary>
		/// <returns>True if the process is completed.</returns>
		protected abstract bool CompleteProcess();

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Defines whether the process may continue its execution.
		/// </summary>
		internal bool GetContinueExecutingAllowed() {
			return !CancellationToken.IsCancellationRequested && Status != ProcessStatus.Cancelling;
		}

		/// <summary>
		/// Handles the request to cancel the process.
		/// </summary>
		/// <param name="processCancelRequestedEvent">Cancel request.</param>
		internal virtual void NotifyCancellationRequested(ProcessCancelRequestedEvent processCancelRequestedEvent) {
			if (processCancelRequestedEvent.ProcessUId == UId ||
					(processCancelRequestedEvent.IsForSubProcess && Owner != null &&
					Owner.GetParentProcess().UId == processCancelRequestedEvent.ProcessUId)) {
				OnCancellationRequested();
			}
		}

		#endregion

	}

	#endregion

}
