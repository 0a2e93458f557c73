/*
 * Keeps derived process metadata in step with process schema changes by fanning each change out to
 * four synchronizers: sub-processes, start timers, start-timer schedules and schema elements. Each
 * synchronizer is either injected or created lazily on first use. InitializeSubscriptions wires
 * the handlers to a ProcessSchemaManager's events. SaveData can also be called directly for one
 * schema.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Core.DB;

	internal class ProcessManagerCompositeSynchronizer
	{

		#region Constructors : Internal

		/// <summary>
		/// Injected synchronizers replace the defaults. Any argument passed as null is later
		/// replaced by the lazily created default.
		/// </summary>
		internal ProcessManagerCompositeSynchronizer(UserConnection userConnection, IQueryExecutor queryExecutor,
				IProcessMetaDataSynchronizer subProcessSynchronizer,
				IProcessMetaDataSynchronizer startTimerSynchronizer,
				IProcessStartTimerMetaDataSynchronizer timerScheduleSynchronizer,
				IProcessMetaDataSynchronizer processSchemaElementSynchronizer)
				: this(userConnection, queryExecutor) {
			_subProcessInProcessSynchronizer = subProcessSynchronizer;
			_startTimerInprocessSynchronizer = startTimerSynchronizer;
			_startTimerScheduleSynchronizer = timerScheduleSynchronizer;
			_processSchemaElementSynchronizer = processSchemaElementSynchronizer;
		}

		internal ProcessManagerCompositeSynchronizer(UserConnection userConnection, IQueryExecutor queryExecutor) {
			_queryExecutor = queryExecutor;
			_userConnection = userConnection;
		}

		#endregion

		#region Properties : Internal

		/// <summary>
		/// The defaults are built from the query executor and cached on first access.
		/// </summary>
		internal IProcessMetaDataSynchronizer SubProcessInProcessSynchronizer {
			get {
				return _subProcessInProcessSynchronizer ??
					(_subProcessInProcessSynchronizer = new SubProcessInProcessMetaDataSynchronizer(_queryExecutor));
			}
		}

		internal IProcessMetaDataSynchronizer StartTimerInProcessSynchronizer {
			get {
				return _startTimerInprocessSynchronizer ??
					(_startTimerInprocessSynchronizer = new StartTimerInProcessMetaDataSynchronizer(_queryExecutor));
			}
		}

		internal IProcessMetaDataSynchronizer ProcessSchemaElementSynchronizer {
			get {
				return _processSchemaElementSynchronizer ??
					(_processSchemaElementSynchronizer = new ProcessSchemaElementSynchronizer(_queryExecutor));
			}
		}

		/// <summary>
		/// Unlike the other three defaults, the schedule synchronizer is built from the user
		/// connection.
		/// </summary>
		internal IProcessStartTimerMetaDataSynchronizer StartTimerScheduleSynchronizer {
			get {
				return _startTimerScheduleSynchronizer ??
					(_startTimerScheduleSynchronizer = new StartTimerScheduleSynchronizer(_userConnection));
			}
		}

		#endregion

		#region Methods : Private

		/// <summary>
		/// All four synchronizers receive the schema; only the schedule synchronizer also receives
		/// the active version item.
		/// </summary>
		private void OnSchemaInfoActualized(ProcessSchema instance, ISchemaManagerItem<ProcessSchema> item) {
			SubProcessInProcessSynchronizer.SaveData(instance);
			StartTimerInProcessSynchronizer.SaveData(instance);
			StartTimerScheduleSynchronizer.SaveData(item, instance);
			ProcessSchemaElementSynchronizer.SaveData(instance);
		}

		private void OnItemRemoving(ISchemaManagerItem<ProcessSchema> item) {
			if (item == null) {
				return;
			}
			// When the item holds no loaded instance, the schema is read from metadata by UId.
			// That lookup can return null.
			ProcessSchema instance = item.SafeInstance == null
				? ((ProcessSchemaManager)item.Manager).FindInstanceFromMetaData(item.UId) : item.Instance;
			// Runs before the instance check, so schedules are removed even when no schema
			// instance is found.
			StartTimerScheduleSynchronizer.RemoveData(item);
			if (instance != null) {
				SubProcessInProcessSynchronizer.RemoveData(instance);
				StartTimerInProcessSynchronizer.RemoveData(instance);
				ProcessSchemaElementSynchronizer.RemoveData(instance);
			}
		}

		private IProcessMetaDataSynchronizer _subProcessInProcessSynchronizer;
		private IProcessMetaDataSynchronizer _startTimerInprocessSynchronizer;
		private IProcessMetaDataSynchronizer _processSchemaElementSynchronizer;
		private IProcessStartTimerMetaDataSynchronizer _startTimerScheduleSynchronizer;
		private readonly IQueryExecutor _queryExecutor;
		private readonly UserConnection _userConnection;
		#endregion
		#region Methods : Public

		/// <summary>
		/// Each call adds another set of handlers. Calling it twice for one manager makes every
		/// event run its synchronizers twice.
		/// </summary>
		public void InitializeSubscriptions(ProcessSchemaManager processSchemaManager) {
			processSchemaManager.ProcessInfoActualized += (sender, args) => OnSchemaInfoActualized(args.Schema, (ISchemaManagerItem<ProcessSchema>)args.ActiveVersionItem);
			processSchemaManager.ItemRemoving += (sender, args) => OnItemRemoving((ISchemaManagerItem<ProcessSchema>)args.Item);
			// Enabling a process and changing its version refresh only the schedule, passing no
			// schema instance.
			processSchemaManager.ProcessEnabled += (sender, args) => StartTimerScheduleSynchronizer.SaveData(args.ActiveVersionItem, null);
			processSchemaManager.ProcessDisabled += (sender, args) => StartTimerScheduleSynchronizer.RemoveData(args.ActiveVersionItem);
			processSchemaManager.ProcessVersionChanged += (sender, args) => StartTimerScheduleSynchronizer.SaveData(args.ActiveVersionItem, null);
		}

		public void SaveData(ProcessSchema process) {
			SubProcessInProcessSynchronizer.SaveData(process);
			StartTimerInProcessSynchronizer.SaveData(process);
			ProcessSchemaElementSynchronizer.SaveData(process);
			// The `as` cast passes null when ManagerItem is not an
			// ISchemaManagerItem<ProcessSchema>. Here the schedule is saved last, while
			// OnSchemaInfoActualized saves it third.
			StartTimerScheduleSynchronizer.SaveData(process.ManagerItem as ISchemaManagerItem<ProcessSchema>, process);
		}

		#endregion
	}
}
