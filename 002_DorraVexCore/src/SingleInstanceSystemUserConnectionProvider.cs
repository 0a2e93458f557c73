/*
 * Keeps a single system user connection for the provider's lifetime, created on first use by the
 * factory, which by default makes a plain SystemUserConnection. GetInstance, Initialize and
 * Dispose all go through the same lazy property, so whichever runs first creates the connection.
 * Dispose disposes it.
 */
namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Defines a connection provider for the singleton pattern.
	/// </summary>
	internal class SingleInstanceSystemUserConnectionProvider : ISystemUserConnectionProvider
	{
		private readonly AppConnection _appConnection;
		private readonly Func<AppConnection, SystemUserConnection> _getSystemUserConnection =
			a => new SystemUserConnection(a);

		private SystemUserConnection _systemUserConnection;

		internal SingleInstanceSystemUserConnectionProvider(AppConnection appConnection,
			Func<AppConnection, SystemUserConnection> getSystemUserConnection) : this(appConnection)
		{
			_getSystemUserConnection = getSystemUserConnection;
		}

		public SingleInstanceSystemUserConnectionProvider(AppConnection appConnection)
		{
			_appConnection = appConnection;
		}

		private SystemUserConnection SystemUserConnection =>
			_systemUserConnection ?? (_systemUserConnection = _getSystemUserConnection.Invoke(_appConnection));

		/// <inheritdoc/>
		public SystemUserConnection GetInstance()
		{
			return SystemUserConnection;
		}

		/// <inheritdoc/>
		public void Initialize(bool doLogin)
		{
			// The workspace is built on the shared connection before that connection is
			// initialized.
			_appConnection.Workspace = new Configuration.SysWorkspace(SystemUserConnection);
			SystemUserConnection.Initialize();
			if (doLogin) {
				// The field can be read directly here because the property access above has
				// already filled it.
				_systemUserConnection.Login(null, null);
			}
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			SystemUserConnection.Dispose();
		}
	}
}
