/*
 * Runs a single activity inside a business process and tracks its state. ExecuteItem registers the
 * activity, runs InternalExecute through ExecuteElement in the performer's culture scope, updates
 * the status log and stored properties, and publishes a user notification when the activity waits
 * for a person. Complete, Cancel and the performer-change handler later finish, abort or reassign
 * the waiting activity. Complete and CancelExecuting calls that arrive while InternalExecute is
 * still running are put into _actionQueue, which ExecuteItem invokes once execution ends.
 * Parameter values are read and written through the owner's parameter reader and writer in
 * flow-engine mode, and as reflected properties otherwise.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Collections;
	using System.Collections.ObjectModel;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Common.Data;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Entities;

	public class ProcessActivity : ProcessFlowElement, IHandler<ChangeProcessElementPerformerCommand>
	{
		#region Constants: Private

		/// <summary>
		/// Key under which OwnerUId is written in WritePropertiesData; ApplyPropertiesDataValues
		/// also accepts the plain "OwnerUId" name when reading.
		/// </summary>
		private const string OwnerUIdPropertyName = "HL2";
		/// <summary>
		/// Key for the flag saying that a notification was already published. Restoring it keeps
		/// PublishNotification from publishing a second time after the state is read back.
		/// </summary>
		private const string IsRegisteredNotificationDataPropertyName = "HL5";

		/// <summary>
		/// Ключ для сериализации параметров назначения исполнителя по умолчанию.
		/// </summary>
		private const string PerformerAssignmentOptionsPropertyName = "HL6";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Set after a publish that succeeds. GetCanPublishNotification refuses while it is true,
		/// so each activity publishes at most once.
		/// </summary>
		private bool _isRegisteredElementNotificationData = false;
		private IProcessNotifier _processNotifier;
		private ProcessParametersDataWriterSettings _processParametersDataWriterSettings;

		/// <summary>
		/// Поставщик Сервисов, нужных для выполнения и отслеживания процесса.
		/// </summary>
		private IProcessServiceProvider _processServiceProvider;
		/// <summary>
		/// Built on first use by the provider's factory, which receives this activity.
		/// </summary>
		private IAssignmentOptionsInitializer _assignmentOptionsInitializer;
		/// <summary>
		/// Holds Complete and CancelExecuting calls that arrive while IsInternalExecuteState is
		/// true. ExecuteItem invokes the queue after execution finishes.
		/// </summary>
		private readonly ActionQueue<ProcessActivity> _actionQueue = new ActionQueue<ProcessActivity>(Log);
		private ProcessSchemaActivity _elementSchema;
		private IProcessParameterStore _processParameterStore;

		/// <summary>
		/// NeedUserInteraction is computed only once. This flag tells a value that has not been
		/// computed yet apart from a computed false.
		/// </summary>
		private bool _isNeedUserInteractionInitialized;
		private bool _needUserInteraction;

		#endregion

		#region Fields: Private

		/// <summary>
		/// Владелец. Процесс, содержащий кроме элементов данного типа другие.
		/// </summary>
		private Process _owner;

		private Guid _schemaUId;

		/// <summary>
		/// Lazy, so the owner's InstanceUId is read only when OwnerUId is first requested, not when
		/// the owner is assigned.
		/// </summary>
		private Lazy<string> _ownerUId;

		/// <summary>
		/// Only the Schema setter sets this flag. Until the setter is used, the Schema getter
		/// resolves the schema through GetSchema on each call.
		/// </summary>
		private bool _isSchemaInitialized = false;
		private Schema _schema;
		private bool _isStorageInitialized = false;
		private IResourceStorage _storage;
		/// <summary>
		/// None until a value is set explicitly. While it is None, UsePerformerCultureInUserTask
		/// falls back to the global application setting.
		/// </summary>
		private Option<bool> _usePerformerCultureInUserTask = Option<bool>.None;

		#endregion

		#region Constructors: Protected

		protected ProcessActivity()
		{
		}

		#endregion

		#region Constructors: Public

		public ProcessActivity(UserConnection userConnection) : base(userConnection)
		{
			UserConnection = userConnection;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// True only while ExecuteElement runs InternalExecute with
		/// FeatureUseProcessInvocationCalls on. During that time Complete and CancelExecuting defer
		/// themselves to _actionQueue.
		/// </summary>
		private bool IsInternalExecuteState { get; set; }

		/// <summary>
		/// An activity in Error can still be completed, but CanBeCanceled allows only a Running
		/// one.
		/// </summary>
		private protected virtual bool CanBeCompleted =>
			Status is ProcessStatus.Running or ProcessStatus.Error;

		private protected virtual bool CanBeCanceled => Status == ProcessStatus.Running;

		/// <summary>
		/// Устанавливает, что для передачи исполнителя и описания задачи используется культура исполнителя.
		/// </summary>
		internal bool UsePerformerCultureInUserTask {
			// An explicit value wins. Without one, the global setting is read on each access, so a
			// change to it takes effect at once.
			get => _usePerformerCultureInUserTask.ValueOr(GlobalAppSettings.UsePerformerCultureInUserTask);
			set => _usePerformerCultureInUserTask = Option.Some(value);
		}

		#endregion

		#region Properties: Protected

		protected virtual IProcessNotifier ProcessNotifier {
			get => _processNotifier ??=
				new ProcessNotifier(UserConnection);
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Resolution order: this activity's own settings, then the owner's settings, then a new
		/// settings object with WriteDefValues = true. Only that new object is cached here, so the
		/// owner's settings are asked again on each access.
		/// </summary>
		internal virtual ProcessParametersDataWriterSettings ProcessParametersDataWriterSettings =>
			_processParametersDataWriterSettings ?? Owner?.ProcessParametersDataWriterSettings ??
			(_processParametersDataWriterSettings = new ProcessParametersDataWriterSettings { WriteDefValues = true });

		/// <summary>
		/// Поставщик Сервисов, нужных для выполнения и отслеживания процесса.
		/// </summary>
		internal IProcessServiceProvider ProcessServiceProvider {
			// When no provider was injected, the shared instance from GetInstance is cached and
			// used.
			get => _processServiceProvider ??= Core.Process.ProcessServiceProvider.GetInstance();
			set => _processServiceProvider = value;
		}

		internal IAssignmentOptionsInitializer AssignmentOptionsInitializer {
			get =>
				_assignmentOptionsInitializer ??=
					ProcessServiceProvider.AssignmentOptionsInitializerFactory.Invoke(this);
			set =>
				_assignmentOptionsInitializer = value;
		}

		internal ProcessSchemaActivity ElementSchema {
			// Uses an as-cast, so a current schema element that is not a ProcessSchemaActivity
			// yields null. Null is not kept as a cached result, so the next access looks the
			// element up again.
			get => _elementSchema ??= GetCurrentSchemaElement() as ProcessSchemaActivity;
			set => _elementSchema = value;
		}

		internal bool? IsReExecution { get; set; }
		#endregion

		#region Properties: Protected Internal

		protected internal IProcessParameterStore ProcessParameterStore
		{
			// Defaults to the provider's InternalFlowEngineStateService unless a subclass sets a
			// store.
			get => _processParameterStore ??=
				ProcessServiceProvider.InternalFlowEngineStateService;
			protected set => _processParameterStore = value;
		}

		protected internal virtual bool NeedUserInteraction {
			get {
				if (!_isNeedUserInteractionInitialized) {
					// True only for an activity that is not a process and whose type exposes a
					// ShowExecutionPage property, checked by reflection. Only such activities
					// publish or cancel notifications.
					_needUserInteraction =
						!IsProcess && ReflectionUtilities.TryGetPropertyValue(this, "ShowExecutionPage", out _);
					_isNeedUserInteractionInitialized = true;
				}

				return _needUserInteraction;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// A null owner is ignored, so once set the owner cannot be cleared. Assigning an owner
		/// replaces any OwnerUId set earlier with a lazy read of that owner's InstanceUId.
		/// </summary>
		public override Process Owner {
			get => _owner;
			set {
				if (value == null) {
					return;
				}
				_owner = value;
				_ownerUId = new Lazy<string>(() => {
					return value.InstanceUId;
				});
			}
		}

		public override Guid SchemaUId {
			get => _schemaUId;
			// Changing the UId drops the cached schema and storage, so both are resolved again for
			// the new schema.
			set {
				_schemaUId = value;
				_isSchemaInitialized = false;
				_schema = null;
				_isStorageInitialized = false;
				_storage = null;
			}
		}

		public virtual ISchemaManager SchemaManager {
			get;
			private set;
		}

		/// <summary>
		/// Идентификатор бизнес-процесса. Для внутренних бизнес-процессов совпадает с идентификатором внешнего процесса.
		/// </summary>
		public virtual string OwnerUId {
			get {
				// With neither an owner nor an explicit value, OwnerUId is the empty string.
				if (_ownerUId == null) {
					_ownerUId = new Lazy<string>(() => {
						return string.Empty;
					});
				}

				return _ownerUId.Value;
			}
			// An explicit value stays in force until Owner is assigned again, which overrides it.
			set => _ownerUId = new Lazy<string>(() => {
				return value;
			});
		}

		public virtual UserConnection UserConnection { get; set; }

		public virtual string SchemaManagerName {
			get;
			set;
		}

		public virtual Schema Schema {
			get {
				if (_isSchemaInitialized) {
					return _schema;
				}
				// An empty SchemaUId gives null without calling GetSchema.
				_schema = SchemaUId.IsEmpty() ? null : GetSchema(SchemaUId);
				return _schema;
			}
			set {
				// The SchemaUId assignment clears the caches first; the given schema is then
				// stored and marked as resolved, so the getter returns it without calling
				// GetSchema.
				SchemaUId = (value == null ? Guid.Empty : value.UId);
				_schema = value;
				_isSchemaInitialized = true;
			}
		}

		public virtual IResourceStorage Storage {
			get {
				if (_isStorageInitialized) {
					return _storage;
				}
				// Storage is taken from Schema once and cached until SchemaUId changes or Storage
				// is set.
				_storage = Schema.Storage;
				_isStorageInitialized = true;
				return _storage;
			}
			set {
				_storage = value;
				_isStorageInitialized = true;
			}
		}

		public virtual bool IsShownExecutionPage {
			get;
			set;
		}

		public virtual ProcessLane ProcessLane {
			get;
			set;
		}

		private CompressionUtilities _compressor;

		public CompressionUtilities Compressor {
			get {
				return _compressor ??= new CompressionUtilities();
			}
		}

		/// <summary>
		/// Параметры назначения исполнителя по умолчанию.
		/// </summary>
		public PerformerAssignmentOptions PerformerAssignmentOptions { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Picks the schema that holds this activity's element. A normal owner supplies its
		/// BaseProcessSchema, while an embedded owner's schema is cast to ProcessBasedSchema and
		/// its EventsProcessSchema is used.
		/// </summary>
		private BaseProcessSchema GetBaseProcessSchema()
		{
			if (!Owner.IsEmbedded) {
				return Owner.BaseProcessSchema;
			}
			var processBasedSchema = (ProcessBasedSchema)Owner.Schema;
			return processBasedSchema.EventsProcessSchema;
		}

		/// <summary>
		/// Writes one value through a writer scoped to this element's parameters. The using block
		/// disposes the writer right after the single write.
		/// </summary>
		private void WriteParameterValue(IProcessParametersMetaInfo source, ProcessSchemaParameter parameter, object value, object defValue)
		{
			var parameters = source.ForceGetParameters();

			using (var dataWriter = Owner.CreateParametersDataWriter(SchemaElementUId, parameters)) {
				Type type = parameter.DataValueType.ValueType;
				dataWriter.WriteValue(parameter.Name, type, value, defValue);
			}
		}

		private object ReadParameterValue(ProcessSchemaParameter parameter)
		{
			// The map info holds only the parameter UId when the activity has no schema element
			// UId; otherwise it holds the element UId and then the parameter UId.
			ProcessParameterMapInfo mapInfo = SchemaElementUId.IsEmpty()
				? new ProcessParameterMapInfo(parameter.UId.ToString())
				: new ProcessParameterMapInfo(SchemaElementUId.ToString(), parameter.UId.ToString());
			bool isReexecution = GetIsReexecution();
			return Owner.ParameterValueProvider.GetParameterValue(mapInfo, isReexecution);
		}

		/// <summary>
		/// Walks up from the owner through every ancestor and marks each process that is not in
		/// flow-engine mode as unsaved. For example, an activity in a compiled subprocess of a
		/// compiled root process marks both as unsaved. Nothing happens when serializeToDB is
		/// false.
		/// </summary>
		private void ResetIsSavedPropertyForCompiledProcess(bool serializeToDB)
		{
			if (serializeToDB) {
				Process process = Owner;
				do {
					if (!process.UseFlowEngineMode) {
						process.IsSaved = false;
					}
					process = process.Owner;
				} while (process != null);
			}
		}

		private string GetSchemaElementCaption()
		{
			return (string)GetSchemaElement().Caption;
		}

		/// <summary>
		/// If reading the NotificationCaption parameter throws, the error is logged and the owner
		/// schema's caption is used instead.
		/// </summary>
		private string GetNotificationCaption()
		{
			try {
				return Owner.GetParameterValue<string>("NotificationCaption");
			} catch (Exception e) {
				Log.Error(e);
				return (string)Owner.Schema.Caption;
			}
		}

		/// <summary>
		/// Null when the performer-culture setting is off or no assignment options exist; the null
		/// is then passed to CreateCultureScope.
		/// </summary>
		private CultureInfo GetPerformerCultureInfo()
		{
			if (!UsePerformerCultureInUserTask) {
				return null;
			}

			return PerformerAssignmentOptions?.Culture;
		}

		/// <summary>
		/// Execution, completion, parameter initialization and interaction data all go through
		/// these wrappers, so resources resolve in the performer's culture while the scope is open.
		/// </summary>
		private T RunInCultureScope<T>(Func<T> action)
		{
			using (GeneralResourceStorage.CreateCultureScope(GetPerformerCultureInfo())) {
				return action.Invoke();
			}
		}

		private void RunInCultureScope(Action action)
		{
			using (GeneralResourceStorage.CreateCultureScope(GetPerformerCultureInfo())) {
				action.Invoke();
			}
		}

		/// <summary>
		/// Publishes only when process reminders are enabled and GetCanPublishNotification allows
		/// it. The flag is set after Publish returns, so a Publish that throws leaves it false.
		/// </summary>
		private void PublishNotification()
		{
			if (!GlobalAppSettings.UseProcessRemindings || !GetCanPublishNotification()) {
				return;
			}

			RunInCultureScope(() => {
				var elementNotification = GetNotificationData();
				if (GlobalAppSettings.FeatureUseProcessNotificationMetrics) {
					CommonProcessUtilities.ExecuteAndPublishDurationMetric(this,
						() => ProcessNotifier.Publish(elementNotification),
						"PublishNotification");
				} else {
					ProcessNotifier.Publish(elementNotification);
				}

				_isRegisteredElementNotificationData = true;
			});
		}

		private bool GetCanPublishNotification()
		{
			return NeedUserInteraction && Status == ProcessStatus.Running &&
				IsStateRegistered && !_isRegisteredElementNotificationData;
		}

		/// <summary>
		/// The notification is cancelled by UId, the same value GetElementNotificationData uses as
		/// the notification Id.
		/// </summary>
		private void CancelNotification()
		{
			if (GlobalAppSettings.UseProcessRemindings && NeedUserInteraction) {
				ProcessNotifier.Cancel(UId);
			}
		}

		private void ApplyParameterValues(Dictionary<ProcessSchemaParameter, object> parameterValueMap)
		{
			// An empty map returns before any writer is created. Otherwise one writer, scoped to
			// all keys, writes every value with a null default.
			if (parameterValueMap.Count == 0) {
				return;
			}

			using (IDataWriter dataWriter = Owner.CreateParametersDataWriter(SchemaElementUId, parameterValueMap.Keys)) {
				foreach (var keyValuePair in parameterValueMap) {
					ProcessSchemaParameter parameter = keyValuePair.Key;
					Type type = parameter.DataValueType.ValueType;
					dataWriter.WriteValue(parameter.Name, type, keyValuePair.Value, null);
				}
			}
		}

		#endregion

		#region Methods: ChangeNotification

		private Guid GetPerformer()
		{
			// Falls back to the current user's contact when no performer is found or the one found
			// is empty.
			if (!TryGetPerformer(out var performerId) || performerId.IsEmpty()) {
				performerId = UserConnection.CurrentUser.ContactId;
			}
			return performerId;
		}

		/// <summary>
		/// Copies all three performer fields and needs PerformerAssignmentOptions to be non-null.
		/// </summary>
		private void FillNotificationPerformer(ProcessElementNotification notificationData)
		{
			notificationData.ContactId = PerformerAssignmentOptions.PerformerId;
			notificationData.GroupId = PerformerAssignmentOptions.GroupId;
			notificationData.GroupType = PerformerAssignmentOptions.GroupType;
		}

		private void FillNotificationPerformer(
			ProcessElementNotification notificationData, ChangeProcessElementPerformerCommand message)
		{
			// Without assignment options, only ContactId is filled, using GetPerformer.
			if (PerformerAssignmentOptions == null) {
				notificationData.ContactId = GetPerformer();
				return;
			}

			// A null message means a full fill; GetElementNotificationData uses this path.
			if (message == null) {
				FillNotificationPerformer(notificationData);
				return;
			}

			// With a message, only the parts it changed are copied. For example, a message
			// carrying only AdminRoleId fills GroupId and GroupType but leaves ContactId unset.
			if (message.ContactId.HasValue) {
				notificationData.ContactId = PerformerAssignmentOptions.PerformerId;
			}
			if (message.AdminRoleId.HasValue) {
				notificationData.GroupId = PerformerAssignmentOptions.GroupId;
				notificationData.GroupType = PerformerAssignmentOptions.GroupType;
			}
		}

		private ProcessElementNotification GetElementNotificationData()
		{
			var process = Owner;
			string caption = GetNotificationCaption();
			var schema = process.Schema;
			// StartDate is taken in the current user's time zone through GetCurrentDateTime.
			var startDate = UserConnection.CurrentUser.GetCurrentDateTime();
			string title = GetSchemaElementCaption();

			var notificationData = new ProcessElementNotification {
				Id = UId,
				Title = title,
				Subject = caption,
				StartDate = startDate,
				SysProcessDataId = process.UId,
				ManagerName = process.SchemaManagerName,
				ProcessSchemaUId = schema.UId,
				ElementSchemaUId = SchemaUId,
			};

			FillNotificationPerformer(notificationData, null);

			// The extra-data builder runs last, so it receives the notification with the performer
			// already filled.
			Owner.ElementExtraDataBuilder.Build(notificationData, this);

			return notificationData;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Reports the activity as executed with Result = true and hands control back to the
		/// owner's queue. If the owner is still unsaved afterwards, its properties are written.
		/// </summary>
		private void ContinueProcessExecution()
		{
			var context = Owner.InternalContext;
			ProcessActivityAfterEventArgs e = new ProcessActivityAfterEventArgs {
				Result = true,
				Context = context,
				FlowContextId = FlowContext?.Id ?? Guid.Empty
			};
			context.SenderName = Name;
			context.Process = Owner;
			// OnExecuted does not raise the base handlers while Status is still Running;
			// NeedBreakProcessExecuting decides this.
			OnExecuted(e);
			// When ObsoleteCheckExecutedByService returns true, the owner's queue is not processed
			// here.
			if (this.ObsoleteCheckExecutedByService()) {
				return;
			}
			Owner.ProcessQueue(e.Context);

			if (!Owner.IsSaved) {
				Owner.WritePropertiesData();
			}
		}

		private protected override bool HandleExecutionError(ProcessExecutingContext context, Exception exception)
		{
			// An iteration-limit exception in an embedded owner returns false at once, without
			// logging and without changing any status.
			if (Owner != null && Owner.IsEmbedded && exception is ProcessElementExceedIterationsLimitException) {
				return false;
			}
			Log.Error($"Error during executing activity \"{this}\" in process \"{Owner}\"", exception);
			string error = exception.ToString();
			Status = ProcessStatus.Error;
			UpdateOwnerStatus(context.UserConnection, Owner, ProcessStatus.Error, error);
			UpdateStatusInLog(context.UserConnection, ProcessStatus.Error, error);
			WritePropertiesData();
			// Returns true for a missing or non-embedded owner, and false for an embedded one.
			return Owner?.IsEmbedded != true;
		}

		private protected override bool ExecuteItem(ProcessExecutingContext context)
		{
			GenerateUIdBeforeExecute();
			// An activity that is already Running is being resumed and was registered before, so
			// no new DB registration is made.
			bool preventNewLog = Status == ProcessStatus.Running;
			// An Error status is kept rather than replaced with Running.
			if (Status != ProcessStatus.Error) {
				Status = ProcessStatus.Running;
			}

			if (!preventNewLog) {
				RegisterInDB(context.UserConnection, Status);
			}

			// A false result means the activity waits, for example for a user. It is then logged
			// as Running, and a non-embedded owner is marked unsaved and adds this activity to its
			// waiting user tasks.
			bool result = ExecuteElement(context);
			if (!IsProcess) {
				var process = Owner;
				if (Status == ProcessStatus.Error) {
					// An owner put into Error by this activity earlier is set back to Running
					// before the new status is logged.
					UpdateOwnerStatus(context.UserConnection, process, ProcessStatus.Running);
				}

				var newStatus = ProcessStatus.Done;
				if (!result) {
					newStatus = ProcessStatus.Running;
					if (process != null && !process.IsEmbedded) {
						ResetIsSavedPropertyForCompiledProcess(SerializeToDB);
						process.FillWaitingUserTaskCollection(this);
					}
				}

				UpdateStatusInLog(context.UserConnection, newStatus);
			}

			IsExecuted = true;
			// AfterInternalExecute publishes the notification, and it runs only after IsExecuted
			// and the status log are set. This matches the Running and IsStateRegistered checks in
			// GetCanPublishNotification.
			AfterInternalExecute();
			WritePropertiesDataToDB(context.UserConnection);

			// Invokes the calls deferred while InternalExecute ran, passing the condition that the
			// activity is neither Done nor Cancelled.
			_actionQueue.Invoke(this,
				processActivity => processActivity.Status != ProcessStatus.Done &&
					processActivity.Status != ProcessStatus.Cancelled);

			return result;
		}

		private protected virtual void GenerateUIdBeforeExecute()
		{
			// A new UId is generated only for a fresh, logged activity that is not serialized to
			// DB and not in Error. Otherwise the UId is kept so existing log and stored data still
			// match it.
			if (!IsExecuted && IsLogging && !SerializeToDB && Status != ProcessStatus.Error) {
				UId = Guid.NewGuid();
			}
		}

		private protected virtual void EnsurePerformerIsNotEmpty()
		{
			// The performer is looked up in this order: the assignment options, then the performer
			// parameter, and as a last resort the current user's contact is assigned through the
			// initializer.
			if (PerformerAssignmentOptions != null && PerformerAssignmentOptions.PerformerId.IsNotEmpty()) {
				return;
			}
			if (TryGetPerformer(out var performerId) && performerId.IsNotEmpty()) {
				return;
			}

			AssignmentOptionsInitializer.Init(new ChangeProcessElementPerformerCommand {
				ContactId = UserConnection.CurrentUser.ContactId
			});
		}

		protected override void OnExecuted(ProcessActivityAfterEventArgs e)
		{
			// A Running activity is still waiting, so the executed event is not raised for it.
			if (NeedBreakProcessExecuting(e)) {
				return;
			}

			base.OnExecuted(e);
		}

		protected override void ApplyPropertiesDataValues(DataReader reader)
		{
			base.ApplyPropertiesDataValues(reader);
			string name = reader.CurrentName;
			// Called once per property name read. Status comes either from the "HL1" enum form or
			// from the StatusParameterName int form.
			switch (name) {
				case "HL1": {
					Status = reader.GetEnumValue<ProcessStatus>();
					break;
				}
				case StatusParameterName: {
					Status = (ProcessStatus)reader.GetValue<int>();
					break;
				}
				case OwnerUIdPropertyName:
				case "OwnerUId": {
					OwnerUId = reader.GetStringValue();
					break;
				}
				case "HL3": {
					IsStateRegistered = reader.GetBoolValue();
					break;
				}
				case IsRegisteredNotificationDataPropertyName: {
					_isRegisteredElementNotificationData = reader.GetBoolValue();
					break;
				}
				case PerformerAssignmentOptionsPropertyName:
					PerformerAssignmentOptions = Core.Process.PerformerAssignmentOptions.ReadPropertiesData(reader);
					break;
			}
		}

		protected virtual bool NeedBreakProcessExecuting(ProcessActivityAfterEventArgs e)
		{
			return Status == ProcessStatus.Running;
		}

		/// <summary>
		/// Проверяет, задано ли значение параметра элемента через сопоставление.
		/// </summary>
		/// <param name="parameterName">Имя параметра элемента.</param>
		protected virtual bool HasMapping(string parameterName)
		{
			// A process run by no other process is no element of a schema whose parameters it could map.
			if (Owner == null) {
				return false;
			}
			// The element is looked up by SchemaElementUId in the base schema that
			// GetBaseProcessSchema picks.
			IProcessParametersMetaInfo element = (IProcessParametersMetaInfo)GetBaseProcessSchema()
				.BaseElements.GetByUId(SchemaElementUId);
			ProcessSchemaParameter parameter = element.ForceGetParameters().FindByName(parameterName);
			// A parameter name that is not found gives false, and so does any parameter whose
			// source is not Mapping.
			return parameter != null && parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Mapping;
		}

		/// <summary>
		/// Возвращает схему по идентификатору.
		/// </summary>
		protected virtual Schema GetSchema(Guid schemaUId)
		{
			return (Schema)SchemaManager.GetInstanceByUId(schemaUId);
		}

		/// <summary>
		/// Overrides that do not call the base skip notification publishing.
		/// </summary>
		protected virtual void AfterInternalExecute()
		{
			PublishNotification();
		}

		protected virtual void WriteProcessParameters()
		{
			Owner.WriteElementParameters(this);
		}

		/// <summary>
		/// Выполняет поиск элемента схемы процесса.
		/// </summary>
		/// <param name="schemaElementUId">Идентификатор элемента</param>
		/// <returns>Элемент схемы</returns>
		protected BaseProcessSchemaElement FindSchemaElement(Guid schemaElementUId) {
			return Owner.BaseProcessSchema.BaseElements.FindByUId(schemaElementUId);
		}

		protected virtual T ReadSerializableObject<T>(DataReader reader)
			where T : class, ISerializableObject
		{
			// Only flow-engine mode with a parameters reader reads a typed value; all other cases
			// read the serialized object form. WriteSerializableObject mirrors this choice.
			if (!UseFlowEngineMode || !(reader is IProcessParametersDataReader)) {
				return (T)reader.ReadSerializableObjectValue();
			}

			return reader.GetValue<T>();
		}

		protected virtual void WriteSerializableObject<T>(DataWriter writer, string propertyName, T value)
			where T : class, ISerializableObject
		{
			// The flow-engine instance writer gets null values as well. The other path writes
			// nothing for null, so the property is simply absent.
			if (UseFlowEngineMode && writer is ProcessInstanceParametersDataWriter) {
				writer.WriteValue(propertyName, typeof(T), value, null);
				return;
			}

			if (value != null) {
				writer.WriteSerializableObjectValue(propertyName, value);
			}
		}

		protected virtual void OnCanceled()
		{
		}

		/// <summary>
		/// The operation name defaults to the caller's member name, for example "Complete". Returns
		/// the plain performance logger, or wraps it in ProcessPerformanceLogger when element
		/// metrics are enabled; disposing the result ends the measurement.
		/// </summary>
		protected IDisposable MeasureDuration([CallerMemberName]string operationName = null) {
			string logCode = CommonProcessUtilities.GetPerformanceLogCode(this);
			bool shouldPublishElementMetric = CommonProcessUtilities.GetShouldPublishElementMetric(this);
			var logger = PerformanceLogger.Start(logCode, () => new { Id = UId, Operation = operationName });
			if (!shouldPublishElementMetric) {
				return logger;
			}

			var metricsPublisher = new ProcessPerformanceLogger(logger, operationName, this);
			return metricsPublisher;
		}

		#endregion

		#region Methods: Internal

		internal override void UpdateStatusInLog(UserConnection userConnection, ProcessStatus newStatus, string error = null)
		{
			// A top-level process has no owner and skips the log update.
			if (IsProcess && Owner == null) {
				return;
			}
			base.UpdateStatusInLog(userConnection, newStatus, error);
		}

		internal override string GetInteractionData()
		{
			// Builds the interaction data inside the performer's culture scope.
			return RunInCultureScope(GetExecutionData);
		}

		internal override void InitializeParameters(DataReader dataReader)
		{
			RunInCultureScope(() => base.InitializeParameters(dataReader));
		}

		internal virtual bool ShouldTraceOnExecuted(bool result)
		{
			// By default the executed trace is written only on success; overrides can change this.
			return result;
		}

		internal virtual void SetParameterValue(
			IProcessParametersMetaInfo source, ProcessSchemaParameter parameter, object value, object defValue)
		{
			// Dynamic parameters in flow-engine mode go through the owner's data writer; all other
			// parameters are set as properties by name through reflection.
			if (UseFlowEngineMode && parameter.IsDynamic) {
				WriteParameterValue(source, parameter, value, defValue);
			} else {
				this.SetPropertyValue(parameter.Name, value);
			}
		}

		internal virtual bool ExecuteElement(ProcessExecutingContext context)
		{
			bool result;
			using (MeasureDuration()){
				this.Owner?.ParametersTracer.TraceExecuting(this);
				try {
					// The flag is reset in the finally block so that an exception does not leave
					// Complete and CancelExecuting deferring indefinitely.
					IsInternalExecuteState = GlobalAppSettings.FeatureUseProcessInvocationCalls;
					result = RunInCultureScope(() => InternalExecute(context));
				} finally {
					IsInternalExecuteState = false;
				}

				if (ShouldTraceOnExecuted(result)) {
					Owner?.ParametersTracer.TraceExecuted(this);
				}
			}
			ExecutionResult = result;
			return result;
		}

		/// <summary>
		/// Splits named values between the flow-engine writer and reflected properties. A null
		/// dictionary does nothing.
		/// </summary>
		internal void ApplyParameterValues(IReadOnlyDictionary<string, object> parameterValues)
		{
			if (parameterValues == null) {
				return;
			}

			Schema schema = Owner.Schema;
			bool useFlowEngineMode = UseFlowEngineMode;
			var flowEngineParameterValues = new Dictionary<ProcessSchemaParameter, object>();
			var parameters = ((IProcessParametersMetaInfo)GetSchemaElement()).ForceGetParameters();
			foreach (KeyValuePair<string, object> parameterValue in parameterValues) {
				ProcessSchemaParameter parameter = parameters.GetByName(parameterValue.Key);
				// In flow-engine mode, parameters created in the owner's own schema or by the element
				// itself go through the parameter store. Inherited ones are set as properties.
				if (useFlowEngineMode && (parameter.CreatedInSchemaUId == schema.UId
						|| parameter.CreatedInSchemaUId == SchemaElementUId)) {
					flowEngineParameterValues[parameter] = parameterValue.Value;
				} else {
					this.SetPropertyValue(parameterValue.Key, parameterValue.Value);
				}
			}

			// All flow-engine values are written in one batch, through a single writer, after the
			// loop.
			ApplyParameterValues(flowEngineParameterValues);
		}

		internal bool Complete(params object[] parameters)
		{
			// Inside execution, completion is queued and true is returned at once, before the
			// activity is actually completed.
			if (IsInternalExecuteState && !IsProcess) {
				_actionQueue.Enqueue((ProcessActivity element) => {
					element.Complete(parameters);
				});
				return true;
			}

			if (!CanBeCompleted) {
				Log.WarnFormat("Element {0} of process {1} not completed: inappropriate status {2}",
					UId, Owner?.UId, Status);
				return false;
			}

			using (MeasureDuration()) {
				bool result = RunInCultureScope(() => CompleteExecuting(parameters));
				// With the performer-culture setting on, CompleteExecuting skips
				// ContinueProcessExecution. It runs here instead, after the culture scope has
				// closed, so the process continues outside the performer's culture.
				if (result && UsePerformerCultureInUserTask) {
					ContinueProcessExecution();
				}

				return result;
			}
		}

		/// <summary>
		/// Only a Running activity is cancelled. Status becomes Cancelled before CancelExecuting,
		/// so even a deferred cancel already shows the new status.
		/// </summary>
		internal void Cancel() {
			if (!CanBeCanceled) {
				return;
			}
			Status = ProcessStatus.Cancelled;
			CancelExecuting();
		}

		internal virtual void InitializePerformerAssignment()
		{
			// Skipped while state is being restored, and when options already exist.
			if (!IsRestoringState && PerformerAssignmentOptions == null) {
				AssignmentOptionsInitializer.Init();
			}
		}

		internal virtual TValue ReadParameterValue<TValue>(Guid parameterUId)
		{
			ProcessSchemaParameter parameter = ElementSchema.Parameters.GetByUId(parameterUId);
			// A value that is not a TValue, including null, yields default; for Guid that is
			// Guid.Empty.
			if (GetParameterValue(parameter) is TValue value) {
				return value;
			} else {
				return default;
			}
		}

		internal virtual void WriteParameterValue<TValue>(Guid parameterUId, TValue value)
		{
			ProcessSchemaParameter parameter = ElementSchema.Parameters.GetByUId(parameterUId);
			SetParameterValue(ElementSchema, parameter, value, default(TValue));
		}

		internal bool TryGetPerformerParameterUId(out Guid performerParameterUId)
		{
			// The parameter UId from the activity schema's assignment options takes precedence
			// over the schema's PerformerParameter. The result is false only when neither one
			// gives a non-empty UId.
			performerParameterUId = ElementSchema.PerformerAssignmentOptions?.PerformerParameterUId ?? Guid.Empty;
			if (performerParameterUId.IsNotEmpty()) {
				return true;
			}

			ProcessSchemaParameter performerParameter = ElementSchema.PerformerParameter;
			if (performerParameter != null) {
				performerParameterUId = performerParameter.UId;
			}
			return performerParameterUId.IsNotEmpty();
		}

		/// <summary>
		/// Возвращает <see cref="PerformerAssignmentOptions"/> без выполнения инициализации назначения исполнителя.
		/// </summary>
		internal PerformerAssignmentOptions GetAssignmentOptions()
		{
			// The fallback object is not stored, so the initialization state of the activity does
			// not change.
			return PerformerAssignmentOptions ?? new PerformerAssignmentOptions {
				AssignmentType = AssignmentType.None,
				PerformerId = GetPerformer()
			};
		}

		#endregion

		#region Methods: Protected Internal

		protected internal override void Assign(ProcessFlowElement processElement)
		{
			base.Assign(processElement);
			// Besides the base properties, the executed event handler is copied too, so a clone
			// reports completion to the same handler.
			ExecutedEventHandler = processElement.ExecutedEventHandler;
		}

		protected internal virtual ProcessFlowElement CreateFlowElementInstanceByType(
			Type processElementType, Process process)
		{
			// Prefers a constructor taking UserConnection and the process's ProcessType. Without
			// one, a constructor taking only UserConnection is used through Activator.
			ConstructorInfo constructorInfo = processElementType.GetConstructor(new[] { typeof(UserConnection), process.ProcessType });
			if (constructorInfo == null) {
				return (ProcessFlowElement) Activator.CreateInstance(processElementType, UserConnection);
			}
			return (ProcessFlowElement)constructorInfo.Invoke(new object[] { UserConnection, process });
		}

		protected internal virtual void WriteExecutionData(IProcessExecutionDataWriter dataWriter)
		{
			dataWriter.Write("procElUId", UId);
			dataWriter.Write("name", Name);
			var parentProcess = Owner.GetParentProcess();
			// processId is the UId of the parent process, not of the direct owner. The signal flag
			// is true if any process in the owner's branch was started by a signal.
			dataWriter.Write("processId", parentProcess.UId);
			var isProcessExecutedBySignal = Owner.GetProcessBranch().Any(p => p.IsProcessExecutedBySignal);
			dataWriter.Write("isProcessExecutedBySignal", isProcessExecutedBySignal);
			dataWriter.Write("processName", Owner.Name);
			PerformerAssignmentOptions assignmentOptions = GetAssignmentOptions();
			dataWriter.WriteObject("assignmentOptions", assignmentOptions);
			dataWriter.WriteRawProperties(ProcessLane?.GetUserContextData());
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the performer of the activity: the assigned performer, or the value of the performer parameter.
		/// </summary>
		/// <param name="performerUId">Performer contact identifier.</param>
		/// <returns>True if the activity has a performer.</returns>
		public override bool TryGetPerformer(out Guid performerUId)
		{
			performerUId = PerformerAssignmentOptions?.PerformerId ?? Guid.Empty;
			if (performerUId != Guid.Empty) {
				return true;
			}
			// Returns false when the element schema is unknown or has no performer parameter.
			if (ElementSchema == null || !TryGetPerformerParameterUId(out Guid performerParameterUId)) {
				return false;
			}
			// Returns true even when the stored value is empty, so callers such as
			// EnsurePerformerIsNotEmpty also check IsNotEmpty.
			performerUId = ReadParameterValue<Guid>(performerParameterUId);
			return true;
		}

		public override object CloneShallow()
		{
			// Embedded owners use the base shallow clone. Otherwise a new instance is created
			// through CreateFlowElementInstanceByType and filled by Assign.
			if (Owner.IsEmbedded) {
				return base.CloneShallow();
			}

			ProcessFlowElement activity = CreateFlowElementInstanceByType(GetType(), Owner);
			activity.Assign(this);
			return activity;
		}

		public override void ReadPropertiesData()
		{
			if (SerializeToDB) {
				ReadPropertiesDataFromDB(UserConnection);
			}
		}

		public override void WritePropertiesData()
		{
			// Idle activities, which have not started, are not written.
			if (Status != ProcessStatus.Idle && SerializeToDB) {
				WritePropertiesDataToDB(UserConnection);
			}
		}

		public override void WritePropertiesData(DataWriter writer, bool shouldWriteElements)
		{
			base.WritePropertiesData(writer, shouldWriteElements);
			// The defaults string.Empty and false are passed alongside the values; assignment
			// options are written only when present.
			writer.WriteValue(OwnerUIdPropertyName, OwnerUId, string.Empty);
			writer.WriteValue(IsRegisteredNotificationDataPropertyName, _isRegisteredElementNotificationData, false);
			PerformerAssignmentOptions?.WritePropertiesData(writer, PerformerAssignmentOptionsPropertyName);
		}

		public virtual void ReadPropertiesDataFromDB(UserConnection userConnection)
		{
			var data = new SysProcessElementData(userConnection);
			bool result = data.FetchFromDB(UId, true);
			// When no stored record exists, the properties stay unchanged.
			if (!result) {
				return;
			}

			using (Stream stream = data.GetStreamValue(PropertiesDataParameterName)) {
				using (var jsonDataReader = new JsonDataReader(new StreamReader(stream))) {
					// One Read call positions the reader before ReadPropertiesData takes over.
					jsonDataReader.Read();
					ReadPropertiesData(jsonDataReader);
				}
			}
		}

		public virtual bool CompleteExecuting(params object[] parameters)
		{
			// The performer is guaranteed before anything is traced, logged or stored.
			EnsurePerformerIsNotEmpty();
			Owner?.ParametersTracer.TraceExecuted(this);
			IsExecuted = true;
			ExecutionResult = true;
			UpdateStatusInLog(UserConnection, ProcessStatus.Done);
			WritePropertiesDataToDB(UserConnection);
			// Parameters are written when either this activity or its owner runs in flow-engine
			// mode.
			if (UseFlowEngineMode || Owner.UseFlowEngineMode) {
				WriteProcessParameters();
			}
			ActualizeOwnerState(false);
			CancelNotification();
			if (!UsePerformerCultureInUserTask) {
				ContinueProcessExecution();
			}

			return true;
		}

		public virtual void CancelExecuting(params object[] parameters)
		{
			// Unlike Complete, cancellation is deferred even for process activities.
			if (IsInternalExecuteState) {
				_actionQueue.Enqueue((ProcessActivity element) => {
					element.CancelExecuting(parameters);
				});
				return;
			}

			CancelNotification();
			UpdateStatusInLog(UserConnection, ProcessStatus.Cancelled);
			WritePropertiesDataToDB(UserConnection);
			OnCanceled();
		}

		public virtual Dictionary<Guid, string> GetResultParameterAllValues(
			UserConnection userConnection, ProcessSchemaUserTask schemaUserTask)
		{
			return new Dictionary<Guid, string>();
		}

		public virtual string GetExecutionData()
		{
			var dataWriter = new ProcessExecutionDataWriter();
			WriteExecutionData(dataWriter);
			// The writer is closed before ToString so the output is complete.
			dataWriter.Close();
			return dataWriter.ToString();
		}

		public virtual Dictionary<Guid, string> GetResultParameterAllowedValues()
		{
			return new Dictionary<Guid, string>();
		}

		public virtual string GetResultAllowedValues()
		{
			// Outside flow-engine mode, or when any default outgoing flow exists, the result is
			// empty. Otherwise it is the serialized union of the result UIds selected for this
			// element on each conditional flow, or empty if there are none.
			if (UseFlowEngineMode) {
				var element = GetSchemaElement(SchemaElementUId);
				if (element.GetOutgoingsDefaultFlows().GetEnumerator().MoveNext()) {
					return string.Empty;
				}
				var uIds = new HashSet<Guid>();
				foreach (ProcessSchemaConditionalFlow conditionalFlow in element.GetOutgoingsConditionalFlows()) {
					Collection<Guid> uidCollection = conditionalFlow.ProcessActivitiesSelectedResults[element.UId];
					uIds.AddRange(uidCollection);
				}

				if (uIds.Count != 0) {
					return ServiceStackTextHelper.Serialize(uIds);
				}
			}
			return string.Empty;
		}

		public virtual void ExternalExecute(ProcessActivityAfterEventArgs e)
		{
			// Done is set first so NeedBreakProcessExecuting lets the base OnExecuted run.
			Status = ProcessStatus.Done;
			OnExecuted(e);
		}

		public virtual string SerializeToString(object value) {
			return ServiceStackTextHelper.Serialize(value);
		}

		public virtual T DeserializeFromString<T>(string value) {
			return ServiceStackTextHelper.Deserialize<T>(value);
		}

		public virtual string GetLocalizableString(string managerName, string resourceItemName)
		{
			return new LocalizableString(Storage, managerName, resourceItemName).Value;
		}

		public virtual string ConvertToProcessDataSourceFilters(
			Guid entitySchemaUId, string dataSourceFilters)
		{
			ConstructorArgument userConnectionArgument = new ConstructorArgument("userConnection", UserConnection);
			IProcessDataContractFilterConverter dataContractFilterConverter =
				ClassFactory.Get<IProcessDataContractFilterConverter>(userConnectionArgument);
			// Data-contract filters are converted against the owner; any other filter string is
			// converted by the data-source converter using this activity.
			if (dataContractFilterConverter.GetIsDataContractFilter(dataSourceFilters)) {
				return dataContractFilterConverter.ConvertToProcessDataContractFilters(Owner, dataSourceFilters);
			}
			IProcessDataSourceFiltersConverter converter =
				ClassFactory.Get<IProcessDataSourceFiltersConverter>(userConnectionArgument);
			return converter.ConvertToProcessDataSourceFilters(this, entitySchemaUId, dataSourceFilters);
		}

		/// <summary>
		/// Выполняет поиск элемента схемы процесса по идентификатору элемента схемы в текущей активности.
		/// </summary>
		/// <returns>Элемент схемы</returns>
		public BaseProcessSchemaElement FindSchemaElement() {
			return FindSchemaElement(SchemaElementUId);
		}

		public virtual BaseProcessSchemaElement GetSchemaElement()
		{
			return GetCurrentSchemaElement();
		}

		public virtual bool GetIsReexecution()
		{
			if (IsReExecution.HasValue) {
				return IsReExecution.Value;
			}

			// The explicit flag wins when set. Otherwise the check is whether the owner holds more
			// than one flow element for this schema element; on a second pass through a loop the
			// count is 2, so the result is true.
			return Owner.FlowElements[SchemaElementUId].Count > 1;
		}

		public virtual object GetParameterValue(ProcessSchemaParameter parameter)
		{
			if (UseFlowEngineMode) {
				return ReadParameterValue(parameter);
			} else {
				return this.GetPropertyValue(parameter.Name);
			}
		}

		public virtual ProcessElementNotification GetNotificationData()
		{
			return GetElementNotificationData();
		}
		
		/// <summary>
		/// Возвращает словарь "параметр - значение" для всех параметров схемы пользовательской задачи или процесса
		/// </summary>
		public virtual Dictionary<ProcessSchemaParameter, object> GetParameterValues()
		{
			ProcessSchemaParameterCollection parameterSchemas =
				((IProcessParametersMetaInfo)GetSchemaElement()).ForceGetParameters();
			return GetParameterValues(parameterSchemas);
		}

		public Dictionary<ProcessSchemaParameter, object> GetParameterValues(
			IEnumerable<ProcessSchemaParameter> parameters)
		{
			var result = new Dictionary<ProcessSchemaParameter, object>();
			foreach (ProcessSchemaParameter parameter in parameters) {
				// Both caption parameters are left out of the result.
				if (BaseProcessSchema.NotificationCaptionParameterUId == parameter.UId ||
				    BaseProcessSchema.CaptionParameterUId == parameter.UId) {
					continue;
				}

				// A reflected property value wins; otherwise the value comes from
				// GetParameterValue.
				result[parameter] = this.TryGetPropertyValue(parameter.Name, out object value) ? value : GetParameterValue(parameter);
			}

			return result;
		}

		/// <summary>
		/// Reinitializes assignment options from the command, then sends the notifier an update
		/// that carries only the Id and the performer fields the command changed.
		/// </summary>
		void IHandler<ChangeProcessElementPerformerCommand>.Receive(ChangeProcessElementPerformerCommand message)
		{
			AssignmentOptionsInitializer.Init(message);
			var notificationData = new ProcessElementNotification {Id = UId};
			FillNotificationPerformer(notificationData, message);
			ProcessNotifier.Update(notificationData);
		}

		#endregion
	}
}
