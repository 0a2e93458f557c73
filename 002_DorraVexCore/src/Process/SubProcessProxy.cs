/*
 * Stands in for a subprocess inside an owning process: a single object subclasses Process, but
 * almost every member forwards to a nested Process that it builds on first use from a process
 * schema. Ten properties, including identity, name, owner and lane, go through registered
 * lazy-property entries instead, so they can be set before the nested process exists. The nested
 * process is resolved from InitialSchemaUId, optionally switched to the active schema version, or
 * pinned to ActiveSchemaUId once that is known. The proxy subscribes to the nested process's
 * before-execute, owner-actualization and re-execute events and writes a small record into the
 * owner's data so that the same schema can be restored when the owner is read back.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using DorraVex.Common;
	using DorraVex.Core;

	/// <summary>
	/// Wraps a lazily created nested Process. Members backed by _lazyProperties can be read and
	/// written without forcing creation. Every other member reads or creates the nested process
	/// through the Instance property.
	/// </summary>
	public class SubProcessProxy: Process
	{
		#region Fields: Private

		/// <summary>
		/// Schema UId of the nested process last created. When ApplyPropertiesFromOwner restores
		/// it, GetInstance loads exactly that schema instead of resolving from InitialSchemaUId.
		/// </summary>
		internal Guid ActiveSchemaUId { get; private set; }
		/// <summary>
		/// Used as the key both when writing to the owner's data and when reading it back, so the
		/// two sides always match.
		/// </summary>
		internal const string ActiveSchemaUIdPropertyName = nameof(ActiveSchemaUId);

		private readonly Process _parentProcess;
		/// <summary>
		/// Keyed by the exact string each property accessor passes to GetLazyValue or SetLazyValue,
		/// so a key and its accessor must stay identical.
		/// </summary>
		private readonly Dictionary<string, ILazyProperty<Process>> _lazyProperties = new();

		/// <summary>
		/// Cached schema that nested processes are created from. Once set, GetInstance skips the
		/// lookup and the InitialSchemaUId check, and each later InitializeInstance builds a fresh
		/// process from this same schema.
		/// </summary>
		private BaseProcessSchema _currentSchema;
		/// <summary>
		/// Null until first use. Access it through Instance, except where code must avoid
		/// triggering creation.
		/// </summary>
		private Process _instance;
		/// <summary>
		/// Held on the proxy rather than forwarded, because GetInstance needs it to reach the
		/// schema manager and create a process before any nested instance exists.
		/// </summary>
		private UserConnection _userConnection;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Registers the lazy entries before calling InitializeOwnProperties. That call sets Owner
		/// and Type through SetLazyValue, and a missing key would make the dictionary lookup throw
		/// KeyNotFoundException.
		/// </summary>
		protected SubProcessProxy(UserConnection userConnection, Process ownerProcess) {
			_userConnection = userConnection;
			_parentProcess = ownerProcess;
			// Each entry pairs a getter and a setter on the nested Process. The value type given
			// here must equal the TValue the accessor casts to, or the cast in GetLazyValue or
			// SetLazyValue throws InvalidCastException.
			_lazyProperties[UIdPropertyName] = new LazyProperty<Process, Guid>(process => process.UId, (process, value) => process.UId = value);
			_lazyProperties["ExecutedEventHandler"] = new LazyProperty<Process, EventHandler<ProcessActivityAfterEventArgs>>(process => process.ExecutedEventHandler,
					(instance, value) => instance.ExecutedEventHandler = value);
			_lazyProperties[SchemaElementUIdParameterName] = new LazyProperty<Process, Guid>(process => process.SchemaElementUId,
					(process, value) => process.SchemaElementUId = value);
			_lazyProperties["Name"] = new LazyProperty<Process, string>(process => process.Name, (process, value) => process.Name = value);
			_lazyProperties["SerializeToDB"] = new LazyProperty<Process, bool>(process => process.SerializeToDB, (process, value) => process.SerializeToDB = value);
			_lazyProperties["IsLogging"] = new LazyProperty<Process, bool>(process => process.IsLogging, (process, value) => process.IsLogging = value);
			_lazyProperties["CreatedInSchemaUId"] = new LazyProperty<Process, Guid>(process => process.CreatedInSchemaUId,
					(process, value) => process.CreatedInSchemaUId = value);
			_lazyProperties["ProcessLane"] = new LazyProperty<Process, ProcessLane>(process => process.ProcessLane, (process, value) => process.ProcessLane = value);
			_lazyProperties["Owner"] = new LazyProperty<Process, Process>(process => process.Owner, (process, value) => process.Owner = value);
			_lazyProperties[TypeParameterName] = new LazyProperty<Process, string>(process => process.Type, (process, value) => process.Type = value);
			// Runs while _instance is still null, so the values go only to the lazy entries.
			InitializeOwnProperties(ownerProcess);
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// First access creates the nested process with useActiveVersion set to true. That switches
		/// to the schema's active version when no ActiveSchemaUId is known, and also initializes
		/// the memory parameter store.
		/// </summary>
		private Process Instance {
			get {
				if (_instance == null) {
					InitializeInstance(true);
				}
				return _instance;
			}
		}

		/// <summary>
		/// A derived class cannot reach a protected member through a reference typed as the base
		/// Process, so the nested instance's value is read by reflection. The cast to bool throws
		/// if that read returns null. With the setting off, the proxy's own base implementation
		/// answers and no nested instance is created.
		/// </summary>
		protected override bool UseFlowEngineMode {
			get {
				return GlobalAppSettings.FeatureUseObsoleteProcessOwnerInitialization
						? (bool)ReflectionUtilities.GetPropertyValue(Instance, nameof(UseFlowEngineMode), BindingFlags.NonPublic | BindingFlags.Instance)
						: base.UseFlowEngineMode;
			}
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Must be non-empty before a nested process is first resolved, unless Initialize has
		/// already supplied a schema. Otherwise CheckInitialSchemaUId throws.
		/// </summary>
		protected Guid InitialSchemaUId {
			get;
			set;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// This and the members below forward to Instance, so reading any of them creates the
		/// nested process if it does not exist yet.
		/// </summary>
		internal override IProcessDataStorage DataStorage => Instance.DataStorage;

		internal override bool IsTracing {
			get => Instance.IsTracing;
			set => Instance.IsTracing = value;
		}

		/// <summary>
		/// IsForceLogging has no entry in _lazyProperties, so this getter reads it from the
		/// nested instance.
		/// </summary>
		internal override bool IsForceLogging => Instance.IsForceLogging;

		internal override ProcessParametersDataWriterSettings ProcessParametersDataWriterSettings => Instance.ProcessParametersDataWriterSettings;

		internal override bool IsRegisteredElementInLog {
			get => Instance.IsRegisteredElementInLog;
			set => Instance.IsRegisteredElementInLog = value;
		}

		internal override BaseProcessSchema BaseProcessSchema {
			get => Instance.BaseProcessSchema;
			set => Instance.BaseProcessSchema = value;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// UId, Name, Type, SerializeToDB, IsLogging, Owner, SchemaElementUId, CreatedInSchemaUId,
		/// ExecutedEventHandler and ProcessLane go through the lazy entries. Everything else in
		/// this region forwards to Instance.
		/// </summary>
		public override Guid UId {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<Guid>(UIdPropertyName);
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, UIdPropertyName);
			}
		}

		public override string Name {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<string>(nameof(Name));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(Name));
			}
		}

		public override string Caption {
			[DebuggerStepThrough]
			get {
				return Instance.Caption;
			}
			[DebuggerStepThrough]
			set {
				Instance.Caption = value;
			}
		}

		public override string Type {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<string>(TypeParameterName);
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, TypeParameterName);
			}
		}

		public override bool SerializeToDB {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<bool>(nameof(SerializeToDB));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(SerializeToDB));
			}
		}

		public override bool IsLogging {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<bool>(nameof(IsLogging));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(IsLogging));
			}
		}

		public override Process Owner {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<Process>(nameof(Owner));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(Owner));
			}
		}

		public override Guid SchemaElementUId {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<Guid>(SchemaElementUIdParameterName);
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, SchemaElementUIdParameterName);
			}
		}

		public override ProcessStatus Status {
			[DebuggerStepThrough]
			get {
				return Instance.Status;
			}
			[DebuggerStepThrough]
			set {
				Instance.Status = value;
			}
		}

		public override bool IsExecuted {
			[DebuggerStepThrough]
			get {
				return Instance.IsExecuted;
			}
			[DebuggerStepThrough]
			internal set {
				Instance.IsExecuted = value;
			}
		}

		public override bool ExecutionResult {
			[DebuggerStepThrough]
			get {
				return Instance.ExecutionResult;
			}
			[DebuggerStepThrough]
			internal set {
				Instance.ExecutionResult = value;
			}
		}

		public override int LoopCounter {
			[DebuggerStepThrough]
			get {
				return Instance.LoopCounter;
			}
			[DebuggerStepThrough]
			internal set {
				Instance.LoopCounter = value;
			}
		}

		public override Guid SchemaUId {
			[DebuggerStepThrough]
			get {
				return Instance.SchemaUId;
			}
			[DebuggerStepThrough]
			set {
				Instance.SchemaUId = value;
			}
		}

		public override Guid CreatedInSchemaUId {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<Guid>(nameof(CreatedInSchemaUId));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(CreatedInSchemaUId));
			}
		}

		public override Collection<string> PreviousFlowElements {
			[DebuggerStepThrough]
			get {
				return Instance.PreviousFlowElements;
			}
			[DebuggerStepThrough]
			set {
				Instance.PreviousFlowElements = value;
			}
		}

		public override EventHandler<ProcessActivityAfterEventArgs> ExecutedEventHandler {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<EventHandler<ProcessActivityAfterEventArgs>>(nameof(ExecutedEventHandler));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(ExecutedEventHandler));
			}
		}

		public override DateTime StartDate {
			[DebuggerStepThrough]
			get {
				return Instance.StartDate;
			}
			[DebuggerStepThrough]
			set {
				Instance.StartDate = value;
			}
		}

		public override ISchemaManager SchemaManager {
			[DebuggerStepThrough]
			get {
				return Instance.SchemaManager;
			}
		}

		public override string OwnerUId {
			[DebuggerStepThrough]
			get {
				return Instance.OwnerUId;
			}
			[DebuggerStepThrough]
			set {
				Instance.OwnerUId = value;
			}
		}

		/// <summary>
		/// Kept on the proxy itself. Setting it does not update an already created nested process;
		/// AssignInstance copies it over explicitly.
		/// </summary>
		public override UserConnection UserConnection {
			[DebuggerStepThrough]
			get {
				return _userConnection;
			}
			[DebuggerStepThrough]
			set {
				_userConnection = value;
			}
		}

		public override string SchemaManagerName {
			[DebuggerStepThrough]
			get {
				return Instance.SchemaManagerName;
			}
			[DebuggerStepThrough]
			set {
				Instance.SchemaManagerName = value;
			}
		}

		public override Schema Schema {
			[DebuggerStepThrough]
			get {
				return Instance.Schema;
			}
			[DebuggerStepThrough]
			set {
				Instance.Schema = value;
			}
		}

		public override IResourceStorage Storage {
			[DebuggerStepThrough]
			get {
				return Instance.Storage;
			}
			[DebuggerStepThrough]
			set {
				Instance.Storage = value;
			}
		}

		public override bool IsShownExecutionPage {
			[DebuggerStepThrough]
			get {
				return Instance.IsShownExecutionPage;
			}
			[DebuggerStepThrough]
			set {
				Instance.IsShownExecutionPage = value;
			}
		}

		public override ProcessLane ProcessLane {
			[DebuggerStepThrough]
			get {
				return GetLazyValue<ProcessLane>(nameof(ProcessLane));
			}
			[DebuggerStepThrough]
			set {
				SetLazyValue(value, nameof(ProcessLane));
			}
		}

		public override object Result {
			[DebuggerStepThrough]
			get {
				return Instance.Result;
			}
			[DebuggerStepThrough]
			set {
				Instance.Result = value;
			}
		}

		public override bool SerializeToMemory {
			[DebuggerStepThrough]
			get {
				return Instance.SerializeToMemory;
			}
			[DebuggerStepThrough]
			set {
				Instance.SerializeToMemory = value;
			}
		}

		public override string InstanceUId => Instance.InstanceUId;

		public override Collection<string> ActivatedEventElements => Instance.ActivatedEventElements;

		public override Collection<string> ThrowEvents => Instance.ThrowEvents;

		public override Dictionary<Guid, Collection<ProcessFlowElement>> FlowElements => Instance.FlowElements;

		public override Dictionary<string, Func<object>> MetaPathParameterValues => Instance.MetaPathParameterValues;

		public override ProcessExecutingContext InternalContext {
			get => Instance.InternalContext;
			set => Instance.InternalContext = value;
		}

		public override bool IsEmbedded => Instance.IsEmbedded;

		public override bool IsSaved {
			get => Instance.IsSaved;
			set => Instance.IsSaved = value;
		}

		public override int MaxLoopCount => Instance.MaxLoopCount;

		public override bool IsProcessExecutedBySignal {
			get => Instance.IsProcessExecutedBySignal;
			set => Instance.IsProcessExecutedBySignal = value;
		}

		[Obsolete("7.13.1 | Property is not in use and will be removed in upcoming builds")]
		public override bool IsProcessExecutedByService {
			get => Instance.IsProcessExecutedByService;
			set => Instance.IsProcessExecutedByService = value;
		}

		public override Type ProcessType => Instance.ProcessType;

		public override ProcessSchema ProcessSchema {
			get => Instance.ProcessSchema;
			[DebuggerStepThrough]
			internal set => Instance.ProcessSchema = value;
		}

		public override ProcessParameterValueProvider ParameterValueProvider => Instance.ParameterValueProvider;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Guards schema resolution. It logs the current stack trace with the exception before
		/// throwing, so the failing caller is recorded.
		/// </summary>
		private void CheckInitialSchemaUId() {
			if (GuidUtilities.IsEmpty(InitialSchemaUId)) {
				var type = GetType();
				var exception = new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "ProcessEngine.SubProcess.CannotCreateInstance"), name: type.Name);
				Log.Error(Environment.StackTrace, exception);
				throw exception;
			}
		}

		/// <summary>
		/// Resolves the schema at most once and caches it in _currentSchema. Example: with
		/// ActiveSchemaUId empty and useActiveVesion true, the item for InitialSchemaUId is
		/// replaced by its active-version item. With ActiveSchemaUId set, that exact item is loaded
		/// and both InitialSchemaUId-based branches are skipped.
		/// </summary>
		private Process GetInstance(bool useActiveVesion) {
			if (_currentSchema == null) {
				CheckInitialSchemaUId();
				var schemaManager = _userConnection.ProcessSchemaManager;
				ISchemaManagerItem<ProcessSchema> item;
				if (GuidUtilities.IsEmpty(ActiveSchemaUId)) {
					var initialSchemaItem = schemaManager.GetItemByUId(InitialSchemaUId);
					item = useActiveVesion ? schemaManager.GetActiveVersionItem(initialSchemaItem) : initialSchemaItem;
				} else {
					item = schemaManager.GetItemByUId(ActiveSchemaUId);
				}
				_currentSchema = item.Instance;
			}
			// Called every time, so each call yields a new process even when the schema is cached.
			return _currentSchema.CreateProcess(_userConnection);
		}

		/// <summary>
		/// Replaces any existing nested process. The default false, used by
		/// ReadPropertiesDataFromOwner and Initialize, keeps the initial schema version and leaves
		/// the memory parameter store untouched.
		/// </summary>
		private void InitializeInstance(bool useActiveVersion = false) {
			// Detaches the old instance so it no longer calls back into this proxy once it is
			// replaced.
			if (_instance != null) {
				_instance.ExecutedEventHandler = null;
				_instance.OnBeforeExecute -= InitializeBeforeExecute;
				_instance.TryActualizeOwnerState -= OnTryActualizeOwnerState;
				_instance.PrepareForReExecute -= InstancePrepareForReExecute;
			}
			_instance = GetInstance(useActiveVersion);
			// Recorded so that WritePropertiesDataToOwner can persist which schema version was
			// actually used.
			ActiveSchemaUId = _instance.SchemaUId;
			_instance.OnBeforeExecute += InitializeBeforeExecute;
			_instance.TryActualizeOwnerState += OnTryActualizeOwnerState;
			_instance.PrepareForReExecute += InstancePrepareForReExecute;
			// Runs after _instance is assigned, so every lazy entry receives the new process
			// rather than null.
			InitializeLazyProperties();
			if (useActiveVersion) {
				// _instance is already set at this point, so this Instance access does not recurse
				// into InitializeInstance.
				Instance.InitMemoryParameterStore();
			}
		}

		/// <summary>
		/// Copies state from another process into this proxy's nested process. It then gives the
		/// copy this proxy's connection and a fresh UId so the copy does not share identity with
		/// its source.
		/// </summary>
		private void AssignInstance(Process sourceInstance) {
			Instance.Assign(sourceInstance);
			Instance.UserConnection = UserConnection;
			Instance.UId = Guid.NewGuid();
		}

		/// <summary>
		/// Handles the nested process's re-execute request. It builds a second proxy of the same
		/// runtime type under the same Owner and fills it from the source instance. It then hands
		/// back that proxy's nested process as the instance to execute.
		/// </summary>
		private void InstancePrepareForReExecute(object sender, PrepareForReExecuteEventArgs<Process> eventArgs) {
			var sourceInstance = eventArgs.SourceInstance;
			var processElementType = this.GetType();
			// The factory is forwarded to the current nested process, and the cast assumes it
			// returns an object of this proxy's type.
			var executingInstance = (SubProcessProxy)CreateFlowElementInstanceByType(processElementType, Owner);
			executingInstance.UserConnection = UserConnection;
			executingInstance.AssignInstance(sourceInstance);
			// Reading Instance here returns the process already created inside AssignInstance, so
			// no further instance is built.
			eventArgs.ExecutingInstance = executingInstance.Instance;
		}

		/// <summary>
		/// Re-links the owner to this proxy rather than to the nested process.
		/// </summary>
		private void OnTryActualizeOwnerState(object sender, ActualizeOwnerStateEventArgs eventArgs) {
			// For a cloned element, the proxy is appended to the owner's list for its schema
			// element. The dictionary indexer throws KeyNotFoundException if that list is missing.
			if (eventArgs.ProcessElementIsCloned) {
				Owner.FlowElements[SchemaElementUId].Add(this);
			}
			// Sets a private field on Owner, named by an underscore plus
			// StringUtilities.ToLowerCamelCase of Name, to this proxy.
			CommonProcessUtilities.SetPrivateFieldValue("_" + StringUtilities.ToLowerCamelCase(Name), Owner, this);
		}

		/// <summary>
		/// The memory parameter store is initialized first so that the InitializeParameterValues
		/// hook can write into it.
		/// </summary>
		private void InitializeBeforeExecute(object sender, EventArgs eventArgs) {
			Instance.InitMemoryParameterStore();
			InitializeParameterValues();
		}

		/// <summary>
		/// Called once per property the reader visits. UId, Name and Status are captured and
		/// deferred as actions, because the nested process they apply to is only created after
		/// reading ends. Names not listed here are ignored.
		/// </summary>
		private void ApplyPropertiesFromOwner(DataReader reader, List<Action<Process>> initActions) {
			switch (reader.CurrentName) {
				case UIdPropertyName:
					Guid uid = reader.GetGuidValue();
					initActions.Add((instance) => instance.UId = uid);
					break;
				case NamePropertyName:
				// Both the NamePropertyName constant and the literal member name are accepted as
				// the name key.
				case nameof(Name):
					var instanceName = reader.GetStringValue();
					initActions.Add((instance) => instance.Name = instanceName);
					break;
				case StatusPropertyName:
					var status = reader.GetEnumValue<ProcessStatus>();
					initActions.Add((instance) => instance.Status = status);
					break;
				// Applied immediately rather than deferred, because GetInstance must see it before
				// InitializeInstance resolves the schema.
				case ActiveSchemaUIdPropertyName:
					ActiveSchemaUId = reader.GetGuidValue();
					break;
			}
		}

		/// <summary>
		/// Pushes the current _instance into every registered entry.
		/// </summary>
		private void InitializeLazyProperties() {
			foreach (var lazyProperty in _lazyProperties.Values) {
				lazyProperty.InitValue(_instance);
			}
		}

		/// <summary>
		/// Passes _instance, which may still be null, so a value can be set without creating the
		/// nested process. TValue must match the type the entry was registered with.
		/// </summary>
		private void SetLazyValue<TValue>(TValue value, [CallerMemberName] string propertyName = null) {
			((LazyProperty<Process, TValue>)_lazyProperties[propertyName]).SetValue(_instance, value);
		}

		/// <summary>
		/// Unlike SetLazyValue, it also passes a callback that returns Instance, which creates the
		/// nested process if the entry needs it.
		/// </summary>
		private TValue GetLazyValue<TValue>([CallerMemberName] string propertyName = null) {
			return ((LazyProperty<Process, TValue>)_lazyProperties[propertyName]).GetValue(_instance, () => Instance);
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Called from the constructor before any nested process exists. Overrides should only set
		/// lazy-backed properties here, because any other member would try to resolve a schema.
		/// </summary>
		protected virtual void InitializeOwnProperties(Process owner) {
			Owner = owner;
			Type = nameof(ProcessFlowElement);
		}

		/// <summary>
		/// Extension point with no work here. It runs before each execution, after the memory
		/// parameter store is initialized.
		/// </summary>
		protected virtual void InitializeParameterValues() {
		}

		#endregion

		#region Methods: Internal

		internal override void RegisterInDB(UserConnection userConnection, ProcessStatus status, string errorDescription = null) {
			Instance.RegisterInDB(userConnection, status, errorDescription);
		}

		internal override void UpdateStatusInLog(UserConnection userConnection, ProcessStatus newStatus, string errorDescription = null) {
			Instance.UpdateStatusInLog(userConnection, newStatus, errorDescription);
		}

		internal override void UpdateOwnerStatus(UserConnection userConnection, Process owner, ProcessStatus status, string description = null) {
			Instance.UpdateOwnerStatus(userConnection, owner, status, description);
		}

		internal override void WriteErrorToProcessLog(UserConnection userConnection, string errorMessage) {
			Instance.WriteErrorToProcessLog(userConnection, errorMessage);
		}

		internal override void SetParameterValue(IProcessParametersMetaInfo source, ProcessSchemaParameter parameter, object value, object defValue) {
			Instance.SetParameterValue(source, parameter, value, defValue);
		}

		internal override ProcessFlowElement ForceGetProcessFlowElement(string schemaElementName) {
			return Instance.ForceGetProcessFlowElement(schemaElementName);
		}

		internal override void ReadSubProcessParameters(IProcessElementMetaInfo subProcessElementSchema, Process subProcessElementInstance) {
			Instance.ReadSubProcessParameters(subProcessElementSchema, subProcessElementInstance);
		}

		internal override void ActualizeProcessElement(ProcessFlowElement element) {
			Instance.ActualizeProcessElement(element);
		}

		internal override void ClearProcessData() {
			Instance.ClearProcessData();
		}

		internal override ProcessDescriptor Run(StartProcessOptions options) {
			return Instance.Run(options);
		}

		internal override void NotifyCancellationRequested(ProcessCancelRequestedEvent processCancelRequestedEvent) {
			Instance.NotifyCancellationRequested(processCancelRequestedEvent);
		}

		internal override TValue ReadParameterValue<TValue>(Guid parameterUId) {
			return Instance.ReadParameterValue<TValue>(parameterUId);
		}

		internal override void WriteParameterValue<TValue>(Guid parameterUId, TValue value) {
			Instance.WriteParameterValue<TValue>(parameterUId, value);
		}

		internal override void SetProcessProperties(ProcessData processData) {
			Instance.SetProcessProperties(processData);
		}

		/// <summary>
		/// Supplies the schema directly, bypassing the InitialSchemaUId check and the
		/// active-version lookup. Because _currentSchema is set first, the InitializeInstance call
		/// uses it as is.
		/// </summary>
		internal virtual void Initialize(BaseProcessSchema schema) {
			_currentSchema = schema;
			InitializeInstance();
		}

		#endregion

		#region Methods: Protected

		protected internal override TValue GetParameterValue<TValue>(string parameterName) {
			return Instance.GetParameterValue<TValue>(parameterName);
		}

		protected internal override void SetParameterValue<TValue>(string parameterName, TValue value) {
			Instance.SetParameterValue<TValue>(parameterName, value);
		}

		protected internal override void SetPrivateFieldValue(string fieldName, object source, object value) {
			Instance.SetPrivateFieldValue(fieldName, source, value);
		}

		protected internal override void Assign(ProcessFlowElement processElement) {
			Instance.Assign(processElement);
		}

		/// <summary>
		/// Resolved through the nested process, so calling it creates that process if needed.
		/// InstancePrepareForReExecute relies on this to build a sibling proxy.
		/// </summary>
		protected internal override ProcessFlowElement CreateFlowElementInstanceByType(Type processElementType, Process process) {
			return Instance.CreateFlowElementInstanceByType(processElementType, process);
		}

		protected internal override bool ProcessQueue(ProcessExecutingContext context) {
			return Instance.ProcessQueue(context);
		}

		protected internal override void FillWaitingUserTaskCollection(ProcessFlowElement processElement) {
			Instance.FillWaitingUserTaskCollection(processElement);
		}

		protected internal override bool ShouldWriteFlowElementProperties(ProcessFlowElement processElement) {
			return Instance.ShouldWriteFlowElementProperties(processElement);
		}

		protected internal override void WriteFlowElementsProperty(DataWriter writer) {
			Instance.WriteFlowElementsProperty(writer);
		}

		protected internal override void WriteExecutionData(IProcessExecutionDataWriter dataWriter) {
			Instance.WriteExecutionData(dataWriter);
		}

		#endregion

		#region Methods: Public

		public override Dictionary<ProcessSchemaParameter, object> GetParameterValues() {
			return Instance.GetParameterValues();
		}

		public override void ReadPropertiesData() {
			Instance.ReadPropertiesData();
		}

		public override void ReadPropertiesData(DataReader reader) {
			Instance.ReadPropertiesData(reader);
		}

		public override void WritePropertiesData() {
			Instance.WritePropertiesData();
		}

		public override void WritePropertiesData(DataWriter writer, bool shouldWriteElements) {
			Instance.WritePropertiesData(writer, shouldWriteElements);
		}

		public override object CloneShallow() {
			return Instance.CloneShallow();
		}

		public override void WritePropertiesData(DataWriter writer) {
			Instance.WritePropertiesData(writer);
		}

		public override bool Execute(ProcessExecutingContext context) {
			return Instance.Execute(context);
		}

		public override bool TryGetPerformer(out Guid performerUId) {
			return Instance.TryGetPerformer(out performerUId);
		}

		public override void ReadPropertiesDataFromDB(UserConnection userConnection) {
			Instance.ReadPropertiesDataFromDB(userConnection);
		}

		public override void ReadPropertiesDataFromMemory() {
			Instance.ReadPropertiesDataFromMemory();
		}

		public override void WritePropertiesDataToDB(UserConnection userConnection) {
			Instance.WritePropertiesDataToDB(userConnection);
		}

		public override void WritePropertiesDataToMemory() {
			Instance.WritePropertiesDataToMemory();
		}

		public override bool CompleteExecuting(params object[] parameters) {
			return Instance.CompleteExecuting(parameters);
		}

		public override void CancelExecuting(params object[] parameters) {
			Instance.CancelExecuting(parameters);
		}

		public override Dictionary<Guid, string> GetResultParameterAllValues(UserConnection userConnection, ProcessSchemaUserTask schemaUserTask) {
			return Instance.GetResultParameterAllValues(userConnection, schemaUserTask);
		}

		public override string GetExecutionData() {
			return Instance.GetExecutionData();
		}

		public override Dictionary<Guid, string> GetResultParameterAllowedValues() {
			return Instance.GetResultParameterAllowedValues();
		}

		public override string GetResultAllowedValues() {
			return Instance.GetResultAllowedValues();
		}

		public override string GetPropertiesData(bool shouldWriteElements) {
			return Instance.GetPropertiesData(shouldWriteElements);
		}

		/// <summary>
		/// Goes through the proxy's own overload, so an override of GetPropertiesData(bool) in a
		/// derived class also affects this call.
		/// </summary>
		public override string GetPropertiesData() {
			return GetPropertiesData(shouldWriteElements: true);
		}

		public override void ExternalExecute(ProcessActivityAfterEventArgs e) {
			Instance.ExternalExecute(e);
		}

		public override string SerializeToString(object value) {
			return Instance.SerializeToString(value);
		}

		public override T DeserializeFromString<T>(string value) {
			return Instance.DeserializeFromString<T>(value);
		}

		public override string GetLocalizableString(string managerName, string resourceItemName) {
			return Instance.GetLocalizableString(managerName, resourceItemName);
		}

		public override string ConvertToProcessDataSourceFilters(Guid entitySchemaUId, string dataSourceFilters) {
			return Instance.ConvertToProcessDataSourceFilters(entitySchemaUId, dataSourceFilters);
		}

		public override BaseProcessSchemaElement GetSchemaElement() {
			return Instance.GetSchemaElement();
		}

		public override bool GetIsReexecution() {
			return Instance.GetIsReexecution();
		}

		public override object GetParameterValue(ProcessSchemaParameter parameter) {
			return Instance.GetParameterValue(parameter);
		}

		public override bool Execute(ProcessFlowElement processElement, params object[] parameters) {
			return Instance.Execute(processElement, parameters);
		}

		public override string ConvertToProcessDataSourceFilters(ProcessActivity processActivity, Guid entitySchemaUId, string dataSourceFilters) {
			return Instance.ConvertToProcessDataSourceFilters(processActivity, entitySchemaUId, dataSourceFilters);
		}

		public override void ThrowEvent(ProcessExecutingContext context, string eventHandler) {
			Instance.ThrowEvent(context, eventHandler);
		}

		public override bool Execute(UserConnection userConnection) {
			return Instance.Execute(userConnection);
		}

		public override object GetParameterValueByMetaPath(string metaPath) {
			return Instance.GetParameterValueByMetaPath(metaPath);
		}

		public override bool Execute(UserConnection userConnection, string startQueueTasksItem) {
			return Instance.Execute(userConnection, startQueueTasksItem);
		}

		public override ProcessFlowElement FindFlowElementByUId(Guid elementUId) {
			return Instance.FindFlowElementByUId(elementUId);
		}

		public override ProcessFlowElement FindFlowElementByName(string name) {
			return Instance.FindFlowElementByName(name);
		}

		public override ProcessFlowElement FindFlowElementBySchemaElementUId(Guid schemaElementUId) {
			return Instance.FindFlowElementBySchemaElementUId(schemaElementUId);
		}

		public override ProcessFlowElement GetFlowElementBySchemaElementUId(Guid schemaElementUId) {
			return Instance.GetFlowElementBySchemaElementUId(schemaElementUId);
		}

		[Obsolete("7.13.4 | Use GetFlowElementsBySchemaElementUId(Guid schemaElementUId) instead")]
		public override IEnumerable<ProcessFlowElement> GetFlowElementsByShemaElementUId(Guid schemaElementUId) {
			// The obsolete, misspelled overload calls the correctly spelled method on the nested
			// process.
			return Instance.GetFlowElementsBySchemaElementUId(schemaElementUId);
		}

		public override IEnumerable<ProcessFlowElement> GetFlowElementsBySchemaElementUId(Guid schemaElementUId) {
			return Instance.GetFlowElementsBySchemaElementUId(schemaElementUId);
		}

		public override void CancelExecution() {
			Instance.CancelExecution();
		}

		public override Process GetParentProcess() {
			return Instance.GetParentProcess();
		}

		/// <summary>
		/// Writes the small record that ReadPropertiesDataFromOwner reads back through
		/// ApplyPropertiesFromOwner. It is an object named after Name holding ActiveSchemaUId, UId,
		/// Name and Status, each with its empty or inactive default. Reading Status creates the
		/// nested process if it does not exist.
		/// </summary>
		public override void WritePropertiesDataToOwner(DataWriter writer) {
			writer.WriteStartObject(Name);
			writer.WriteValue(ActiveSchemaUIdPropertyName, ActiveSchemaUId, Guid.Empty);
			writer.WriteValue(UIdPropertyName, UId, Guid.Empty);
			writer.WriteValue(NamePropertyName, Name, string.Empty);
			writer.WriteValue(StatusPropertyName, Status, ProcessStatus.Inactive);
			writer.WriteFinishObject();
		}

		/// <summary>
		/// Order matters. The reader is consumed first, then the nested process is rebuilt, then
		/// the deferred values are applied to it, and only then is its own stored data read.
		/// </summary>
		public override void ReadPropertiesDataFromOwner(DataReader ownerReader) {
			var initActions = new List<Action<Process>>();
			// ApplyPropertiesFromOwner fills initActions during this call and may set
			// ActiveSchemaUId as a side effect.
			ReadPropertiesData(ownerReader, (reader) => ApplyPropertiesFromOwner(reader, initActions));
			// Always creates a fresh nested process, discarding any earlier one after its handlers
			// are detached. It uses the restored ActiveSchemaUId if one was read.
			InitializeInstance();
			Process instance = Instance;
			foreach (var initAction in initActions) {
				initAction.Invoke(instance);
			}
			// Read from the lazy entry after the deferred actions have run, so the value reflects
			// the rebuilt nested process.
			if (SerializeToDB) {
				ReadPropertiesData();
			}
		}

		#endregion
	}
}
