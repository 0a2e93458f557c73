/*
 * Hands out one system user connection per asynchronous flow, kept in an AsyncLocal slot through a
 * weak reference. GetInstance reuses the connection stored for the current flow while it is still
 * alive. Otherwise it builds, initializes and stores a new one, logging it in when requested.
 * Initialize sets that login flag and gives the application connection a workspace built on a
 * separate plain SystemUserConnection.
 */
namespace DorraVex.Core
{
	using System;
	using System.Threading;

	internal class ScopedSystemUserConnectionProvider: ISystemUserConnectionProvider
	{
		private readonly AppConnection _appConnection;
		/// <summary>
		/// A value set in one flow is seen by flows started from it afterwards, but not by its
		/// parent. The weak reference lets a connection that nothing else holds be collected, and
		/// the next call then creates a new one.
		/// </summary>
		private readonly AsyncLocal<WeakReference<SystemUserConnection>> _instance =
			new AsyncLocal<WeakReference<SystemUserConnection>>();
		private readonly Func<AppConnection, SystemUserConnection> _getScopedSystemUserConnection =
			a => new ScopedSystemUserConnection(a);

		internal ScopedSystemUserConnectionProvider(AppConnection appConnection,
			Func<AppConnection, SystemUserConnection> getSystemUserConnection) : this(appConnection)
		{
			_getScopedSystemUserConnection = getSystemUserConnection;
		}

		public ScopedSystemUserConnectionProvider(AppConnection appConnection)
		{
			_appConnection = appConnection;
		}

		/// <summary>
		/// Set only by Initialize; until Initialize runs, GetInstance creates connections without
		/// logging them in.
		/// </summary>
		private bool _doLogin;

		private SystemUserConnection CreateScopedSystemUserConnection()
		{
			var systemUserConnection = _getScopedSystemUserConnection.Invoke(_appConnection);
			systemUserConnection.Initialize();
			return systemUserConnection;
		}

		/// <inheritdoc />
		public void Dispose()
		{
		}

		/// <inheritdoc />
		public SystemUserConnection GetInstance()
		{
			SystemUserConnection systemUserConnection = null;

			// TryGetTarget fails both when this flow has no slot value and when the stored
			// connection has been collected.
			if (_instance.Value?.TryGetTarget(out systemUserConnection) ?? false) {
				return systemUserConnection;
			}

			systemUserConnection = CreateScopedSystemUserConnection();

			// A fresh weak reference keeps the new connection local to this flow.
			_instance.Value = new WeakReference<SystemUserConnection>(systemUserConnection);
			// The login runs after the connection is stored, since it asks for the system user connection.
			if (_doLogin) {
				systemUserConnection.Login(null, null);
			}

			return systemUserConnection;
		}

		/// <inheritdoc />
		public void Initialize(bool doLogin)
		{
			_doLogin = doLogin;
			// This connection only builds the workspace; it is not a scoped one and is never
			// stored in _instance.
			var systemUserConnection = new SystemUserConnection(_appConnection);
			_appConnection.Workspace = new Configuration.SysWorkspace(systemUserConnection);
			systemUserConnection.Initialize();

			if (_doLogin) {
				systemUserConnection.Login(null, null);
			}
		}
	}
}
