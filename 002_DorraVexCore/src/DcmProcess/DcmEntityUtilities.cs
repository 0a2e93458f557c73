/*
 * Checks entity saves against running DCM processes. It reports required elements of the stage
 * being left that are still unfinished when the stage moves forward, and it reports a new stage
 * the current user may not enter. Both checks go through ValidateDcmSchema: it resolves DCM
 * processes from the entity's listeners, keeps those for the entity's schema and runs the chosen
 * delegate, which appends validation messages to the entity. The result is whether the entity has
 * no error messages. Other members decide whether a column change concerns DCM, list enabled
 * schemas, and use extra data from DcmElementExtraDataBuilder to tell whether a process element is
 * a required DCM element.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Process;
	using global::Common.Logging;
	using DorraVex.Common;
	using System.Collections.ObjectModel;
	using System.Linq;
	#region Class: DcmEntityUtilities

	public sealed class DcmEntityUtilities : IDcmEntityUtilities
	{
		#region Class: RequiredElementsInfo

		/// <summary>
		/// Pairs the captions of required elements with running or failed instances with the
		/// required elements that have no instances at all in the process.
		/// </summary>
		private struct RequiredElementsInfo
		{
			public Collection<string> UncompletedElements { get; set; }
			public List<DcmSchemaElement> NotStartedElements { get; set; }
		}

		/// <summary>
		/// Represents the method to be called when validate need to occur.
		/// </summary>
		/// <param name="entity">Entity object.</param>
		/// <param name="process">Process object.</param>
		private delegate void ValidateDelegate(Entity entity, Process process);

		#endregion

		/// <summary>
		/// Guards lazy creation and replacement of the shared logger.
		/// </summary>
		private static readonly object _logLocker = new object();

		#region Fields: Private

		private readonly UserConnection _userConnection;


		#endregion

		#region Constructors: Public

		public DcmEntityUtilities(UserConnection userConnection) {
			_userConnection = userConnection;
		}
		#endregion

		#region Properties: Private

		private DcmSchemaManager DcmSchemaManager => _userConnection.DcmSchemaManager;

		private IInternalProcessEngine ProcessEngine => CommonProcessUtilities.GetInternalProcessEngine(
			_userConnection);

		#endregion

		#region Fields: Private

		private static ILog _log;

		/// <summary>
		/// None means the global feature setting decides; see UseStartDcmWithoutChangingStage.
		/// </summary>
		private Option<bool> _useStartDcmWithoutChangingStage = Option<bool>.None;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Double-checked initialisation: the unlocked read returns an existing logger, and the
		/// locked ?? creates one only if another thread has not already done so.
		/// </summary>
		internal static ILog Log {
			get {
				if (_log != null) {
					return _log;
				}
				lock (_logLocker) {
					_log = _log ?? LogManager.GetLogger(typeof(DcmEntityUtilities));
				}
				return _log;
			}
			set {
				lock (_logLocker) {
					_log = value;
				}
			}
		}
		internal bool UseStartDcmWithoutChangingStage {
			get {
				return _useStartDcmWithoutChangingStage.ValueOr(GlobalAppSettings.FeatureUseStartDcmWithoutChangingStage);
			}
			set {
				_useStartDcmWithoutChangingStage = Option<bool>.Some(value);
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Uses the stage column's old value, before the pending change, and matches it against
		/// StageRecordId. The result is null when no stage matches.
		/// </summary>
		private static DcmSchemaStage GetPreviousSchemaStage(DcmSchema dcmSchema, Entity entity) {
			EntitySchemaColumn stageColumn = entity.Schema.Columns.GetByUId(dcmSchema.StageColumnUId);
			var previousStageId = entity.GetTypedOldColumnValue<Guid>(stageColumn);
			var previousStage = dcmSchema.Stages.Find(stage => stage.StageRecordId == previousStageId);
			return previousStage;
		}

		/// <summary>
		/// Same lookup as GetPreviousSchemaStage, but using the column's current value.
		/// </summary>
		private static DcmSchemaStage GetNextSchemaStage(DcmSchema dcmSchema, Entity entity) {
			EntitySchemaColumn stageColumn = entity.Schema.Columns.GetByUId(dcmSchema.StageColumnUId);
			var nextStageId = entity.GetTypedColumnValue<Guid>(stageColumn);
			var nextStage = dcmSchema.Stages.Find(stage => stage.StageRecordId == nextStageId);
			return nextStage;
		}

		private static IEnumerable<DcmSchemaElement> GetRequiredElements(DcmSchemaStage stage) {
			return stage.Elements.Where(item => item.RequiredType == RequiredType.Required);
		}

		/// <summary>
		/// Returns true when any instance of the element is Running or Error. An element with no
		/// instances is not counted as uncompleted: it returns false and is recorded in
		/// notStartedElements instead, when that list is given.
		/// </summary>
		private static bool GetUncompletedElements(Process process, DcmSchemaElement element,
				List<DcmSchemaElement> notStartedElements) {
			Dictionary<Guid, Collection<ProcessFlowElement>> flowElements = process.FlowElements;
			if (!flowElements.ContainsKey(element.UId)) {
				notStartedElements?.Add(element);
				return false;
			}
			bool hasIncompleteInstances = flowElements[element.UId].Any(GetIsFlowElementNotCompleted);
			return hasIncompleteInstances;
		}

		private static bool GetIsFlowElementNotCompleted(ProcessFlowElement instance) {
			return instance.Status == ProcessStatus.Running || (instance.Status == ProcessStatus.Error);
		}

		private static IEnumerable<ProcessListener> GetDcmProcessListeners(
				IEnumerable<ProcessListener> listeners) {
			var dcmProcessListeners = listeners.Where(item => item.ManagerName == "DcmSchemaManager");
			return dcmProcessListeners;
		}

		/// <summary>
		/// Recurses through subprocesses, looking at the first running or failed instance of each
		/// element. A plain element adds its bare caption when it has a ShowExecutionPage property,
		/// otherwise "SchemaCaption.ElementCaption". Elements with no matching schema configuration
		/// add nothing.
		/// </summary>
		private static IEnumerable<string> GetSubProcessUncompletedElements(Process process) {
			var invalidElements = new Collection<string>();
			foreach (Guid elementUId in process.FlowElements.Keys) {
				var flowElement = process.FlowElements[elementUId].FirstOrDefault(GetIsFlowElementNotCompleted);
				if (flowElement == null) {
					continue;
				}
				if (!flowElement.IsProcess) {
					var schema = (BaseProcessSchema) process.Schema;
					var config = schema.BaseElements.FindByUId(flowElement.SchemaElementUId);
					if (config != null) {
						if (flowElement.HasProperty("ShowExecutionPage")) {
							invalidElements.Add(config.Caption);
						} else {
							invalidElements.Add(schema.Caption + "." + config.Caption);
						}
					}
					continue;
				}
				CollectionUtilities.AddRange(invalidElements, GetSubProcessUncompletedElements((Process) flowElement));
			}
			return invalidElements;
		}

		/// <summary>
		/// True only when moving to a later position in the stage list. For example, index 1 to 3
		/// is true, while 3 to 1 or 2 to 2 is false. An unmatched current stage gives IndexOf -1,
		/// so it is never treated as a change.
		/// </summary>
		private static bool GetIsStageChanged(DcmSchema dcmSchema, DcmSchemaStage previousStage,
				Entity entity) {
			DcmSchemaStage currentStage = GetNextSchemaStage(dcmSchema, entity);
			int currentStageIndex = dcmSchema.Stages.IndexOf(currentStage);
			int previousStageIndex = dcmSchema.Stages.IndexOf(previousStage);
			return currentStageIndex > previousStageIndex;
		}

		/// <summary>
		/// A message with the same text is added only once, so repeated validation does not
		/// duplicate it.
		/// </summary>
		private static void AddValidationMessage(Entity entity, Collection<string> invalidElements) {
			if (invalidElements.Any()) {
				var message = new EntityDcmRequiredElementValidationMessage {
					Elements = invalidElements
				};
				EntityValidationMessage findingMessage = entity.ValidationMessages.Find(
					m => m.Text == message.Text);
				if (findingMessage == null) {
					entity.ValidationMessages.Add(message);
				}
			}
		}

		/// <summary>
		/// The Where predicate fills notStartedElements as a side effect while ForEach enumerates.
		/// The last instance of each uncompleted element decides the outcome: a subprocess
		/// contributes its nested uncompleted captions, and any other element contributes its own
		/// caption.
		/// </summary>
		private static RequiredElementsInfo InternalGetRequiredUncompletedElements(DcmSchemaStage stage,
				Process process) {
			var invalidElementCaptions = new Collection<string>();
			IEnumerable<DcmSchemaElement> requiredElements = GetRequiredElements(stage);
			var notStartedElements = new List<DcmSchemaElement>();
			CollectionUtilities.ForEach(requiredElements
					.Where(element => GetUncompletedElements(process, element, notStartedElements)),
				element => {
					ProcessFlowElement flowElement = process.FlowElements[element.UId].Last();
					if (flowElement.IsProcess) {
						IEnumerable<string> invalidElements = GetSubProcessUncompletedElements(
							(Process) flowElement);
						CollectionUtilities.AddRange(invalidElementCaptions, invalidElements);
					} else {
						invalidElementCaptions.Add(element.Caption);
					}
				});
			return new RequiredElementsInfo {
				UncompletedElements = invalidElementCaptions,
				NotStartedElements = notStartedElements
			};
		}

		/// <summary>
		/// Not-started required elements only produce a log warning. The entity is used solely for
		/// the log text, so callers without an entity get the same result.
		/// </summary>
		private static Collection<string> GetInvalidElements(DcmSchemaStage previousStage,
				Process process, Entity entity = null) {
			RequiredElementsInfo info = InternalGetRequiredUncompletedElements(previousStage, process);
			if (info.NotStartedElements.Count > 0) {
				var notStartedElementsIds = string.Join(",", info.NotStartedElements.Select(e => e.ToString()));
				string entityMessage = entity != null ? $"during validation of {entity.GetDebugInfo()}" : string.Empty;
				string message = $"Instances of required elements [{notStartedElementsIds}] not found" +
					$" in process {$"[{process}] {entityMessage}"}";
				CommonProcessUtilities.ProcessLog.Warn(message);
			}
			return info.UncompletedElements;
		}

		/// <summary>
		/// The warning is always logged. When there is no entity, nothing else happens, and the
		/// localized message is added at most once per text.
		/// </summary>
		private static void AddNotAllowedStageValidationMessage(DcmSchemaStage stage, Entity entity,
				Process process) {
			var debugInfo = entity == null ? string.Empty : $"during validation of {entity.GetDebugInfo()}";
			var debugMessage = $"[{stage.Name}] not allowed for current user in process [{process.Name}] {debugInfo}";
			CommonProcessUtilities.ProcessLog.Warn(debugMessage);
			var text = new LocalizableString(
				"DorraVex.Core", "Entity.Exception.DcmStageNotAllowedForCurrentUser");
			var validationMessage = new EntityValidationMessage {
				Text = $"{text}"
			};
			if (entity == null) {
				return;
			}
			EntityValidationMessage findingMessage = entity.ValidationMessages.Find(
				m => m.Text == validationMessage.Text);
			if (findingMessage == null) {
				entity.ValidationMessages.Add(validationMessage);
			}
		}

		/// <summary>
		/// Skipped when the old stage value matches no stage, or when the entity moves into a final
		/// stage that is not successful. Uncompleted required elements of the previous stage are
		/// reported only when that stage has required elements and the move is forward.
		/// </summary>
		private static void ValidateDcmRequiredElement(Entity delegateEntity, Process process) {
			var dcmSchema = (DcmSchema) process.Schema;
			DcmSchemaStage previousStage = GetPreviousSchemaStage(dcmSchema, delegateEntity);
			if (previousStage == null) {
				return;
			}
			DcmSchemaStage currentStage = GetNextSchemaStage(dcmSchema, delegateEntity);
			if (dcmSchema.GetIsFinalStage(currentStage) && !currentStage.IsSuccessful) {
				return;
			}
			IEnumerable<DcmSchemaElement> requiredElements = GetRequiredElements(previousStage);
			bool checkNotChanged = requiredElements.Any() && GetIsStageChanged(dcmSchema, previousStage, delegateEntity);
			if (checkNotChanged) {
				Collection<string> invalidElements = GetInvalidElements(previousStage, process, delegateEntity);
				AddValidationMessage(delegateEntity, invalidElements);
			}
		}

		/// <summary>
		/// Items are dropped when they are null, when both their extra and user properties are
		/// empty, or when they are disabled or bound to another entity schema.
		/// </summary>
		private List<ISchemaManagerItem<DcmSchema>> GetItemsEnabledForEntity(Guid entitySchemaUId) {
			var items = new List<ISchemaManagerItem<DcmSchema>>();
			foreach (ISchemaManagerItem<DcmSchema> item in DcmSchemaManager.GetItems()) {
				if (item == null) {
					continue;
				}
				if (item.ExtraProperties.IsNullOrEmpty() && item.UserProperties.IsNullOrEmpty()) {
					continue;
				}
				if (!GetIsItemEnabledForEntity(item, entitySchemaUId)) {
					continue;
				}
				items.Add(item);
			}
			return items;
		}
		/// <summary>
		/// A DcmPermissions object is created through ClassFactory for this connection on each
		/// call. The stage passes only if its UId is among the stages allowed to the current user.
		/// </summary>
		private bool CheckStagePermissions(DcmSchema dcmSchema, Guid stageUId) {
			var constructorArgument = new ConstructorArgument("userConnection", _userConnection);
			var permissions = ClassFactory.Get<DcmPermissions>(constructorArgument);
			IEnumerable<Guid> allowedStages = permissions.GetAllowedStagesForCurrentUser(dcmSchema);
			return allowedStages.Any(uId => uId == stageUId);
		}

		/// <summary>
		/// An entity whose current stage value matches no stage is not checked.
		/// </summary>
		private void ValidateDcmStagePermissions(Entity delegateEntity, Process process) {
			var dcmSchema = (DcmSchema) process.Schema;
			DcmSchemaStage currentStage = GetNextSchemaStage(dcmSchema, delegateEntity);
			bool notAllowed = currentStage != null && !CheckStagePermissions(dcmSchema, currentStage.UId);
			if (notAllowed) {
				AddNotAllowedStageValidationMessage(currentStage, delegateEntity, process);
			}
		}

		/// <summary>
		/// Only listeners whose manager is "DcmSchemaManager" are used, and processes of other
		/// entity schemas are skipped. With the removal feature on, the UIds of the processes met
		/// so far are collected, and all of them are removed from the engine's current processes
		/// after each validated process. The return value reflects every error message on the
		/// entity, including earlier ones.
		/// </summary>
		private bool ValidateDcmSchema(Entity entity, IEnumerable<ProcessListener> processListeners,
				ValidateDelegate validateDelegate) {
			IEnumerable<ProcessListener> dcmProcessListeners = GetDcmProcessListeners(processListeners);
			HashSet<Guid> processesUIds = new HashSet<Guid>();
			foreach (ProcessListener processListener in dcmProcessListeners) {
				DcmSchema currentDcmSchema;
				// A listener whose process cannot be found is logged and skipped; an error of the engine's
				// lookup fails the validation.
				Process dcmProcess = ProcessEngine.FindDcmInstanceByElementUId(processListener.Id);
				if (dcmProcess == null) {
					Log.Error("Error validate dcm required element: " +
						string.Format("process by element UId \"{0}\" not found", processListener.Id));
					continue;
				}
				if (GlobalAppSettings.FeatureRemoveDcmFromActiveProcessDataStoreOnEntityValidate) {
					processesUIds.Add(dcmProcess.UId);
				}
				currentDcmSchema = (DcmSchema) dcmProcess.Schema;
				if (entity.Schema.UId != currentDcmSchema.EntitySchemaUId) {
					continue;
				}
				validateDelegate(entity, dcmProcess);
				if (GlobalAppSettings.FeatureRemoveDcmFromActiveProcessDataStoreOnEntityValidate) {
					foreach (Guid processesUId in processesUIds) {
						ProcessEngine.RemoveCurrentProcess(processesUId.ToString());
					}
				}
			}
			return !entity.ValidationMessages.HasErrors();
		}
		/// <summary>
		/// Filter columns count only when starting DCM without a stage change is enabled. The
		/// result is true if any changed column is one of the schema's filter columns.
		/// </summary>
		private bool GetIsContainFilterColumn(HashSet<Guid> changedColumnUIds, ISchemaManagerItem<DcmSchema> item) {
			if (!UseStartDcmWithoutChangingStage) {
				return false;
			}
			var filterColumnUIds = item.Instance.GetFilterColumnUIds(_userConnection);
			return filterColumnUIds.Any(changedColumnUIds.Contains);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Logs an error and returns false when the extra data or its parent element UId is
		/// missing. The schema comes from ParentSchemaUId, or from processSchemaUId when that key
		/// is absent. The result is true only when the element exists there and is marked Required.
		/// </summary>
		internal static bool GetIsRequiredDcmElement(UserConnection userConnection, Guid processElementId,
				Guid processSchemaUId, ProcessElementExtraData extraData) {
			if (extraData == null) {
				Log.ErrorFormat("Could not get extra data for the DCM element \"{0}\"", processElementId);
				return false;
			}
			var guid = DcmElementExtraDataBuilder.GetParentSchemaElementUId(extraData);
			if (guid.IsEmpty()) {
				Log.ErrorFormat("SchemaElementUId is empty for the DCM element \"{0}\"", processElementId);
				return false;
			}
			Guid parentSchemaUId = DcmElementExtraDataBuilder.GetParentSchemaUId(extraData,
				processSchemaUId);
			DcmSchema schema = userConnection.DcmSchemaManager.GetInstanceByUId(parentSchemaUId);
			var element = schema.BaseElements.FindByUId(guid) as DcmSchemaElement;
			return element != null && element.RequiredType == RequiredType.Required;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets all not completed required elements of the current process.
		/// </summary>
		/// <param name="stage">DCM schema stage.</param>
		/// <param name="process">BPM process.</param>
		/// <returns>Returns collection of not completed elements captions.</returns>
		public static Collection<string> GetRequiredUncompletedElements(DcmSchemaStage stage, Process process) {
			return GetInvalidElements(stage, process);
		}

		/// <summary>
		/// An item matches only when it is enabled and its entity schema UId equals the one given.
		/// </summary>
		public bool GetIsItemEnabledForEntity(ISchemaManagerItem<DcmSchema> item, Guid entitySchemaUId) {
			var enabled = ((IBaseProcessSchemaManagerItem) item).GetIsEnabled();
			Guid dcmEntitySchemaUId = item.GetPropertyValue<Guid>(instance => instance.EntitySchemaUId);
			return enabled && dcmEntitySchemaUId == entitySchemaUId;
		}

		/// <summary>
		/// Returns false for null or empty changes. Otherwise it returns true at the first enabled
		/// item whose stage column changed, or, with the feature on, one of whose filter columns
		/// changed. For example, a change to only a description column returns false unless that
		/// column is a filter column.
		/// </summary>
		public bool GetCanEntityUseDcm(Guid entitySchemaUId, IEnumerable<EntityColumnValue> changedColumns) {
			if (changedColumns == null) {
				return false;
			}
			var changedColumnIds = new HashSet<Guid>();
			foreach (EntityColumnValue columnInfo in changedColumns) {
				EntitySchemaColumn column = columnInfo.Column;
				changedColumnIds.Add(column.UId);
			}
			if (changedColumnIds.Count == 0) {
				return false;
			}
			foreach (ISchemaManagerItem<DcmSchema> item in GetItemsEnabledForEntity(entitySchemaUId)) {
				var stageColumnUId = item.GetPropertyValue<Guid>(instance => instance.StageColumnUId);
				if (changedColumnIds.Contains(stageColumnUId) || GetIsContainFilterColumn(changedColumnIds, item)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Yields lazily, so DcmSchemaManager is read as the caller enumerates, and only active
		/// versions are yielded.
		/// </summary>
		public IEnumerable<DcmSchema> FindEnabledDcmSchemas(Guid entitySchemaUId) {
			foreach (ISchemaManagerItem<DcmSchema> item in DcmSchemaManager.GetItems()) {
				if (DcmSchemaManager.GetIsActiveVersion(item) && GetIsItemEnabledForEntity(item, entitySchemaUId)) {
					yield return item.Instance;
				}
			}
		}

		/// <summary>
		/// The method group binds to the private static overload taking an Entity and a Process.
		/// </summary>
		public bool ValidateDcmRequiredElement(Entity entity, Collection<ProcessListener> processListeners) {
			return ValidateDcmSchema(entity, processListeners, ValidateDcmRequiredElement);
		}

		/// <summary>
		/// Binds to the private instance overload, which needs _userConnection for the permission
		/// lookup.
		/// </summary>
		public bool ValidateDcmStagePermissions(Entity entity, Collection<ProcessListener> processListeners) {
			return ValidateDcmSchema(entity, processListeners, ValidateDcmStagePermissions);
		}

		#endregion
	}

	#endregion
}
