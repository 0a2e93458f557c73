/*
 * Holds the process-wide factory that builds system setting engines; it is created lazily and can
 * be replaced through Configure. Instance builds the factory from the configured builder, or a
 * plain SysSettingsEngineFactory when no builder is set. Create wires a fresh rights engine and
 * notifier into each engine.
 */
using System;
using DorraVex.Core.SystemSettings.RightsEngine;
using DorraVex.Core.SystemSettings.Notification;

namespace DorraVex.Core.SystemSettings
{
	internal class SysSettingsEngineFactory : ISysSettingsEngineFactory
	{
		private static readonly object _lock = new object();

		private static Func<ISysSettingsEngineFactory> _factoryBuilder;

		private static ISysSettingsEngineFactory _instance;

		internal static ISysSettingsEngineFactory Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the factory exists,
				// and the inner test stops two threads that both saw null from building it twice.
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

		private static ISysSettingsEngineFactory BuildFactory()
		{
			if (_factoryBuilder == null)
			{
				ISysSettingsEngineFactory sysSettingsEngineFactory = new SysSettingsEngineFactory();
				return sysSettingsEngineFactory;
			}
			else
			{
				return _factoryBuilder();
			}
		}

		/// <summary>
		/// Clearing _instance under the same lock makes the next Instance read rebuild from the new
		/// builder. Passing null restores the default factory on that read.
		/// </summary>
		internal static void Configure(Func<ISysSettingsEngineFactory> factoryBuilder)
		{
			lock (_lock)
			{
				_factoryBuilder = factoryBuilder;
				_instance = null;
			}
		}

		/// <inheritdoc cref="ISysSettingsEngineFactory.Create(UserConnection, bool)"/>
		public ISysSettingsEngine Create(UserConnection userConnection, bool isSystemUser)
		{
			// Each engine gets its own rights engine, built for this connection and user kind, and
			// its own notifier.
			var rightsEngine = SysSettingsRightsEngineFactory.Instance.Create(userConnection, isSystemUser);
			var sysSettingsNotifier = new SysSettingsNotifier();
			return new SysSettingsEngine(userConnection, rightsEngine, sysSettingsNotifier);
		}
	}
}
