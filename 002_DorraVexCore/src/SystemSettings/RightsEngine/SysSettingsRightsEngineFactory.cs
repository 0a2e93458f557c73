/*
 * Chooses the rights engine for a connection and exposes a lazily built shared factory. Create
 * checks, in order, for a system user, the SSP connection type, and restricted system operations
 * with CanViewConfiguration, falling back to the general engine. Each engine gets a new notifier,
 * and user engines receive the current user's id as executor.
 */
using System;
using DorraVex.Core.SystemSettings.Notification;

namespace DorraVex.Core.SystemSettings.RightsEngine
{
	/// <inheritdoc cref="ISysSettingsRightsEngineFactory"/>
	internal class SysSettingsRightsEngineFactory : ISysSettingsRightsEngineFactory
	{
		#region Constants: Private

		private const string CanViewConfigurationOperationCode = "CanViewConfiguration";

		#endregion

		#region Fields: Private

		private static readonly object _lock = new object();

		private static Func<ISysSettingsRightsEngineFactory> _factoryBuilder;

		private static ISysSettingsRightsEngineFactory _instance;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Double-checked locking: the first reader builds the instance under the lock. Configure
		/// clears it, so the next read rebuilds it with the new builder.
		/// </summary>
		internal static ISysSettingsRightsEngineFactory Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_lock)
					{
						if (_instance == null)
						{
							_instance = BuildFactory();
						}
					}
				}
				return _instance;
			}
		}

		#endregion

		#region Methods: Private

		private static ISysSettingsRightsEngineFactory BuildFactory()
		{
			// A null builder, including one passed to Configure, falls back to this class.
			if (_factoryBuilder == null)
			{
				ISysSettingsRightsEngineFactory factory = new SysSettingsRightsEngineFactory();
				return factory;
			}
			else
			{
				return _factoryBuilder();
			}
		}

		#endregion

		#region Methods: Internal

		internal static void Configure(Func<ISysSettingsRightsEngineFactory> factoryBuilder)
		{
			lock (_lock)
			{
				_factoryBuilder = factoryBuilder;
				_instance = null;
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="ISysSettingsRightsEngineFactory.Create"/>
		public ISysSettingsRightsEngine Create(UserConnection userConnection, bool isSystemUser)
		{
			// The order matters: a system user gets the system engine even when the connection
			// type is SSP.
			ISysSettingsNotifier sysSettingsNotifier = new SysSettingsNotifier();

			if (isSystemUser)
			{
				return new SystemSysSettingsRightsEngine(userConnection, sysSettingsNotifier);
			}

			if (userConnection.CurrentUser.ConnectionType == UserType.SSP)
			{
				return new SspSysSettingsRightsEngine(userConnection, sysSettingsNotifier, 
					userConnection.CurrentUser.Id);
			}

			// A restricted connection without CanViewConfiguration falls through to the general
			// engine.
			if (userConnection.IsSystemOperationsRestricted && userConnection.DBSecurityEngine
				.GetCanExecuteOperation(CanViewConfigurationOperationCode))
			{
				return new ReadonlySysSettingsRightsEngine(userConnection, sysSettingsNotifier, 
					userConnection.CurrentUser.Id);
			}
			else
			{
				return new GeneralSysSettingsRightsEngine(userConnection, sysSettingsNotifier, 
					userConnection.CurrentUser.Id);
			}
		}

		#endregion
	}
}
