/*
 * Helpers used around process execution. They reject removing an entity that process listeners
 * depend on, set the resource culture from the current user, cancel the parents of listed child
 * processes and read the loop limit setting. ProcessActivityInstanceInfo pairs a process
 * descriptor with an optional activity.
 */
namespace DorraVex.Core
{
	#region Usages

	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Globalization;
	using Core.Entities;
	using Core.Configuration;
	using Core.DcmProcess;
	using Core.Process;
	using DorraVex.Common;

	#endregion

	#region Structs: ProcessActivityInstanceInfo

	internal struct ProcessActivityInstanceInfo
	{

		#region Properties: Public

		public ProcessDescriptor OwnerDescriptor { get; set; }

		public Option<ProcessActivity> Activity { get; set; }

		#endregion

	}

	#endregion

	#region Class: ProcessEngineUtilities

	public static class ProcessEngineUtilities
	{
		#region Methods: Internal

		/// <summary>
		/// Throws EntityUsedByProcessException when a listener blocks the entity. A null listener
		/// collection or a virtual schema skips the check, and an empty collection passes.
		/// </summary>
		internal static void CheckEntityUsedByProcess(Entity entity, Guid entityId,
				Collection<ProcessListener> processListeners) {
			if (processListeners == null) {
				return;
			}
			ValidateUtilities.CheckArgumentNull(entity, "entity");
			EntitySchema schema = entity.Schema;
			ValidateUtilities.CheckArgumentNull(schema, "entity.Schema");
			// Для временных объектов ограничения на удаление не применяется.
			if (schema.IsVirtual) {
				return;
			}
			// A listener from the process schema manager blocks at once, before any DCM lookup
			// runs.
			if (processListeners.Any(item => item.ManagerName == "ProcessSchemaManager")) {
				throw new EntityUsedByProcessException(processListeners);
			}
			foreach (ProcessListener listener in processListeners) {
				DcmSchema dcmSchema = entity.UserConnection.DcmSchemaManager.
					FindInstanceByUId(listener.ProcessSchemaUId);
				// Listeners whose schema UId doesn't resolve to a DCM schema don't block.
				if (dcmSchema == null) {
					continue;
				}
				// A DCM schema built on this entity's own schema doesn't block, but one bound to a
				// different entity schema does, and the exception carries the whole listener
				// collection.
				if (dcmSchema.EntitySchemaUId != entity.Schema.UId) {
					throw new EntityUsedByProcessException(processListeners);
				}
			}
		}

		/// <summary>
		/// Указывает текущую культуру пользователя.
		/// </summary>
		/// <param name="userConnection">Пользовательское соединение.</param>
		internal static void SpecifyCurrentCulture(UserConnection userConnection) {
			CultureInfo currentCulture = userConnection.CurrentUser.Culture;
			// A user without a culture leaves the shared resource culture as it was.
			if (currentCulture != null) {
				GeneralResourceStorage.CurrentCulture = currentCulture;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Отменяет выполнение родительского процесса для каждого найденного процесса-наследника.
		/// </summary>
		/// <param name="userConnection">Пользовательское соединение.</param>
		/// <param name="processListeners">Коллекция процессов-наследников.</param>
		public static void CancelParentProcess(UserConnection userConnection,
			Collection<ProcessListener> processListeners) {
			foreach (ProcessListener processListener in processListeners) {
				string processDataUId = processListener.SysProcessDataId.ToString();
				Process.Process childProcess = userConnection.ProcessEngine
					.FindProcessByUId(processDataUId, true);
				// Listeners whose child process isn't found are skipped; for each found child, the
				// parent process is cancelled.
				if (childProcess != null) {
					Process.Process ownerProcess = childProcess.GetParentProcess();
					ownerProcess.CancelExecution();
				}
			}
		}

		/// <summary>
		/// Возвращает установленное значение макс. кол-ва выполнения процесса.
		/// </summary>
		/// <param name="userConnection">Пользовательское соединение.</param>
		/// <returns>
		/// Установленное значение макс. кол-ва выполнения процесса или значение, установленное по умолчанию.
		/// </returns>
		public static int GetMaxLoopCount(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			// The default here is 100.
			return DorraVex.Core.Configuration.SysSettings.GetValue(userConnection, "MaxProcessLoopCount",
				100);
		}

		#endregion

    }

	#endregion

}
