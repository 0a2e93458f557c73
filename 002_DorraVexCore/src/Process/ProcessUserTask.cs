/*
 * Implements a process user task that decides whether the current user must act on it and, if so,
 * sends an execution message through the process engine's interaction manager. InteractWithUser
 * calls InternalInteractWithUser, which first applies GetIsUserInteractionRequired. It then opens
 * a page only if the current contact has no queued task and no page is already showing anywhere up
 * the owner chain. OpenExecutionPage builds the message from the waiting tasks of each owning
 * process, then this task, then captions. Completion and cancellation notify the interaction
 * manager, and property and temp-file access go through the owning process.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;


	#region Class: ProcessUserTask

	/// <summary>
	/// Basic process user task.
	/// </summary>
	/// <seealso cref="ProcessActivity" />
	/// <seealso cref="IHandler{ChangeTechnicalActivityValuesCommand}" />
	public class ProcessUserTask : ProcessActivity, IHandler<ChangeTechnicalActivityValuesCommand>
	{

		#region Constructors: Public

		/// <exclude />
		public ProcessUserTask(UserConnection userConnection) : base(userConnection) {}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Resolved again on every access from the internal process engine of the current user
		/// connection.
		/// </summary>
		private IProcessInteractionManager InteractionManager {
			get {
				return CommonProcessUtilities.GetInternalProcessEngine(UserConnection).InteractionManager;
			}
		}

		#endregion

		#region Properties: Public

		/// <exclude />
		public override string SchemaManagerName {
			get {
				return SchemaManager.Name;
			}
		}

		/// <exclude />
		public override ISchemaManager SchemaManager {
			get {
				return UserConnection.ProcessUserTaskSchemaManager;
			}
		}

		#endregion

		#region Events: Internal

		/// <exclude/>
		internal event Action<Entity> AfterActivitySave;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Returns only 0 or 1, because the loop breaks on the first match. A queued element is
		/// skipped unless it is stored in the DB, has a performer, and has a bool ShowExecutionPage
		/// property that is true. It then matches when its performer is empty, which counts for any
		/// user, or equals contactId.
		/// </summary>
		private static int GetQueueUserTaskCount(ProcessExecutingContext context, Process process,
				Guid contactId) {
			int queueUserTaskCount = 0;
			foreach (string queueElement in context.QueueTasks) {
				ProcessFlowElement flowElement = process.FindFlowElementByName(queueElement);
				Guid performer;
				if (!flowElement.SerializeToDB || !flowElement.TryGetPerformer(out performer)
						|| !(bool)ReflectionUtilities.GetPropertyValue(flowElement, "ShowExecutionPage")) {
					continue;
				}
				if (GuidUtilities.IsEmpty(performer) || performer == contactId) {
					queueUserTaskCount++;
					break;
				}
			}
			return queueUserTaskCount;
		}

		/// <summary>
		/// Walks from the given process up through Owner links. It returns true as soon as any
		/// level holds a waiting task whose page is already being shown.
		/// </summary>
		private static bool GetIsProcessHasPostedMessage(Process parentProcess) {
			for (; parentProcess != null; parentProcess = parentProcess.Owner) {
				if (GetHasWaitingUserTask(parentProcess.WaitingUserTasks)) {
					return true;
				}
			}
			return false;
		}

		private static bool GetHasWaitingUserTask(Collection<ProcessFlowElement> waitingUserTasks) {
			if (CollectionUtilities.IsNullOrEmpty(waitingUserTasks)) {
				return false;
			}
			foreach (ProcessActivity waitingUserTask in waitingUserTasks) {
				// A waiting task counts only when all three hold: it is running, it is flagged to
				// show a page, and its page has been shown.
				if (waitingUserTask.Status == ProcessStatus.Running
						&& (bool)ReflectionUtilities.GetPropertyValue(waitingUserTask, "ShowExecutionPage")
						&& waitingUserTask.IsShownExecutionPage) {
					return true;
				}
			}
			return false;
		}

		private void CallAfterActivitySave(Entity entity) {
			AfterActivitySave?.Invoke(entity);
		}

		private void NotifyElementCompleted() {
			InteractionManager.ProcessElementCompleted(this);
		}

		/// <summary>
		/// Walks the process and then each owner in turn, innermost first, appending every level's
		/// waiting tasks. It returns the list of the last level visited, the outermost owner, which
		/// may be null.
		/// </summary>
		private Collection<ProcessFlowElement> AppendWaitingUserTasksExecutionData(Process process,
				StringBuilder sb) {
			Process parentProcess = process;
			Collection<ProcessFlowElement> waitingUserTasks = null;
			while (parentProcess != null) {
				waitingUserTasks = parentProcess.WaitingUserTasks;
				FillExecutionData(sb, waitingUserTasks);
				parentProcess = parentProcess.Owner;
			}
			return waitingUserTasks;
		}

		/// <summary>
		/// Writes one `"&lt;UId&gt;":&lt;data&gt;, ` entry per waiting task. The
		/// "nextProcElUIdValue" placeholder is replaced by the UId of the following task in the
		/// list, or by this task's UId for the last one. For tasks A and B, A points to B and B
		/// points to this task, which OpenExecutionPage appends next.
		/// </summary>
		private void FillExecutionData(StringBuilder sb, Collection<ProcessFlowElement> waitingUserTasks) {
			if (CollectionUtilities.IsNullOrEmpty(waitingUserTasks)) {
				return;
			}
			for (int i = 0; i < waitingUserTasks.Count; i++) {
				var activity = (ProcessActivity)waitingUserTasks[i];
				string executionInteractionData = activity.GetInteractionData();
				if (ReflectionUtilities.TryGetPropertyValue(activity, "ShowExecutionPage",
						out object showExecutionPageValueParam) && (bool)showExecutionPageValueParam) {
					// Tasks that show an execution page are marked as shown here, which is one of
					// the conditions GetHasWaitingUserTask checks.
					activity.IsShownExecutionPage = true;
				}
				sb.Append($"\"{activity.UId}\":");
				int nextUserTaskIndex = i + 1;
				Guid nextUId = nextUserTaskIndex >= waitingUserTasks.Count
						? UId
						: waitingUserTasks[nextUserTaskIndex].UId;
				sb.Append(executionInteractionData.Replace("nextProcElUIdValue", nextUId.ToString()));
				// The trailing separator is needed because OpenExecutionPage always appends this
				// task's own entry afterwards.
				sb.Append(", ");
			}
		}

		/// <summary>
		/// The process caption falls back to the schema name, and the element caption falls back
		/// from the runtime caption to the element name. Both are JSON-serialized, so they arrive
		/// quoted and escaped. The leading comma separates them from the preceding entry.
		/// </summary>
		private void AppendElementCaption(StringBuilder sb, ProcessFlowElement flowElement) {
			var process = flowElement.Owner.Schema;
			string processCaption = process.Caption.Value;
			if (StringUtilities.IsNullOrEmpty(processCaption)) {
				processCaption = process.Name;
			}
			string elementCaption = (flowElement as ProcessUserTask)?.GetRuntimeCaption();
			elementCaption = StringUtilities.IsNullOrEmpty(elementCaption) ? flowElement.Name : elementCaption;
			elementCaption = Json.Serialize(elementCaption);
			processCaption = Json.Serialize(processCaption);
			sb.AppendFormat(",\"elementCaption\": {0},", elementCaption);
			sb.AppendFormat("\"processCaption\": {0}", processCaption);
		}

		private void PublishExecutionData(Guid rootProcessUId, string executionData) {
			SysUserInfo user = UserConnection.CurrentUser;
			InteractionManager.SendExecutionData(user.Id, rootProcessUId, executionData);
		}

		/// <summary>
		/// The resulting text has the shape {"processId": "&lt;root UId&gt;", &lt;waiting
		/// entries&gt;, "&lt;this UId&gt;":&lt;data&gt;,"elementCaption": ...,"processCaption":
		/// ...}. The root is the topmost parent process, and the message is published under that
		/// id.
		/// </summary>
		private void OpenExecutionPage() {
			var sb = new StringBuilder();
			Process process = Owner;
			process.SetIsNextInteractiveElementReady();
			Guid rootProcessUId = process.GetParentProcess().UId;
			sb.AppendFormat("{{\"processId\": \"{0}\",", rootProcessUId);
			Collection<ProcessFlowElement> waitingUserTasks = AppendWaitingUserTasksExecutionData(
				process, sb);
			sb.Append($"\"{UId}\":");
			// This task closes the chain, so its placeholder is replaced with an empty string
			// rather than with a following UId.
			string executionInteractionData = GetInteractionData().Replace("nextProcElUIdValue", string.Empty);
			sb.Append(executionInteractionData);
			// Captions describe the first waiting task of the outermost owner if there is one, and
			// this task otherwise.
			ProcessFlowElement processElement = waitingUserTasks?.Count > 0 ? waitingUserTasks[0] : this;
			AppendElementCaption(sb, processElement);
			sb.Append("}");
			IsShownExecutionPage = true;
			string executionData = sb.ToString();
			CommonProcessUtilities.ProcessLog.TraceFormat(
				"[{0}] Open user task [{1}] page with message {2}",
				process.Name, Name, executionData);
			PublishExecutionData(rootProcessUId, executionData);
		}

		/// <summary>
		/// Forced collection of execution data always wins. Otherwise the result is false when both
		/// flags are off or the owner process hides execution pages. Explicit assignment options
		/// then decide alone: true only for a User assignment to the current contact. Without them,
		/// a task with no model performer that is not stored in the DB gets false. Otherwise the
		/// result is true when the check is skipped, the performer is empty, or the performer is
		/// the current contact.
		/// </summary>
		private bool GetIsUserInteractionRequired(bool skipPerformerCheck, bool showExecutionPage) {
			if (InteractionManager.ForceCollectExecutionData) {
				return true;
			}
			if ((!showExecutionPage && !skipPerformerCheck) || !Owner.ShowExecutionPage) {
				return false;
			}
			SysUserInfo user = UserConnection.CurrentUser;
			if (PerformerAssignmentOptions != null) {
				return PerformerAssignmentOptions.AssignmentType == AssignmentType.User &&
					PerformerAssignmentOptions.PerformerId == user.ContactId;
			}
			if (!TryGetPerformer(out Guid modelPerformer) && !SerializeToDB) {
				return false;
			}
			return skipPerformerCheck || !modelPerformer.IsNotEmpty() || modelPerformer == user.ContactId;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc/>
		protected override void AfterInternalExecute() {
			base.AfterInternalExecute();
			// Process parameters are written only in flow-engine mode and only after a successful
			// execution.
			if (UseFlowEngineMode && ExecutionResult) {
				WriteProcessParameters();
			}
		}

		protected override void OnExecuted(ProcessActivityAfterEventArgs e) {
			// Only the Done or Cancelled statuses, and only when interaction was needed, notify
			// the manager; the base handler runs in every case.
			if (Status is ProcessStatus.Done or ProcessStatus.Cancelled) {
				if (NeedUserInteraction) {
					NotifyElementCompleted();
				}
			}
			base.OnExecuted(e);
		}

		protected override void OnCanceled() {
			// Cancellation notifies unconditionally and does not call the base implementation.
			NotifyElementCompleted();
		}

		/// <summary>
		/// Calls the <see cref="AfterActivitySave"/> event with the corresponding parameier
		/// for further processing in the event subscriber method.
		/// </summary>
		protected virtual void AfterActivitySaveScriptExecute(Entity activity) {
			UserConnection userConnection = Owner.UserConnection;
			// When the owner allows it, subscribers run inside a system security context that the
			// using block disposes, even if a subscriber throws.
			if (CommonProcessUtilities.GetCanUseSystemSecurityContext(Owner)) {
				using (userConnection.CreateSystemSecurityContext()) {
					CallAfterActivitySave(activity);
				}
			} else {
				CallAfterActivitySave(activity);
			}
		}

		/// <summary>
		/// Gets value of property <see cref="ProcessUserTask"/>.
		/// </summary>
		/// <typeparam name="T">Type of value of property <see cref="ProcessUserTask"/></typeparam>
		protected T Get<T>(string propertyPath) {
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyPath, "propertyPath");
			// The path is resolved against the owning process, not this task. The unboxing cast
			// throws if the stored value is not exactly of type T.
			return (T)ReflectionUtilities.GetPropertyValueByPath(Owner, propertyPath);
		}

		/// <summary>
		/// Sets value of property <see cref="ProcessUserTask"/>.
		/// </summary>
		/// <typeparam name="T">Type of value of property <see cref="ProcessUserTask"/></typeparam>
		protected void Set<T>(string propertyPath, T value) {
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyPath, "propertyPath");
			ReflectionUtilities.SetPropertyValue(Owner, propertyPath, value);
		}

		/// <summary>
		/// Processes the required user interactions.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <param name="skipPerformerCheck">Determines if the responsible person's check was omitted.</param>
		/// <param name="showExecutionPage">Determines that user interaction required.</param>
		protected virtual void InternalInteractWithUser(ProcessExecutingContext context, bool skipPerformerCheck,
				bool showExecutionPage) {
			if (!GetIsUserInteractionRequired(skipPerformerCheck, showExecutionPage)) {
				return;
			}
			// The page is opened only when no queued task already targets the current contact and
			// no page is already showing in the owner chain.
			if (GetQueueUserTaskCount(context, Owner, UserConnection.CurrentUser.ContactId) == 0 &&
					!GetIsProcessHasPostedMessage(Owner)) {
				OpenExecutionPage();
			}
		}

		/// <summary>
		/// Creates new temp file.
		/// </summary>
		/// <returns>Temp file.</returns>
		protected DorraVex.File.Abstractions.IFile CreateTempFile() {
			return Owner.CreateTempFile();
		}

		/// <summary>
		/// Gets temp file with identifier <param name="fileId"/>.
		/// </summary>
		/// <param name="fileId">File identifier.</param>
		/// <returns>Temp file.</returns>
		protected DorraVex.File.Abstractions.IFile GetTempFile(Guid fileId) {
			return Owner.GetTempFile(fileId);
		}

		#endregion

		#region Methods: Public

		/// <exclude />
		public override void WritePropertiesData(DataWriter writer, bool writeFlowElements = true) {
			// Only an instance of exactly ProcessUserTask wraps its properties in an object named
			// after the element; subclasses write them unwrapped.
			bool isGenericType = GetType() == typeof(ProcessUserTask);
			if (isGenericType) {
				writer.WriteStartObject(Name);
			}
			base.WritePropertiesData(writer, writeFlowElements);
			if (isGenericType) {
				writer.WriteFinishObject();
			}
		}

		/// <exclude/>
		public override string GetPropertiesData(bool writeFlowElements = true) {
			var sb = new StringBuilder();
			// Properties that hold default values are left out of the JSON.
			var settings = new JsonDataWriterSettings {
				WriteDefValues = false
			};
			using (var writer = new JsonDataWriter(settings, new System.IO.StringWriter(sb))) {
				WritePropertiesData(writer, writeFlowElements);
			}
			return sb.ToString();
		}

		/// <inheritdoc/>
		public object GetParameterValue(string parameterName) {
			// The parameter is looked up by name in the parameter metadata of this task's schema
			// element.
			var parameter = ((IProcessParametersMetaInfo)GetSchemaElement()).ForceGetParameters()
				.GetByName(parameterName);
			return GetParameterValue(parameter);
		}

		/// <inheritdoc/>
		public TValue GetParameterValue<TValue>(string name, TValue defValue) {
			object value = GetParameterValue(name);
			return CommonProcessUtilities.SafeCastProcessParameterValue(value, defValue);
		}

		/// <inheritdoc/>
		public virtual string GetRuntimeCaption() {
			// Returns the Recommendation property as a string when the task type has one. It
			// returns null when the property is absent or its value is null.
			return ReflectionUtilities.TryGetPropertyValue(this, "Recommendation", out object caption)
				? caption?.ToString()
				: null;
		}

		/// <exclude/>
		public void InteractWithUser(ProcessExecutingContext context, bool skipPerformerCheck,
				bool showExecutionPage) {
			InternalInteractWithUser(context, skipPerformerCheck, showExecutionPage);
		}

		/// <exclude/>
		void IHandler<ChangeTechnicalActivityValuesCommand>.Receive(ChangeTechnicalActivityValuesCommand
				command) {
			// Goes through the extension method, which resolves the activity handler from the
			// container on each call.
			this.SetTechnicalActivityValues(command);
		}

		#endregion

	}

	#endregion
}
