namespace DorraVex.Core
{
	using global::Common.Logging;
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Transient system user connection. Used for executing operations as a corresponding system user with elevated privileges.
	/// </summary>
	[Serializable]
	internal class ScopedSystemUserConnection : SystemUserConnection
	{
		/// <summary>
		/// Default logger, replaced when a logger is passed to the constructor.
		/// </summary>
		private ILog _logger = LogManager.GetLogger<ScopedSystemUserConnection>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ScopedSystemUserConnection"/> class based on serialized data.
		/// </summary>
		/// <param name="info">The object holding the serialized object data.</param>
		/// <param name="context">Stream context that contains the source or destination of the serialized stream.</param>
		protected ScopedSystemUserConnection(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Deserialized instances get the same local cache and data settings as newly built
			// ones.
			InitializeProperties();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScopedSystemUserConnection"/> class using the specified <see cref="ILog"/> logger.
		/// </summary>
		/// <param name="appConnection">Application connection.</param>
		/// <param name="logger">Logger instance.</param>
		public ScopedSystemUserConnection(AppConnection appConnection, ILog logger) : this(appConnection)
		{
			_logger = logger;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScopedSystemUserConnection"/> class using the default logger.
		/// </summary>
		/// <param name="appConnection">Application connection.</param>
		public ScopedSystemUserConnection(AppConnection appConnection) : base(appConnection)
		{
			InitializeProperties();
		}

		/// <summary>
		/// Finalizer disposes the connection if callers did not; errors are only logged, because an
		/// exception escaping a finalizer would terminate the process.
		/// </summary>
		~ScopedSystemUserConnection()
		{
			try {
				Dispose();
			} catch (Exception ex) {
				_logger.Info("An error occurred on dispose", ex);
			}
		}

		private void InitializeProperties()
		{
			// Cache and data are kept local to this connection instead of shared.
			UseLocalCacheInSystemUserConnection = true;
			UseLocalDataInSystemUserConnection = true;
		}
	}
}
