/*
 * Wraps a web-service call as a process activity and delegates execution to an
 * IWebServiceUserTask. The public constructor resolves that implementation from CoreApiContainer
 * and creates its own cancellation source; the internal one takes both from the caller. Cancelling
 * the activity signals the token before the base cancellation runs.
 */
namespace DorraVex.Core.Process
{

	using System;
	using System.Threading;
	using DorraVex.Common;
	using DorraVex.Core.DI;
	using DorraVex.Core.Process;

	#region Class: ProcessWebService

	/// <summary>
	/// Process web service class.
	/// </summary>
	public class ProcessWebService: ProcessActivity
	{

		#region Private fields

		private IWebServiceUserTask _webServiceImpl;
		private CancellationTokenSource _cancellationTokenSource;

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Both dependencies come from the caller, so Initialize is not called and nothing is
		/// resolved from the container.
		/// </summary>
		internal ProcessWebService(UserConnection userConnection, IWebServiceUserTask webServiceUserTask, CancellationTokenSource cancellationTokenSource) : base(userConnection)
		{
			_webServiceImpl = webServiceUserTask;
			_cancellationTokenSource = cancellationTokenSource;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessWebService"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public ProcessWebService(UserConnection userConnection) : base(userConnection) {
			Initialize();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Schema that performs current task.
		/// </summary>
		public override Schema Schema => Owner.Schema;

		public Guid ServiceSchemaUId { get; set; }
		public string MethodName { get; set; }
		public int Timeout { get; set; }
		/// <summary>
		/// Read by the web-service implementation through the activity passed to Execute; it is
		/// cancelled by CancelExecuting.
		/// </summary>
		public CancellationToken CancellationToken => _cancellationTokenSource.Token;

		#endregion

		#region Methods: Private

		private void Initialize() {
			_webServiceImpl = CoreApiContainer.Resolve<IWebServiceUserTask>();
			_cancellationTokenSource = new CancellationTokenSource();
		}

		#endregion

		#region Methods: Protected
		
		protected override bool InternalExecute(ProcessExecutingContext context) {
			// The activity passes itself in, so the implementation can read ServiceSchemaUId,
			// MethodName, Timeout and CancellationToken.
			return _webServiceImpl.Execute(this, context);
		}

		#endregion

		#region Methods: Public

		public override void CancelExecuting(params object[] parameters)
		{
			// The token is cancelled first so a running call can observe it before the base
			// activity cancellation proceeds.
			_cancellationTokenSource.Cancel();
			base.CancelExecuting(parameters);
		}

		#endregion

	}

	#endregion

}
