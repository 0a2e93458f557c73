/*
 * Builds runtime flow elements from process schema elements for the process that owns the factory.
 * Subclasses implement CreateProcessElement and use the protected helpers. The helpers take the
 * user connection from that process and copy per-element settings, such as logging and database
 * serialization, from the schema element onto the new instance. User tasks and nested processes
 * are resolved through the schema managers on that connection, and the helpers that set an owner
 * point it at the same process.
 */
using System.Linq.Expressions;
using DorraVex.Common;
using DorraVex.Common.Json;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Process
{
	#region Class: BaseProcessElementFactory

	internal abstract class BaseProcessElementFactory : IProcessElementFactory
	{
	#region Fields: Private

		/// <summary>
		/// The owning process is set once in the constructor, which rejects null, and it supplies
		/// the UserConnection for every created element.
		/// </summary>
		private readonly ProcessComponentSet _process;

	#endregion

	#region Methods: Public

		public abstract ProcessFlowElement CreateProcessElement(BaseProcessSchemaElement schemaElement);

	#endregion

	#region Constructors: Protected

		protected BaseProcessElementFactory(ProcessComponentSet process) {
			ValidateUtilities.CheckArgumentNull(process, "process");
			_process = process;
		}

	#endregion

	#region Properties: Protected

		protected ProcessComponentSet Process => _process;

		protected UserConnection UserConnection => _process.UserConnection;

	#endregion

	#region Methods: Protected

		protected ProcessFlowElement CreateStartSignalInstance() {
			var startSignalEvent = new ProcessStartSignalEvent(UserConnection);
			return startSignalEvent;
		}

		protected ProcessTerminateEvent CreateTerminateEventInstance() {
			return new ProcessTerminateEvent();
		}

		protected ProcessFlowElement CreateIntermediateCatchSignalInstance(ProcessSchemaIntermediateCatchSignalEvent schemaIntermediateCatchSignalEvent) {
			var constructorArgument = new ConstructorArgument("userConnection", UserConnection);
			var instance = ClassFactory.Get<ProcessIntermediateCatchSignalEvent>(constructorArgument);
			// This element is always stored in the database whatever the schema element says,
			// unlike elements set up by InitializeFlowNodeProperties.
			instance.SerializeToDB = true;
			instance.IsLogging = schemaIntermediateCatchSignalEvent.IsLogging;
			// What the element waits for comes from the schema element.
			instance.Message = schemaIntermediateCatchSignalEvent.Message;
			instance.WaitingRandomSignal = schemaIntermediateCatchSignalEvent.WaitingRandomSignal;
			instance.WaitingEntitySignal = schemaIntermediateCatchSignalEvent.WaitingEntitySignal;
			instance.EntitySignal = schemaIntermediateCatchSignalEvent.EntitySignal;
			instance.EntitySchemaUId = schemaIntermediateCatchSignalEvent.EntitySchemaUId;
			instance.HasEntityFilters = schemaIntermediateCatchSignalEvent.HasEntityFilters;
			instance.EntityFilters = schemaIntermediateCatchSignalEvent.EntityFilters;
			instance.HasEntityColumnChange = schemaIntermediateCatchSignalEvent.HasEntityColumnChange;
			// The changed-column list is kept as a JSON string, built with the shared process
			// serializer settings.
			instance.EntityChangedColumns = Json.SerializeObject(schemaIntermediateCatchSignalEvent.EntityChangedColumns,
				CommonProcessUtilities.JsonSerializerSettings);
			return instance;
		}

		protected ProcessFlowElement CreateIntermediateCatchMessageInstance(
				ProcessSchemaIntermediateCatchMessageEvent schemaIntermediateCatchMessageEvent) {
			// Serialized to the database like the signal event, so the engine's ThrowMessage finds it waiting.
			return new ProcessIntermediateCatchMessageEvent(UserConnection) {
				SerializeToDB = true,
				IsLogging = schemaIntermediateCatchMessageEvent.IsLogging,
				Message = schemaIntermediateCatchMessageEvent.Message
			};
		}

		/// <summary>
		/// The task is built one of two ways. With UseSchemaInstanceFromMetaData off, the full user
		/// task schema is loaded and creates the task. With it on, the manager item's instance
		/// factory creates the task, and IsInteractive is read from the item's metadata, with true
		/// passed as the default.
		/// </summary>
		protected ProcessUserTask CreateUserTaskInstance(ProcessSchemaUserTask schemaUserTask) {
			var userTaskSchemaManager = UserConnection.ProcessUserTaskSchemaManager;
			
			ProcessUserTask userTask;
			if (!userTaskSchemaManager.UseSchemaInstanceFromMetaData) {
				var userTaskSchema = userTaskSchemaManager.GetInstanceByUId(schemaUserTask.SchemaUId);
				userTask = userTaskSchema.CreateProcessUserTask(UserConnection);
				userTask.IsInteractive = userTaskSchema.IsInteractive;
			} else {
				var userTaskSchemaManagerItem = (ProcessUserTaskSchemaManagerItem)userTaskSchemaManager.GetItemByUId(schemaUserTask.SchemaUId);
				userTask = userTaskSchemaManagerItem.InstanceFactory.CreateUserTask(UserConnection);
				userTask.IsInteractive = userTaskSchemaManagerItem.GetPropertyValue((ProcessUserTaskSchema schema) => schema.IsInteractive, true);
			}
			// The task is bound to its schema element and to the owning process before the shared
			// flow node settings are copied.
			userTask.ElementSchema = schemaUserTask;
			userTask.Owner = Process;
			InitializeFlowNodeProperties(userTask, schemaUserTask);
			return userTask;
		}

		/// <summary>
		/// This resolves the active version of the referenced schema rather than the exact schema
		/// item stored on the element.
		/// </summary>
		protected Process CreateSubProcessInstance(ProcessSchemaSubProcess schemaSubProcess) {
			var schemaUId = schemaSubProcess.SchemaUId;
			
			var processSchemaManager = UserConnection.ProcessSchemaManager;
			var schemaItem = processSchemaManager.GetItemByUId(schemaUId);
			var schemaInstance = processSchemaManager.GetActiveVersionItem(schemaItem).Instance;
			return CreateSubProcess(schemaSubProcess, schemaInstance);
		}

		protected void InitializeFlowNodeProperties(ProcessFlowElement element, ProcessSchemaFlowNode schemaElement) {
			element.SerializeToDB = schemaElement.SerializeToDB;
			element.IsLogging = schemaElement.IsLogging;
		}

		protected void SubscribeAfterActivitySave(ProcessUserTask userTask, ProcessSchemaUserTask userTaskSchema) {
		
			if (userTaskSchema.AfterActivitySaveScript.IsNotNullOrEmpty()) {
				// The method name is computed when the event fires, from the schema element's
				// Name, and is passed with the saved entity to the owning process. Nothing is
				// subscribed when the script is null or empty.
				userTask.AfterActivitySave += entity => {
					var methodName = FlowSchemaGeneratorUtilities.GetScriptMethodName(userTaskSchema.Name);
					Process.OnAfterActivitySave(methodName, entity);
				};
			}
			
		}

		/// <summary>
		/// The owner and flow node settings are applied only when the schema is a ProcessSchema
		/// that cannot run on the flow engine. In that case schemaSubProcess must be a
		/// ProcessSchemaSubProcess, or the cast throws. Other subprocesses are returned as the
		/// schema created them.
		/// </summary>
		public virtual Process CreateSubProcess(BaseProcessSchemaElement schemaSubProcess, BaseProcessSchema baseProcessSchema) {
			var subProcess = baseProcessSchema.CreateProcess(UserConnection);
			if (baseProcessSchema is ProcessSchema processSchema && !CommonProcessUtilities.GetCanUseFlowEngine(processSchema)) {
				subProcess.Owner = Process;
				InitializeFlowNodeProperties(subProcess, (ProcessSchemaSubProcess)schemaSubProcess);
			}
			return subProcess;
		}

	#endregion

	}

	#endregion

}
