/*
 * Declares the process engine contract, its constants and several shared enums. ProcessEngine
 * takes a UserConnection in Initialize and exposes the process, DCM and entity schema managers.
 * Its members find, run, continue and complete processes and elements, and keep process property
 * data. They also manage listeners bound to entity records and schemas, and throw signals and
 * messages. ProcessEngineConstants supplies schema, setting and column names and a default loop
 * count. The enums cover source languages, localizable property actions and system setting rules.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Core.Process.Configuration;
	using DorraVex.Core.DcmProcess;

	/// <summary>
	/// Mixes internal and public constants; ActivitySchemaName is visible only inside this
	/// assembly. Const values are copied into calling assemblies at compile time, so changing a
	/// public one requires rebuilding its users.
	/// </summary>
	public static class ProcessEngineConstants
	{

		internal const string ActivitySchemaName = "Activity";

		/// <summary>
		/// DefMaxLoopCount is 100. The interface separately exposes MaxLoopCount, and
		/// MaxLoopCountSysSettingsCode names a setting code.
		/// </summary>
		public const int DefMaxLoopCount = 100;

		public const string SysEntityCommonPrcElSchemaName = "SysEntityCommonPrcEl";


		public const string MaxLoopCountSysSettingsCode = "MaxProcessLoopCount";


		/// <summary>
		/// The same column name is also exposed as the instance property
		/// ProcessListenersColumnName.
		/// </summary>
		public const string ProcessListenersColumnName = "ProcessListeners";
	}

	[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1302:InterfaceNamesMustBeginWithI",
		Justification = "Temporary solution.")]
	public interface ProcessEngine
	{

		UserConnection UserConnection { get; set; }


		ProcessSchemaManager ProcessSchemaManager { get; }


		DcmSchemaManager DcmSchemaManager { get; }


		EntitySchemaManager EntitySchemaManager { get; }


		int MaxLoopCount { get; }

		/// <summary>
		/// ProcessActivityStatus maps each ProcessStatus to a Guid, and SysEntityPrcStartEvents
		/// maps a Guid to a list of schema listeners.
		/// </summary>
		Dictionary<ProcessStatus, Guid> ProcessActivityStatus { get; }

		Dictionary<Guid, List<ProcessSchemaListener>> SysEntityPrcStartEvents { get; }

		IProcessExecutor ProcessExecutor { get; }

		string ProcessListenersColumnName { get; }


		/// <summary>
		/// Initialize takes a UserConnection, and the UserConnection property is also settable.
		/// </summary>
		void Initialize(UserConnection userConnection);

		void SetProcessPropertiesData(Process.Process process);

		void SetProcess(Process.Process process);


		/// <summary>
		/// Process lookups and removals take the process UId as a string, while element lookups use
		/// a Guid.
		/// </summary>
		bool RemoveCurrentProcess(string processUId);


		bool RemoveProcessPropertiesData(string processUId);

		void RemoveSubProcessPropertiesDataByOwnerProcessUId(string ownerProcessUId);

		void ThrowSignal(ProcessExecutingContext context, string signal);

		void ThrowMessage(string processUId, string message);


		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases. Use FindProcessByUId method instead")]
		bool TryGetSysProcessData(Guid sysProcessDataId, out SysProcessData sysProcessData);

		[Obsolete("7.18.4 | Method is not in use and will be removed in upcoming releases. Use FindProcessByUId method instead")]
		SysProcessData GetProcessFromDBByUId(Guid processUId);


		/// <summary>
		/// Find and Get each come with and without the findInDB flag.
		/// </summary>
		Process.Process FindProcessByUId(string processUId, bool findInDB);

		Process.Process FindProcessByUId(string processUId);

		Process.Process GetProcessByUId(string processUId, bool findInDB);

		Process.Process GetProcessByUId(string processUId);

		Dictionary<string, string> FindProcessPropertiesDataByUId(string processUId);


		/// <summary>
		/// Both AddProcessListener overloads default conditionData and changedColumns to null and
		/// the change type to Updated. One takes a record id and schema UId, the other an Entity.
		/// </summary>
		void AddProcessListener(Guid recordId, Guid entitySchemaUId, Guid processElementUId,
			string conditionData = null, string changedColumns = null, EntityChangeType entityChangeType = EntityChangeType.Updated);

		void AddProcessListener(Entity entity, Guid processElementUId, string conditionData = null,
			string changedColumns = null, EntityChangeType entityChangeType = EntityChangeType.Updated);

		/// <summary>
		/// RemoveProcessListener also defaults to Updated, with an optional nullable workspace id.
		/// </summary>
		void RemoveProcessListener(Guid entityId, Guid entitySchemaUId, Guid processElementUId,
			EntityChangeType entityChangeType = EntityChangeType.Updated, Guid? workspaceId = null);
		bool RemoveActivityProcessListener(Guid activityId, Guid processElUId, Guid activityStatusId);


		/// <summary>
		/// The execution methods take params object[], so callers may pass no arguments, and each
		/// returns a bool.
		/// </summary>
		bool CompleteExecuting(Guid processElementUId, params object[] parameters);

		bool ExecuteProcessElementByUId(Guid processElementUId, params object[] parameters);

		bool ExecuteProcessElement(ProcessActivity processElement, params object[] parameters);

		bool ExecuteProcessFlowElement(ProcessFlowElement processElement, params object[] parameters);

		/// <summary>
		/// TryGetSysProcessId follows the Try pattern with an out Guid.
		/// </summary>
		bool TryGetSysProcessId(Guid processElementUId, out Guid sysProcessId);

		ProcessActivity FindProcessElementByUId(Guid processElementUId);

		ProcessFlowElement FindProcessFlowElementByUId(Guid processElementUId);

		Process.Process FindProcessByProcessElementUId(Guid processElementUId);

		Process.Process GetProcessByElementUId(Guid elementUId);


		void LinkProcessToEntity(Process.Process process, Guid entitySchemaUId, Guid entityId);

		bool GetIsProcessLinkedToEntity(Process.Process process, Guid entitySchemaUId, Guid entityId);


		Collection<ProcessListener> GetProcessListeners(UserConnection userConnection,
			Entity entity, EntityChangeType changeType);

		/// <summary>
		/// This overload adds an explicit entity id and a checkIsColumnChanged flag.
		/// </summary>
		Collection<ProcessListener> GetProcessListeners(UserConnection userConnection,
			Entity entity, Guid entityId, EntityChangeType changeType,
			bool checkIsColumnChanged);

		Collection<ProcessSchemaListener> GetProcessSchemaListeners(Entity entity, EntityChangeType changeType);

		/// <summary>
		/// ContinueExecuting takes record listeners (ProcessListener), whereas RunProcesses takes
		/// schema listeners (ProcessSchemaListener).
		/// </summary>
		Collection<ProcessDescriptor> ContinueExecuting(UserConnection userConnection,
			Entity entity, Collection<ProcessListener> processListeners);

		Collection<ProcessDescriptor> RunProcesses(UserConnection userConnection, Entity entity,
			Collection<ProcessSchemaListener> listeners);

		void RunProcessByStartTimerEvent(Guid processSchemaId, Guid processSchemaElementUId);

		/// <summary>
		/// RunDcmProcess takes a primary column value and a DcmSchema. RunDcmProcesses takes an
		/// entity and a listener list and returns the processes.
		/// </summary>
		Process.Process RunDcmProcess(Guid entityPrimaryColumnValue, DcmSchema dcmSchema);

		void CancelNotEnabledDcmProcess(Guid entitySchemaUId, Guid entityId);

		Collection<Process.Process> RunDcmProcesses(Entity entity, IList<ProcessListener> listeners);


		void SynchronizeProcessNotification(IEntity activity, ProcessExecutingContext savingContext);
		
		void ActualizeProcessSchemaListeners(Entity entity, Collection<ProcessSchemaListener> listeners);

		BaseProcessSchemaElement GetSchemaElement(Guid processElementId);

		/// <summary>
		/// Unlike the bool overload of CompleteExecuting, this one takes a read-only parameter
		/// dictionary and returns a ProcessDescriptor.
		/// </summary>
		ProcessDescriptor CompleteExecuting(Guid processElementId,
			IReadOnlyDictionary<string, object> parameterValues,
			params object[] arguments);
	}

	/// <summary>
	/// Members have no explicit values, so CSharp is 0 and the default.
	/// </summary>
	public enum SourceCodeLanguage
	{
		CSharp,
		JavaScript
	}

	/// <summary>
	/// Contains localizable property action values which is using in schema property descriptors.
	/// </summary>
	internal enum SchemaLocalizablePropertyChangeAction
	{
		/// <summary>
		/// Change item
		/// </summary>
		Edit = 0,

		/// <summary>
		/// Delete item
		/// </summary>
		Delete = 1,

		/// <summary>
		/// Rename item
		/// </summary>
		Rename = 2
	}

	/// <summary>
	/// Contains type of system setting rules value.
	/// </summary>
	public enum SysSettingRuleType
	{
		/// <summary>
		/// Values start at 1, so default(SysSettingRuleType) is 0 and matches no named member. Code
		/// reading an unset value must handle 0.
		/// </summary>
		Int = 1,
		String = 2,
		Bool = 3,
		Lookup = 4
	}

	/// <summary>
	/// Contains operation type to update system setting rules.
	/// </summary>
	public enum SysSettingRuleOperation
	{
		/// <summary>
		/// Values also start at 1 here, leaving 0 unnamed.
		/// </summary>
		Min = 1,
		Max = 2,
		Const = 3
	}
}
