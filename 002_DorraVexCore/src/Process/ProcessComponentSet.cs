/*
 * Runs one process instance by driving its flow elements through an execution queue. Each element
 * is found or created by schema name, given parameter values from the instance parameter store,
 * and executed; its completion event is turned into a response for the queue. TryProcessQueue then
 * takes queued requests one at a time and dispatches them through HandleQueueItem: element runs,
 * log writes, gateway checks, iteration counts, cancellations, errors and background tokens. A
 * re-entrancy flag makes nested completions only add items, so the outer loop handles them. The
 * flow schema, queue, flow visitor and process model are built lazily and share the instance UId
 * and StorageModes. A nested instance of this same type is started with parameters read through
 * its owner and writes its results back to that owner.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Common.Logging;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process.FlowMessages;
	using DorraVex.Core.ServiceBus;
	using DorraVex.Core.DI;
	using DorraVex.Common.Data;

	
	/// <summary>
	/// Interpreting process that builds its flow elements from the base schema at run time. Two
	/// instances count as equal when their serialized properties data compares equal.
	/// </summary>
	public class ProcessComponentSet: Process, IEquatable<ProcessComponentSet>
	{
		/// <summary>
		/// Key under which FlowSchemaUId is written in WritePropertiesData and recognised in
		/// ApplyPropertiesDataValues, so both sides must use this same constant.
		/// </summary>
		private const string FlowSchemaUIdPropertyName = "II1";
		/// <summary>
		/// Key of the background token collection, written only when tokens exist and read back
		/// item by item in ApplyPropertiesDataValues.
		/// </summary>
		private const string ProcessBackgroundTokensPropertyName = "II2";
		/// <summary>
		/// Namespace returned by the default GetNamespaceName. CreateProcessModel joins it with the
		/// wrapper class name, so a wrapper named W resolves to the type "DorraVex.Core.Process.W".
		/// </summary>
		private const string NamespaceName = "DorraVex.Core.Process";
		/// <summary>
		/// Logger used only for the warnings in CancelElementExecuting.
		/// </summary>
		private static readonly global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetLogger("Process");
		
		#region Constructors: Internal 
		/// <summary>
		/// Runs the main constructor first, then copies only the non-null delegates of the given
		/// strategy onto the default one. A null strategy, or any delegate left null, keeps this
		/// instance's own implementation.
		/// </summary>
		internal ProcessComponentSet(UserConnection userConnection, BaseProcessSchema schema,
				ProcessComponentSetStrategy processComponentSetStrategy, IProcessParameterStore parameterStore) :
					this(userConnection, schema, parameterStore) {
			if (processComponentSetStrategy != null) {
				AssignStrategy(processComponentSetStrategy);
			}
		}
		
		/// <summary>
		/// Takes the logging, serialization and security flags from the schema and gives the
		/// instance a fresh UId. A null store throws before any state is set. StorageModes chosen
		/// here decide later how the parameter store, flow visitor and flow schema are built.
		/// </summary>
		internal ProcessComponentSet(UserConnection connection, BaseProcessSchema schema, IProcessParameterStore store) : base(connection) {
			ValidateUtilities.CheckArgumentNull(store, "store");
			UId = Guid.NewGuid();
			Schema = schema;
			Name = schema.Name;
			ProcessParameterStore = store;
			SerializeToDB = schema.SerializeToDB;
			SerializeToMemory = schema.SerializeToMemory;
			IsLogging = schema.IsLogging;
			UseSystemSecurityContext = schema.UseSystemSecurityContext;
			if (schema.Manager != null) {
				SchemaManagerName = schema.Manager.Name;
			}
			// With parameter data optimization on in the schema and the global flow-visitor
			// feature on, StorageModes ends up with both flags set; with both off it stays None.
			StorageModes = schema.UseParameterDataOptimization ? 
				ProcessDataStorageModes.UseProcessParameterDataOptimization :
				ProcessDataStorageModes.None;
			if (GlobalAppSettings.FeatureStoreWorkflowStateInSysProcessData) {
				StorageModes |= ProcessDataStorageModes.StoreFlowVisitorInSysProcessData;
			}
		}
		#endregion
		
		#region Properties: Private 
		/// <summary>
		/// Pending background tokens keyed by token id. ExecuteBackgroundToken and
		/// ApplyPropertiesDataValues add to it, CompleteBackgroundToken removes from it, and
		/// WritePropertiesData persists it. Dictionary.Add throws if an id is already present.
		/// </summary>
		private Dictionary<Guid, ProcessBackgroundToken> BackgroundTokens { get; } =
				new Dictionary<Guid, ProcessBackgroundToken>();
		
		private ProcessComponentSetStrategy _processComponentSetStrategy;
		/// <summary>
		/// Built on first use with every delegate pointing back at this instance. AssignStrategy
		/// changes this same object, so overrides set in the constructor stay for the instance's
		/// lifetime. The default CompleteProcess ignores its argument and completes this process.
		/// </summary>
		private ProcessComponentSetStrategy ProcessComponentSetStrategy {
			get {
				return _processComponentSetStrategy ?? (_processComponentSetStrategy = new ProcessComponentSetStrategy {
						CompleteProcess = processComponentSet => CompleteProcess(),
						ForceGetFlowElementInstance = ForceGetFlowElementInstance,
						GetAssembly = GetAssembly,
						GetNamespaceName = () => ProcessComponentSet.NamespaceName,
						CreateProcessModel = CreateProcessModel,
						CreateFlowEngine = CreateFlowEngine,
					});
			}
		}

		/// <summary>
		/// Requested again from the dependency factory on every access, not cached.
		/// </summary>
		private IProcessElementFactory ProcessElementFactory =>
				BaseProcessSchema.DependencyFactory.CreateProcessElementFactory(this);

		private ProcessSchemaManager ProcessSchemaManager => UserConnection.ProcessSchemaManager;
		
		private FlowSchema _flowSchema;
		#endregion
		
		#region Properties: Protected

		/// <summary>
		/// Fetched once per instance through GetFlowSchema and then reused by the queue, the flow
		/// visitor and SynchronizeParametersMapInfo.
		/// </summary>
		private FlowSchema FlowSchema => _flowSchema ?? (_flowSchema = GetFlowSchema());
		
		private IProcessModel _processModel;
		/// <summary>
		/// Created through the strategy on first use. With the default strategy, creation throws
		/// when the generated wrapper type cannot be instantiated.
		/// </summary>
		protected override IProcessModel ProcessModel => _processModel ??
				(_processModel = ProcessComponentSetStrategy.CreateProcessModel());

		protected override bool UseFlowEngineMode => true;

		internal override bool HandleErrorsByTaskService => GlobalAppSettings.FeatureHandleProcessErrorsByTaskService;
		#endregion
		
		#region Properties: Internal
		internal Guid FlowSchemaUId { get; set; }
		
		/// <summary>
		/// None means each read falls back to the global feature setting. Assigning a value fixes
		/// the result for this instance.
		/// </summary>
		private Option<bool> _useMultiInstanceProcessParameterTracing = Option<bool>.None;
		internal bool UseMultiInstanceProcessParameterTracing {
			get {
				return _useMultiInstanceProcessParameterTracing
					.ValueOr(GlobalAppSettings.FeatureUseMultiInstanceProcessParameterTracing);
			}
			set {
				_useMultiInstanceProcessParameterTracing = Option<bool>.Some(value);
			}
		}

		private IProcessExecutionQueue _executionQueue;
		/// <summary>
		/// Created lazily. The queue gets a delegate for FlowSchema, so the schema is resolved only
		/// when the queue needs it. It also gets the current FlowVisitor, which is null when
		/// StorageModes lacks the flow-visitor flag.
		/// </summary>
		internal IProcessExecutionQueue ExecutionQueue {
			get {
				return _executionQueue ?? (_executionQueue = GetProcessExecutionQueue());
			}
			set {
				_executionQueue = value;
			}
		}
		
		private FlowVisitor _flowVisitor;
		/// <summary>
		/// When StorageModes lacks the flow-visitor flag, CreateFlowVisitor returns null. The
		/// getter then stays null and calls it again on each read.
		/// </summary>
		internal FlowVisitor FlowVisitor {
			get {
				return _flowVisitor ?? (_flowVisitor = CreateFlowVisitor());
			}
			set {
				_flowVisitor = value;
			}
		}
		#endregion

		#region Properties: Public
		/// <summary>
		/// Comes from the base schema, not from this instance.
		/// </summary>
		public override int MaxLoopCount => BaseProcessSchema.MaxLoopCount;
		#endregion
		
		#region Methods: Private

		/// <summary>
		/// Default engine factory of the strategy; an override can be supplied through the internal
		/// constructor.
		/// </summary>
		private static FlowEngine CreateFlowEngine(UserConnection userConnection) =>
			new FlowEngine(userConnection);

		/// <summary>
		/// Keeps the original order and returns an empty list, not null, when nothing matches. For
		/// example, parameters [A(const "5"), B(mapped)] with GetHasMetadataValue give [A].
		/// </summary>
		private static IEnumerable<ProcessSchemaParameter> GetNotEmptySchemaParametersCollection(
			IEnumerable<ProcessSchemaParameter> elementParameters, Func<ProcessSchemaParameter, bool> predicate)
		{
			var result = new LinkedList<ProcessSchemaParameter>();
			foreach (ProcessSchemaParameter item in elementParameters) {
				if (predicate(item)) {
					result.AddLast(item);
				}
			}
			return result;
		}

		/// <summary>
		/// True only when the value comes from Value or ConstValue and is not empty. While the
		/// performer-culture setting is on, non-serializable and localizable parameters are
		/// excluded here. Those are handled by InitializeNonSerializableParameters instead.
		/// </summary>
		private static bool GetHasMetadataValue(ProcessSchemaParameter parameter) {
			if (GlobalAppSettings.UsePerformerCultureInUserTask && GetHasNotSerializableValue(parameter)) {
				return false;
			}
			var sourceValue = parameter.SourceValue;
			var valueSource = sourceValue.Source;
			return (valueSource == ProcessSchemaParameterValueSource.Value ||
					valueSource == ProcessSchemaParameterValueSource.ConstValue) &&
				sourceValue.Value.IsNotNullOrEmpty();
		}

		/// <summary>
		/// A parameter counts as not serializable when its value cannot be serialized or when it is
		/// localizable.
		/// </summary>
		private static bool GetHasNotSerializableValue(ProcessSchemaParameter parameter) =>
			!parameter.IsValueSerializable || parameter.HasLocalizableValue;

		/// <summary>
		/// Attached to the executed event of non-terminate elements. Each completion re-enters the
		/// queue through ContinueFlow.
		/// </summary>
		private void OnProcessFlowElementExecuted(object sender, ProcessActivityAfterEventArgs e) {
			ContinueFlow(e);
		}
		
		/// <summary>
		/// Default GetAssembly of the strategy: the compiled assembly registered for this schema in
		/// the schema manager.
		/// </summary>
		private Assembly GetAssembly() => ProcessSchemaManager.GetAssembly(Schema.SchemaManagerItem);
		
		/// <summary>
		/// Replaces each default delegate only where the supplied strategy provides one, so a
		/// partial strategy mixes overrides with defaults.
		/// </summary>
		private void AssignStrategy(ProcessComponentSetStrategy processComponentSetStrategy) {
			if (processComponentSetStrategy.CompleteProcess != null) {
				ProcessComponentSetStrategy.CompleteProcess = processComponentSetStrategy.CompleteProcess;
			}
			if (processComponentSetStrategy.ForceGetFlowElementInstance != null) {
				ProcessComponentSetStrategy.ForceGetFlowElementInstance =
						processComponentSetStrategy.ForceGetFlowElementInstance;
			}
			if (processComponentSetStrategy.GetAssembly != null) {
				ProcessComponentSetStrategy.GetAssembly = processComponentSetStrategy.GetAssembly;
			}
			if (processComponentSetStrategy.GetNamespaceName != null) {
				ProcessComponentSetStrategy.GetNamespaceName = processComponentSetStrategy.GetNamespaceName;
			}
			if (processComponentSetStrategy.CreateProcessModel != null) {
				ProcessComponentSetStrategy.CreateProcessModel = processComponentSetStrategy.CreateProcessModel;
			}
			if (processComponentSetStrategy.CreateFlowEngine != null) {
				ProcessComponentSetStrategy.CreateFlowEngine = processComponentSetStrategy.CreateFlowEngine;
			}
		}

		/// <summary>
		/// Returns the existing instance when it has neither run nor reached Done or Cancelled.
		/// Otherwise it creates another instance and appends it to the list kept under the schema
		/// element UId. For example, a task named "Approve" that is already Done gets a second
		/// instance, its LoopCounter copied from the first, and the list then holds two entries. A
		/// name with no instance yet gets a new single-entry list.
		/// </summary>
		private ProcessFlowElement ForceGetFlowElementInstance(string schemaFlowElementName) {
			var flowElement = FindFlowElementByName(schemaFlowElementName);
			bool isFlowElementReExecution = false;
			if (flowElement != null) {
				isFlowElementReExecution = flowElement.IsExecuted ||
					(flowElement.Status == ProcessStatus.Done || flowElement.Status == ProcessStatus.Cancelled);
				if (!isFlowElementReExecution) {
					return flowElement;
				}
			}
			var newProcessFlowElement = CreateFlowElementInstance(schemaFlowElementName, isFlowElementReExecution);
			if (isFlowElementReExecution) {
				// Only reached on re-execution, which requires a found element, so flowElement is
				// not null here.
				newProcessFlowElement.LoopCounter = flowElement.LoopCounter;
			}
			Guid elementSchemaUId = newProcessFlowElement.SchemaElementUId;
			Collection<ProcessFlowElement> elements;
			if (FlowElements.TryGetValue(elementSchemaUId, out elements)) {
				elements.Add(newProcessFlowElement);
			} else {
				elements = new Collection<ProcessFlowElement> {newProcessFlowElement};
			}
			// Stores the new collection when the key was absent; for an existing key it stores the
			// same collection again.
			FlowElements[elementSchemaUId] = elements;
			return newProcessFlowElement;
		}

		/// <summary>
		/// Binds an element to this process. An existing UId is kept, so restored elements keep
		/// their identity. CreatedInSchemaUId is later checked by
		/// CompleteApplyingFlowElementsPropertiesData. Terminate events get no flow-continuation
		/// handler, because InitializeFlowElementInstance gives them OnTerminateProcessEventHandler
		/// instead.
		/// </summary>
		private void AssignProcessFlowElement(ProcessFlowElement element, BaseProcessSchemaElement schemaElement) {
			if (element.UId.IsEmpty()) {
				element.UId = Guid.NewGuid();
			}
			element.Owner = this;
			element.Name = schemaElement.Name;
			element.Type = schemaElement.TypeName;
			element.SchemaElementUId = schemaElement.UId;
			element.CreatedInSchemaUId = SchemaUId;
			if (!(element is ProcessTerminateEvent)) {
				element.ExecutedEventHandler += OnProcessFlowElementExecuted;
			}
		}

		/// <summary>
		/// Used when parameter initialization fails. The whole instance list for that schema
		/// element is replaced by this single element. The element is then marked Error and the
		/// error is written for both the process and the element.
		/// </summary>
		private void WriteErrorToProcessLog(ProcessFlowElement element, IProcessElementMetaInfo schemaElement,
			string description) {
			if (schemaElement is BaseProcessSchemaElement baseProcessSchemaElement) {
				AssignProcessFlowElement(element, baseProcessSchemaElement);
			}
			FlowElements[element.SchemaElementUId] = new Collection<ProcessFlowElement> {element};
			element.Status = ProcessStatus.Error;
			WriteElementError(element, description);
		}

		/// <summary>
		/// The process log status is set to Error first. A null element leaves only that
		/// process-level entry.
		/// </summary>
		private void WriteElementError(ProcessFlowElement element, string error) {
			UpdateOwnerStatus(UserConnection, this, ProcessStatus.Error, error);
			if (element != null) {
				element.UpdateStatusInLog(UserConnection, ProcessStatus.Error, error);
			}
		}
		
		/// <summary>
		/// Completion of a terminate event finishes the process through the strategy instead of
		/// continuing the flow.
		/// </summary>
		private void OnTerminateProcessEventHandler(object sender, ProcessActivityAfterEventArgs args) {
			ProcessComponentSetStrategy.CompleteProcess(this);
		}
		
		/// <summary>
		/// Wires handlers and then parameters. The exact-type check means only ProcessScriptTask
		/// itself, not a subclass, gets its Script. The Script is looked up on ProcessModel by a
		/// method name derived from the schema element name, and this creates the model on first
		/// need. Parameters are set only when the schema element carries parameter metadata.
		/// </summary>
		private void InitializeFlowElementInstance(BaseProcessSchemaElement schemaFlowElement,
			ProcessFlowElement processFlowElement, bool isReExecution, bool skipPropertiesInitialization) {
			AssignProcessFlowElement(processFlowElement, schemaFlowElement);
			if (processFlowElement is ProcessTerminateEvent) {
				processFlowElement.ExecutedEventHandler += OnTerminateProcessEventHandler;
			} else if (processFlowElement.GetType() == typeof(ProcessScriptTask)) {
				var processScriptTask = (ProcessScriptTask)processFlowElement;
				String schemaName = schemaFlowElement.Name;
				String scriptMethodName = FlowSchemaGeneratorUtilities.GetScriptMethodName(schemaName);
				processScriptTask.Script = ProcessModel.GetScriptTaskMethod(scriptMethodName);
			}
			var flowElementSchema = schemaFlowElement as IProcessElementMetaInfo;
			if (flowElementSchema != null) {
				InitializeFlowElementProperties(processFlowElement, flowElementSchema, isReExecution, skipPropertiesInitialization);
			}
		}

		/// <summary>
		/// New instances created by name read the full parameter set of their schema element, not
		/// only constant values.
		/// </summary>
		private ProcessFlowElement CreateFlowElementInstance(string schemaElementName, bool isReExecution) {
			var schemaElement = GetBaseSchemaElement(schemaElementName);
			var processFlowElement = ProcessElementFactory.CreateProcessElement(schemaElement);
			InitializeFlowElementInstance(schemaElement, processFlowElement, isReExecution, false);
			return processFlowElement;
		}

		/// <summary>
		/// The single-argument lookups use this process's own schema. WriteProcessParameters passes
		/// the owner's schema explicitly.
		/// </summary>
		private BaseProcessSchemaElement GetBaseSchemaElement(string schemaElementName) {
			return GetBaseSchemaElement(BaseProcessSchema, schemaElementName);
		}

		private BaseProcessSchemaElement GetBaseSchemaElement(BaseProcessSchema schema, string schemaElementName) {
			return schema.BaseElements.GetByName(schemaElementName);
		}
		
		private BaseProcessSchemaElement GetBaseSchemaElement(Guid schemaUId) {
			return GetBaseSchemaElement(BaseProcessSchema, schemaUId);
		}
		
		private BaseProcessSchemaElement GetBaseSchemaElement(BaseProcessSchema schema, Guid schemaUId) {
			return schema.BaseElements.GetByUId(schemaUId);
		}

		/// <summary>
		/// SenderName is set before anything else, so a completion reported through InternalContext
		/// names this element. When no parameters are passed, earlier ThrowEventArgs stay. Elements
		/// already in Error are skipped. An element whose Execute returns false without failing is
		/// added to the waiting user task collection.
		/// </summary>
		private void ExecuteFlowElement(ProcessFlowElement flowElement, object[] parameters = null) {
			InternalContext.SenderName = flowElement.Name;
			if (parameters != null) {
				InternalContext.ThrowEventArgs = parameters;
			}
			if (flowElement.Status == ProcessStatus.Error) {
				return;
			}
			if (TryExecuteSubProcess(flowElement)) {
				return;
			}
			if (!flowElement.Execute(InternalContext) && flowElement.Status != ProcessStatus.Error) {
				FillWaitingUserTaskCollection(flowElement);
			}
		}

		/// <summary>
		/// Skipped while the recorded FlowSchemaUId matches the current flow schema. For example,
		/// after the flow schema is regenerated, the first execution syncs the parameter map once
		/// and records the new UId, and later calls return at once.
		/// </summary>
		private void SynchronizeParametersMapInfo() {
			// Если потокам выполнения нельзя забирать состояние процесса, то актуализируем карту состояния текущим состянием.
			var flowSchema = FlowSchema;
			if (flowSchema.UId == FlowSchemaUId) {
				return;
			}
			InstanceParameterStore.SynchronizeParametersMapInfo(flowSchema);
			FlowSchemaUId = flowSchema.UId;
		}
		
		/// <summary>
		/// The queue shares this instance's UId, parameter store, lazy flow schema, flow visitor
		/// and storage modes.
		/// </summary>
		private IProcessExecutionQueue GetProcessExecutionQueue() {
			return new ProcessExecutionQueue(UId, ProcessServiceProvider.FlowSchemaStateService,
					InstanceParameterStore, () => FlowSchema, FlowVisitor, StorageModes);
		}

		/// <summary>
		/// Whether published flow-schema UId parameter values are generated follows the parameter
		/// data optimization flag.
		/// </summary>
		private FlowSchema GetFlowSchema() {
			var currentUser = UserConnection.CurrentUser;
			bool generatePublishedFlowSchemaUIdParameterValues =
				StorageModes.HasFlag(ProcessDataStorageModes.UseProcessParameterDataOptimization);
			return BaseProcessSchema.ForceGetFlowSchema(currentUser.ContactId, generatePublishedFlowSchemaUIdParameterValues);
		}

		/// <summary>
		/// Non-process elements return false and take the normal Execute path. A nested instance of
		/// this type gets its parameters through a reader built with IsReExecution set and its
		/// element's flow context, and is started through Start(reader). Any other process type is
		/// executed with a fresh context that points at it. Both process paths return true, so the
		/// caller does not add a waiting entry.
		/// </summary>
		private bool TryExecuteSubProcess(ProcessFlowElement flowElement) {
			var process = flowElement as Process;
			if (process == null) {
				return false;
			}
			var subProcessComponentSet = process as ProcessComponentSet;
			// Не можем интерпретировать сами, поэтому не заполняем очередь ожидания выполнения элементов.
			if (subProcessComponentSet != null) {
				var subProcessElementSchema = (IProcessElementMetaInfo)process.GetSchemaElement();
				var options = new ElementParametersReaderOptions {
					IsReExecution = true,
					FlowContext = flowElement.FlowContext,
				};
				var parametersDataReader = ValueProvider.CreateParameterValueReader(subProcessElementSchema, options);
				subProcessComponentSet.Start(parametersDataReader);
				return true;
			}
			var context = new ProcessExecutingContext(UserConnection) {
				Process = process,
			};
			flowElement.Execute(context);
			return true;
		}


		/// <summary>
		/// Creates the generated wrapper by reflection, with a case-sensitive type name and this
		/// process as the only constructor argument. Assembly.CreateInstance returns null when the
		/// type is missing, and that case becomes a NullOrEmptyException whose localized message
		/// includes the schema name.
		/// </summary>
		private IProcessModel CreateProcessModel() {
			Assembly processLibrary = ProcessComponentSetStrategy.GetAssembly();
			string processMethodsWrapperName = FlowSchemaGeneratorUtilities.GetClassNameProcessMethodsWrapper(BaseProcessSchema);
			string namespaceName = ProcessComponentSetStrategy.GetNamespaceName();
			string typeFullName = string.Join(".", namespaceName,
					processMethodsWrapperName);
			object sender = this;
			var parameters = new object[] {sender};
			var processModel = processLibrary.CreateInstance(typeFullName, false, BindingFlags.CreateInstance, null,
					parameters, CultureInfo.InvariantCulture, null) as IProcessModel;
			if (processModel == null) {
				throw new NullOrEmptyException(string.Format(
						(string)new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ProcessSchemaNotPublished.ProcessName"), Schema.Name));
			}
			return processModel;
		}
		
		/// <summary>
		/// Copies each value read from dataReader into this instance's parameter store.
		/// </summary>
		private void InitParameterValues(IProcessParametersDataReader dataReader) {
			IDataWriter parameterValuesWriter = CreateParametersDataWriter();
			var writer = (IProcessInstanceParametersDataWriter)parameterValuesWriter;
			ReadPropertiesData<IProcessParametersDataReader>(dataReader, writer.CopyCurrentValue);
		}

		/// <summary>
		/// Читает параметров процесса (экземпляр интерпретатора), изменёных в процессе (экземпляр интерпретированного).
		/// Считанные значения записываются в интерпретатора –- владельца процесса.
		/// </summary>
		/// <param name="subProcessElementSchema">Схема элемента процесса, из которого читаются параметры.</param>
		private void WriteParametersToInterpretedOwner(IProcessElementMetaInfo subProcessElementSchema) {
			// Values count as a re-execution unless this process is Done. The writer comes from
			// the owner's value provider. When the owner has nothing to write for this sub-process
			// element, nothing is copied.
			var options = new ParametersWriterOptions {
				IsReExecution = Status != ProcessStatus.Done,
				FlowContextId = FlowContextId,
				DataWriterSettings = ProcessParametersDataWriterSettings
			};
			Option<IProcessInstanceParametersDataWriter> parametersDataWriter = 
				Owner.ValueProvider.CreateParameterValueWriter(subProcessElementSchema, options);
			if (!parametersDataWriter.HasValue) {
				return;
			}
			using (var writer = parametersDataWriter.Value) {
				IProcessParametersDataReader reader = ValueProvider.CreateParameterValueReader(Guid.Empty,
					BaseProcessSchema.ForceGetParameters(), options.IsReExecution);
				// The reader covers this process's own schema parameters. The loop ends when Read
				// returns a blank name.
				while (reader.Read().IsNotNullOrWhiteSpace()) {
					writer.CopyCurrentValue(reader);
				}
			}
		}

		/// <summary>
		/// Parameter metadata of this process's own schema, used by the typed get and set methods.
		/// </summary>
		private ProcessSchemaParameterCollection GetParametersMetaInfo() {
			return BaseProcessSchema.ForceGetParameters();
		}

		#region Override: InitializeParameters | Override-Replaced: InitializeFlowElementProperties

		/// <summary>
		/// Nested instances of this type are skipped, since their parameters come through Start and
		/// InitParameterValues. For activities, performer assignment is prepared first, so the
		/// reader options carry the performer parameter UId and id. Any exception is caught by
		/// TryInitParameters, which logs it and marks the element as failed.
		/// </summary>
		private void InitializeFlowElementProperties(ProcessFlowElement flowElement, IProcessElementMetaInfo schemaElement,
				IEnumerable<ProcessSchemaParameter> parameters, bool isReExecution) {
			if (flowElement is ProcessComponentSet) {
				return;
			}
			var options = new ParametersReaderOptions {
				SchemaElementUId = schemaElement.UId,
				Parameters = parameters,
				IsReExecution = isReExecution
			};
			TryInitParameters(flowElement, () => schemaElement, () => {
					ProcessActivity processActivity = flowElement as ProcessActivity;
					if (processActivity != null) {
						processActivity.IsReExecution = isReExecution;
						processActivity.InitializePerformerAssignment();
						options.PerformerParameterUId = processActivity.ElementSchema
								?.PerformerAssignmentOptions?.PerformerParameterUId;
						options.PerformerId = processActivity.PerformerAssignmentOptions?.PerformerId;
					}
					using (var parametersDataReader = (DataReader)ValueProvider.CreateParameterValueReader(options)) {
						flowElement.InitializeParameters(parametersDataReader);
					}
				});
		}

		/// <summary>
		/// With useOnlySchemaValues, only parameters that have constant schema values are read
		/// again, and an empty result skips the reader entirely. For example, a restored element
		/// with one constant parameter and two mapped ones re-applies just the constant, leaving
		/// restored values for the other two.
		/// </summary>
		private void InitializeFlowElementProperties(ProcessFlowElement flowElement, IProcessElementMetaInfo schemaFlowElement,
			bool isReExecution, bool useOnlySchemaValues) {
			IEnumerable<ProcessSchemaParameter> currentSchemaElementParameters = schemaFlowElement.ForceGetParameters();
			if (useOnlySchemaValues) {
				currentSchemaElementParameters = GetNotEmptySchemaParametersCollection(currentSchemaElementParameters,
						GetHasMetadataValue);
				if (currentSchemaElementParameters.IsNullOrEmpty()) {
					return;
				}
			}

			InitializeFlowElementProperties(flowElement, schemaFlowElement, currentSchemaElementParameters, isReExecution);
		}
		
		/// <summary>
		/// Reads only non-serializable or localizable parameters, as a first execution. An element
		/// with none of these is left untouched.
		/// </summary>
		private void InitializeNonSerializableParameters(ProcessFlowElement element,
			IProcessElementMetaInfo schemaElement) {
			IEnumerable<ProcessSchemaParameter> parameters = schemaElement.ForceGetParameters();
			parameters = GetNotEmptySchemaParametersCollection(parameters, GetHasNotSerializableValue);
			if (!parameters.IsNullOrEmpty()) {
				InitializeFlowElementProperties(element, schemaElement, parameters, isReExecution: false);
			}
		}

		/// <summary>
		/// Elements whose schema element is not an IParametrizedProcessSchemaElement are left
		/// unchanged.
		/// </summary>
		private void InitializeFlowElementPropertiesInternal(ProcessFlowElement flowElement,
				bool initOnlyNonSerializableParameters) {
			var schemaFlowElement = GetBaseSchemaElement(flowElement.SchemaElementUId) as IParametrizedProcessSchemaElement;
			if (schemaFlowElement != null) {
				if (initOnlyNonSerializableParameters) {
					InitializeNonSerializableParameters(flowElement, schemaFlowElement);
				} else {
					InitializeFlowElementProperties(flowElement, schemaFlowElement, isReExecution: false, useOnlySchemaValues: false);
				}
			}
		}
		
		#endregion

		#endregion

		#region Metodhs: private

		
		/// <summary>
		/// Shared by RunFlowElement and Execute(string). The flow context is attached before
		/// execution so that the element's parameters and completion are tied to that flow.
		/// </summary>
		private void Execute(string elementName, FlowContext flowContext) {
			// Актуализируем карту состояния текущим состянием для потоков, которые не могут забирать его в начале выполнения.
			SynchronizeParametersMapInfo();
			ProcessFlowElement processFlowElement = ProcessComponentSetStrategy.ForceGetFlowElementInstance(elementName);
			processFlowElement.FlowContext = flowContext;
			ExecuteFlowElement(processFlowElement);
		}

		#endregion
		
		#region Override
		
		/// <summary>
		/// Parameter values from the options are written before any flow runs. A plain start
		/// registers the process and drains the queue through TryStartProcess. An element start
		/// requires a non-empty SchemaElementUId, which is checked with CheckArgumentEmpty. That
		/// element is then created or reused, prepared, executed, and the properties data is
		/// persisted.
		/// </summary>
		private protected override void InternalRun(StartProcessOptions options) {
			InitializeProcessComponentSetParameters(options.ParameterValues, options.UseSerializableObjectJson);
			BaseProcessSchema baseSchema = BaseProcessSchema;
			if (TryStartProcess(options, out StartElementOptions startElementOptions)) {
				return;
			}
			Guid schemaElementUId = startElementOptions.SchemaElementUId;
			ValidateUtilities.CheckArgumentEmpty(schemaElementUId, SchemaElementUIdParameterName);
			BaseProcessSchemaElement schemaElement = baseSchema.BaseElements.GetByUId(schemaElementUId);
			// Актуализируем карту состояния текущим состянием для потоков, которые не могут забирать его в начале выполнения.
			SynchronizeParametersMapInfo();
			ProcessFlowElement processFlowElement =
					ProcessComponentSetStrategy.ForceGetFlowElementInstance(schemaElement.Name);
			// A process started at an element (a start signal or timer) is registered as a whole start registers it.
			RegisterInDB(UserConnection, ProcessStatus.Running);
			InitElementForStart(startElementOptions, processFlowElement);
			ExecuteFlowElement(processFlowElement);
			WritePropertiesData();
		}

		/// <summary>
		/// Only a top-level process, or one owned by another instance of this type, runs the
		/// context-based Execute, creating InternalContext on first need. Recording FlowSchemaUId
		/// afterwards makes the next SynchronizeParametersMapInfo a no-op until the flow schema
		/// changes.
		/// </summary>
		private protected override void Register() {
			if (Owner == null || Owner is ProcessComponentSet) {
				Execute(InternalContext ??= new ProcessExecutingContext(UserConnection) { Process = this });
			}
			FlowSchemaUId = FlowSchema.UId;
		}
		
		/// <summary>
		/// Pending queue work is cancelled after the base handling.
		/// </summary>
		private protected override void OnCancellationRequested() {
			base.OnCancellationRequested();
			ExecutionQueue.OnCancelRequested();
		}

		/// <summary>
		/// In optimization mode the store comes from the container's factory. UId is passed as a
		/// delegate, so the store reads whatever id the instance has at the time of use.
		/// </summary>
		private protected override IProcessInstanceParameterStore GetInstanceParameterStore() {
			if (!StorageModes.HasFlag(ProcessDataStorageModes.UseProcessParameterDataOptimization)) {
				return base.GetInstanceParameterStore();
			}
			return CoreApiContainer
				.Resolve<ProcessParameterStoreFactory>()(() => UId, DataStorage, BaseProcessSchema, FlowSchema);
		}
		
		/// <summary>
		/// The flow visitor is stored as UTF-8 JSON only when its storage flag is set and a visitor
		/// exists. Otherwise FlowVisitor is set to a zero-length byte array.
		/// </summary>
		private protected override ProcessData CreateProcessData(UserConnection userConnection) {
			ProcessData processData = base.CreateProcessData(userConnection);
			processData.StorageModes = StorageModes;
			string flowVisitorJson = StorageModes.HasFlag(ProcessDataStorageModes.StoreFlowVisitorInSysProcessData) &&
					FlowVisitor != null
				? FlowVisitor.Serialize()
				: string.Empty;
			processData.FlowVisitor = Encoding.UTF8.GetBytes(flowVisitorJson);
			return processData;
		}
		
		/// <summary>
		/// Persisting goes to the instance parameter store only.
		/// </summary>
		private protected override void PersistParameterValues() {
			InstanceParameterStore.PersistParameterValues();
		}
		
		/// <summary>
		/// After restore, instances created in this schema get OnProcessFlowElementExecuted as
		/// their only handler; assignment replaces any earlier ones. Instances whose
		/// CreatedInSchemaUId differs are left as they are.
		/// </summary>
		protected override void CompleteApplyingFlowElementsPropertiesData() {
			base.CompleteApplyingFlowElementsPropertiesData();
			foreach (KeyValuePair<Guid, Collection<ProcessFlowElement>> sameSchemaElementsInstances in FlowElements) {
				foreach (ProcessFlowElement processFlowElement in sameSchemaElementsInstances.Value) {
					if (processFlowElement.CreatedInSchemaUId == SchemaUId) {
						processFlowElement.ExecutedEventHandler = OnProcessFlowElementExecuted;
					}
				}
			}
		}

		/// <summary>
		/// The context is pointed at this process after the base preparation.
		/// </summary>
		protected override void PrepareStart(ProcessExecutingContext context) {
			base.PrepareStart(context);
			context.Process = this;
		}
		
		/// <summary>
		/// A finished or cancelled process creates nothing, and an unknown schema element UId also
		/// yields false. Otherwise a bare element is created with no restored data.
		/// </summary>
		protected override bool TryCreateFlowElementInstance(string propertyName, Guid schemaElementUId,
				out ProcessFlowElement processFlowElement) {
			processFlowElement = null;
			if (Status == ProcessStatus.Done || Status == ProcessStatus.Cancelled) {
				return false;
			}
			BaseProcessSchemaElement schema = BaseProcessSchema.BaseElements.FindByUId(schemaElementUId);
			if (schema == null) {
				return false;
			}
			return TryCreateProcessElement(schema, null, out processFlowElement);
		}

		/// <summary>
		/// Only sub-processes write back. The element that represents this process is found in the
		/// owner's schema by SchemaElementUId. When that element declares no parameters, nothing is
		/// read.
		/// </summary>
		protected override void WriteProcessParameters() {
			if (Owner == null) {
				return;
			}
			BaseProcessSchema baseSchema = Owner.BaseProcessSchema;
			var subProcessElementSchema = (IProcessElementMetaInfo) GetBaseSchemaElement(baseSchema, SchemaElementUId);
			if (subProcessElementSchema.ForceGetParameters().IsNullOrEmpty()) {
				return;
			}
			Owner.ReadSubProcessParameters(subProcessElementSchema, this);
		}
		
		/// <summary>
		/// The base reads its own values first. The token collection is read item by item into
		/// BackgroundTokens, and a token id that is already present makes Dictionary.Add throw.
		/// </summary>
		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
			switch (reader.CurrentName) {
				case FlowSchemaUIdPropertyName:
					FlowSchemaUId = reader.GetGuidValue();
					break;
				case ProcessBackgroundTokensPropertyName:
					while (reader.ReadNextCollectionItem()) {
						var token = new ProcessBackgroundToken();
						token.ReadPropertiesData(reader);
						BackgroundTokens.Add(token.Id, token);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Keeps the source element's UId. The cast throws InvalidCastException when processElement
		/// is not a Process.
		/// </summary>
		protected internal override void Assign(ProcessFlowElement processElement) {
			base.Assign(processElement);
			UId = processElement.UId;
			IsLogging = processElement.IsLogging;
			SerializeToDB = processElement.SerializeToDB;
			var process = (Process)processElement;
			SerializeToMemory = process.SerializeToMemory;
		}

		/// <summary>
		/// Converts the value to the parameter's declared type and uses that type's default as the
		/// default value. The default is cast to T, so T must be compatible with the declared type.
		/// The dynamic arguments let WriteValue pick its overload from the runtime types.
		/// </summary>
		protected internal override void SetParameterValue<T>(string parameterName, T value) {
			ProcessSchemaParameterCollection parameters = GetParametersMetaInfo();
			ProcessSchemaParameter parameter = parameters.GetByName(parameterName);
			using (IDataWriter writer = CreateParametersDataWriter(parameters)) {
				Type valueType = parameter.DataValueType.ValueType;
				T defaultValue = (T)valueType.GetDefValue();
				object typedValue = DataTypeUtilities.ValueAsType(value, valueType);
				writer.WriteValue(parameter.Name, (dynamic)typedValue, (dynamic)defaultValue);
			}
		}

		/// <summary>
		/// The value is looked up by the parameter's UId. A null value gives default(T); for
		/// example, an int parameter with no value returns 0.
		/// </summary>
		protected internal override T GetParameterValue<T>(string parameterName) {
			var mapInfo = new ProcessParameterMapInfo(GetParametersMetaInfo().GetByName(parameterName).UId.ToString());
			object value = ValueProvider.GetParameterValue(mapInfo, false);
			if (value != null) {
				return DataTypeUtilities.ValueAsType<T>(value);
			}
			return default(T);
		}
		
		internal override void ClearProcessData() {
			// The base hands the values on before the stored data is cleared.
			base.ClearProcessData();
			// Данные, которые хранил интерпретированный процесс (DorraVex.Core.ProcessEngine.ProcessInstanceParameterMemoryStore),
			// не переносятся. Удаляются сохранённые в БД. Данные потока, которые хранил интерпретатор (DorraVex.Core.ProcessEngine.ProcessFlowElementInstanceParameterStore) для интерпретированного процесса,
			// удаляются в любом случае.
			InstanceParameterStore.RemoveParameterValues();
			// The flow visitor is removed from the state service only when it was not kept in the
			// process data.
			if (!StorageModes.HasFlag(ProcessDataStorageModes.StoreFlowVisitorInSysProcessData)) {
				ProcessServiceProvider.InternalFlowEngineStateService.RemoveFlowVisitor(UId);
			}
			// Element instances are dropped only when the feature setting is on.
			if (GlobalAppSettings.FeatureClearFlowElementsInProcessComponentSet) {
				FlowElements.Clear();
			}
		}
		
		/// <summary>
		/// Goes through the strategy, so an overridden lookup also applies here.
		/// </summary>
		internal override ProcessFlowElement ForceGetProcessFlowElement(string schemaElementName) {
			return ProcessComponentSetStrategy.ForceGetFlowElementInstance(schemaElementName);
		}

		/// <summary>
		/// Writer bound to one element's UId over the instance parameter store, using the
		/// process-level writer settings.
		/// </summary>
		internal override DataWriter CreateParametersDataWriter(Guid schemaElementUId, IEnumerable<ProcessSchemaParameter> parameters) {
			return new ProcessInstanceParametersDataWriter(
				ProcessParametersDataWriterSettings, schemaElementUId, parameters, InstanceParameterStore);
		}

		/// <summary>
		/// Process-level writer over the instance parameter store, with no element UId.
		/// </summary>
		internal override IDataWriter CreateParametersDataWriter(IEnumerable<ProcessSchemaParameter> parameters) {
			return new ProcessInstanceParametersDataWriter(
				ProcessParametersDataWriterSettings, parameters, InstanceParameterStore);
		}

		/// <summary>
		/// Only nested instances of this type copy their parameters back into this owner; other
		/// process types are ignored here.
		/// </summary>
		internal override void ReadSubProcessParameters(IProcessElementMetaInfo subProcessElementSchema, Process subProcessElementInstance) {
			if (subProcessElementInstance is ProcessComponentSet subProcessComponentSet) {
				subProcessComponentSet.WriteParametersToInterpretedOwner(subProcessElementSchema);
			}
		}
		
		/// <summary>
		/// Интерпретирует вложенный в интерпретатор процесс. Если процесс является суперпроцессом, то полученные
		/// параметры записываются в сабпроцесс.
		/// </summary>
		internal override bool InternalExecuteProcess(ProcessExecutingContext context) {
			// Without an owner, or with an interpretable owner, the base path is used. Otherwise
			// the process is registered, its memory store persisted and its queue drained. The
			// result is true only if the process reached Done during this call; a flow that stops
			// at a waiting task returns false.
			if (Owner?.CanBeInterpreted ?? true) {
				return base.InternalExecuteProcess(context);
			}
			Register();
			PersistMemoryParameterStore();
			Start();
			return Status == ProcessStatus.Done;
		}
		
		/// <summary>
		/// After the base setup, the instance store is switched to memory mode. Its returned store
		/// replaces ProcessParameterStore only when it is not null.
		/// </summary>
		internal override void InitMemoryParameterStore() {
			base.InitMemoryParameterStore();
			var persistDataParameterStore = InstanceParameterStore.EnterInMemoryMode();
			if (persistDataParameterStore != null) {
				ProcessParameterStore = persistDataParameterStore;
			}
		}
		
		internal override void ActualizeProcessElement(ProcessFlowElement element) {}
		
		/// <summary>
		/// A null result from the factory gives false. When restored data is given,
		/// IsRestoringState follows the feature setting during initialization and is reset in
		/// finally, even if initialization throws. Only constant schema values are re-applied, so
		/// restored values are not overwritten by mapped ones.
		/// </summary>
		internal override bool TryCreateProcessElement(BaseProcessSchemaElement elementSchema, BaseProcessData elementData,
				out ProcessFlowElement processElement) {
			processElement = ProcessElementFactory.CreateProcessElement(elementSchema);
			if (processElement == null) {
				return false;
			}
			if (elementData != null) {
				processElement.IsRestoringState = GlobalAppSettings.FeatureUseFirstInitializeBasicProperties;
				InitializeProcessElement(processElement, elementData);
			}
			try {
				InitializeFlowElementInstance(elementSchema, processElement, false, true);
			} finally {
				processElement.IsRestoringState = false;
			}
			return true;
		}
		
		/// <summary>
		/// Finished or cancelled sub-process data yields null. StorageModes is copied before
		/// InitFlowVisitor because CreateFlowVisitor decides from those flags whether any visitor
		/// is built. Restoring state is reset in finally, as in TryCreateProcessElement.
		/// </summary>
		internal override Process CreateSubProcess(BaseProcessSchemaElement subProcessElementSchema,
				BaseProcessSchema subProcessSchema, ProcessData processData) {
			if (processData.Status == ProcessStatus.Done || processData.Status == ProcessStatus.Cancelled) {
				return null;
			}
			Process subProcess = ProcessElementFactory.CreateSubProcess(subProcessElementSchema, subProcessSchema);
			subProcess.StorageModes = processData.StorageModes;
			if (subProcess is ProcessComponentSet processComponentSet) {
				processComponentSet.InitFlowVisitor(processData.FlowVisitor);
			}
			subProcess.IsRestoringState = GlobalAppSettings.FeatureUseFirstInitializeBasicProperties;
			InitializeProcessElement(subProcess, processData);
			try {
				InitializeFlowElementInstance(subProcessElementSchema, subProcess, false, true);
			} finally {
				subProcess.IsRestoringState = false;
			}
			return subProcess;
		}
		
		/// <summary>
		/// An unknown token id is logged and ignored. The token is removed and persisted before the
		/// flow continues, so a second completion for the same id takes the not-found branch. The
		/// flow then resumes as a successful completion named after the token, in the token's flow
		/// context.
		/// </summary>
		internal override void CompleteBackgroundToken(Guid tokenId) {
			if (!BackgroundTokens.TryGetValue(tokenId, out var token)) {
				ProcessFlowElement.Log.Error($"Background token {tokenId} not found in {this}");
				return;
			}
			CommonProcessUtilities.ObsoleteSetExecutedByService(this);
			ShowExecutionPage = false;
			BackgroundTokens.Remove(tokenId);
			
			ForceWritePropertiesDataToDB();
			InternalContext.SenderName = token.Name;
			OnProcessFlowElementExecuted(this, new ProcessActivityAfterEventArgs {
				Context = InternalContext,
				Result = true,
				FlowContextId = token.FlowContextId
			});
		}
		
		/// <summary>
		/// Writes the element's properties into the instance store through a writer bound to its
		/// schema element. The cast throws when that schema element has no parameter metadata.
		/// </summary>
		internal override void WriteElementParameters(ProcessActivity element)
		{
			BaseProcessSchema baseSchema = BaseProcessSchema;
			Guid schemaElementUId = element.SchemaElementUId;
			ProcessSchemaParameterCollection parameters = 
				((IProcessParametersMetaInfo)baseSchema.BaseElements.GetByUId(schemaElementUId)).ForceGetParameters();
			using (DataWriter parameterValueWriter = CreateParametersDataWriter(schemaElementUId, parameters)) {
				element.WritePropertiesData(parameterValueWriter);
			}
		}

		/// <summary>
		/// Only with the performer-culture setting on, and then only non-serializable parameters
		/// are read again.
		/// </summary>
		internal override void InitializeNotSerializedProperties(ProcessFlowElement flowElement) {
			if (GlobalAppSettings.UsePerformerCultureInUserTask) {
				InitializeFlowElementPropertiesInternal(flowElement, initOnlyNonSerializableParameters: true);
			}
		}

		/// <summary>
		/// The flow visitor is rebuilt from the stored bytes after the base properties are applied.
		/// </summary>
		internal override void SetProcessProperties(ProcessData processData) {
			base.SetProcessProperties(processData);
			InitFlowVisitor(processData.FlowVisitor);
		}

		#endregion

		#region Methods: Internal
		
		/// <summary>
		/// The entity id must not be empty. The element must be a ProcessStartSignalEvent, or the
		/// cast throws, and it gets the record id before it runs.
		/// </summary>
		internal virtual void Execute(string elementName, Guid entityId) {
			ValidateUtilities.CheckArgumentEmpty(entityId, "entityId");
			// Актуализируем карту состояния текущим состянием для потоков, которые не могут забирать его в начале выполнения.
			SynchronizeParametersMapInfo();
			ProcessFlowElement processFlowElement = ProcessComponentSetStrategy.ForceGetFlowElementInstance(elementName);
			((ProcessStartSignalEvent)processFlowElement).RecordId = entityId;
			ExecuteFlowElement(processFlowElement);
		}
		
		/// <summary>
		/// The result is null when StorageModes lacks the flow-visitor flag.
		/// </summary>
		internal void InitFlowVisitor(byte[] bytes) => FlowVisitor = CreateFlowVisitor(bytes);

		[Obsolete("7.17.3 | Method is not in use and will be removed in upcoming releases")]
		internal StartProcessData ObsoleteRegister() {
			Register();
			return new StartProcessData {
				ProcessComponentSet = this,
				FlowSchema = ProcessServiceProvider.InternalFlowEngineStateService
					.FindFlowSchema(BaseProcessSchema.Id)
			};
		}

		/// <summary>
		/// Used as the exception filter in TryProcessQueue. Only these four request kinds turn
		/// exceptions into error messages, and exceptions from any other item leave TryProcessQueue
		/// after its finally block.
		/// </summary>
		internal virtual bool GetIsHandleExecutionErrorsEnabled(object queueItem) =>
			(queueItem is CheckGatewayConditionsRequest) || (queueItem is
				ValueTuple<ActualizeResultParametersRequest, UpdateProcessElementLogRequest>) ||
			(queueItem is CancelElementsRequest) || (queueItem is GetIterationsCountRequest);

		/// <summary>
		/// A null or empty map writes nothing. Values are parsed against the base schema's
		/// parameters, and useSerializableObjectJson is passed through to that parsing.
		/// </summary>
		internal void InitializeProcessComponentSetParameters(IReadOnlyDictionary<string, string> nameValueMap, 
				bool useSerializableObjectJson) {
			if (nameValueMap.IsNullOrEmpty()) {
				return;
			}
			// The values given are written even for parameters that no element maps, so they are read back as given.
			using (var writer = new ProcessInstanceParametersDataWriter(new ProcessParametersDataWriterSettings {
					WriteDefValues = true, ForceWrite = true }, BaseProcessSchema.ForceGetParameters(), InstanceParameterStore)) {
				ProcessParameterDataUtils.InitializeParameterValues(nameValueMap,
					BaseProcessSchema, writer, useSerializableObjectJson);
			}
		}
		
		/// <summary>
		/// Only schema parameters whose names are keys in the map are written, and extra keys are
		/// ignored. For example, {"Amount": 5, "Foo": 1} against a schema with just Amount writes
		/// Amount with the declared type's default as the default value.
		/// </summary>
		internal virtual void InitializeProcessComponentSetParameters(IReadOnlyDictionary<string, object> nameValueMap) {
			if (nameValueMap.IsNullOrEmpty()) {
				return;
			}
			var parameters = BaseProcessSchema.ForceGetParameters();
			using (var writer = CreateParametersDataWriter(parameters)) {
				foreach (var schemaParameter in parameters) {
					if (!nameValueMap.TryGetValue(schemaParameter.Name, out var value)) {
						continue;
					}
					var paramType = schemaParameter.DataValueType.ValueType;
					var paramDefaultValue = paramType.GetDefValue();
					writer.WriteValue(schemaParameter.Name, paramType, value, paramDefaultValue);
				}
			}
		}
		
		/// <summary>
		/// Only activities can be cancelled. A missing element, or an element of another type, only
		/// produces a warning.
		/// </summary>
		internal virtual void CancelElementExecuting(string flowElementName) {
			ProcessFlowElement flowElement = FindFlowElementByName(flowElementName);
			if(flowElement is ProcessActivity flowElementAsActivity) {
				flowElementAsActivity.CancelExecuting();
			} else if(flowElement == null) {
				_log.WarnFormat("Can't find element '{0}' of process '{1}'!", flowElementName, InstanceUId);
			} else {
				_log.WarnFormat("Element '{0}' of process '{1}' is not of type ProcessActivity, but of type '{2}'",
					flowElementName, InstanceUId, flowElement.GetType().Name);
			}
		}

		/// <summary>
		/// Перезаписывает параметры в память (экземпляр интерпретатора) из хранилища, если в настройках возможна декомпозиция параметров.
		/// </summary>
		/// <remarks>
		/// Параметры, сохранённые в хранилище, могут быть декомпозированы до выполнения процесса и иметь
		/// заранее определённые идентификаторы. Для работы в памяти необходимо, чтобы идентификаторы были
		/// случайными, чтобы избежать пересечений (например, при работе с массивами).
		/// </remarks>
		internal void PersistMemoryParameterStore() {
			// A null result leaves the current ProcessParameterStore in place.
			var persistDataParameterStore = InstanceParameterStore.PersistParameterValuesOld();
			if (persistDataParameterStore != null) {
				ProcessParameterStore = persistDataParameterStore;
			}
		}
		
		/// <summary>
		/// Looks up the after-save method by name on the process model and invokes it with the
		/// saved entity.
		/// </summary>
		internal void OnAfterActivitySave(string methodName, Entity entity) {
			ProcessModel.GetAfterActivitySaveMethod(methodName)(entity);
		}

		/// <exception cref="NullOrEmptyException"/>
		internal virtual void RunFlowElement(string elementName, FlowContext flowContext) {
			// The element runs only while execution may continue, but properties data is written
			// in either case.
			if (GetContinueExecutingAllowed()) {
				Execute(elementName, flowContext);
			}
			WritePropertiesData();
		}

		/// <summary>
		/// Iteration counts exist only for collection readers. For example, an element without a
		/// collection parameter yields 0.
		/// </summary>
		internal virtual int GetElementIterationsCount(Guid elementUId) {
			var schema = (IProcessElementMetaInfo)BaseProcessSchema.BaseElements.GetByUId(elementUId);
			var options = new ElementParametersReaderOptions {
				IsIterationCountReaderRequired = true
			};
			Option<IProcessParametersDataReader> parametersDataReader =
				ValueProvider.CreateParameterValueReader(schema, options);
			Option<ProcessInstanceCollectionParametersDataReader> collectionParametersDataReader =
				parametersDataReader.As<ProcessInstanceCollectionParametersDataReader>();
			return collectionParametersDataReader
				.Map(r => r.GetIterationsCount())
				.ValueOr(0);
		}
		
		/// <summary>
		/// Register requests are logged as Running and then traced. Update requests use their own
		/// status to decide whether logging is skipped. The schema element must be a
		/// ProcessSchemaFlowNode, or the cast throws.
		/// </summary>
		internal virtual void WriteElementInLog(BaseProcessElementLogRequest baseRequest) {
			var schemaElement = (ProcessSchemaFlowNode)BaseProcessSchema.BaseElements.GetByUId(baseRequest.SchemaElementUId);
			if (baseRequest is RegisterProcessElementLogRequest request && 
				!ShouldSkipWriteLog(ProcessStatus.Running, schemaElement.IsLogging)) {
				RegisterElementInLog(request);
				TraceExecuting(request, schemaElement);
			} else if (baseRequest is UpdateProcessElementLogRequest updateElementLogRequest &&
					!ShouldSkipWriteLog(updateElementLogRequest.Status, schemaElement.IsLogging)) {
				UpdateElementInLog(updateElementLogRequest);
			}
		}

		/// <summary>
		/// Registers first, then lets the owner copy the given values in. The owner must be an
		/// instance of this type, or the cast throws. A failed copy is written as an error and the
		/// queue is not started. An empty reader copies nothing but the queue still starts.
		/// </summary>
		internal virtual void Start(Option<IProcessParametersDataReader> parametersDataReader) {
			Register();
			var parentProcess = (ProcessComponentSet)Owner;
			if (parentProcess.TryInitParameters(this, () => (IProcessElementMetaInfo)GetSchemaElement(), () => {
				parametersDataReader.ExecuteIfHasValue(InitParameterValues);
			})) {
				Start();
			}
		}
		
		/// <summary>
		/// The token is stored and persisted before the command is sent, so CompleteBackgroundToken
		/// can find it by id when the command comes back. The command carries this instance's UId
		/// and LockKey.
		/// </summary>
		internal virtual void ExecuteBackgroundToken(string tokenName, Guid flowContextId)
		{
			var newToken = new ProcessBackgroundToken {
				Name = tokenName,
				FlowContextId = flowContextId
			};
			BackgroundTokens.Add(newToken.Id, newToken);
			ForceWritePropertiesDataToDB();
			BusUtils.GetMessageBus(UserConnection).SendToIncoming(new CompleteBackgroundTokenCommand {
				TokenId = newToken.Id,
				LockKey = LockKey,
				ProcessUId = UId,
			});
		}

		/// <summary>
		/// Results are actualized only through a collection writer; any other case is logged at
		/// debug level and returns without tracing.
		/// </summary>
		internal virtual void ActualizeMiElementResultParameters(ActualizeResultParametersRequest request) {
			Guid schemaElementUId = request.SchemaElementUId;
			BaseProcessSchemaElement baseSchemaElement = GetBaseSchemaElement(schemaElementUId);
			var schemaElement = baseSchemaElement as IProcessElementMetaInfo;
			var options = new ParametersWriterOptions {
				FlowContextId = request.FlowContextId,
				DataWriterSettings = ProcessParametersDataWriterSettings
			};
			Option<ProcessInstanceCollectionParametersDataWriter> parametersDataWriter = 
				ValueProvider.CreateParameterValueWriter(schemaElement, options)
					.As<ProcessInstanceCollectionParametersDataWriter>();
			if (!parametersDataWriter.HasValue) {
				CommonProcessUtilities.ProcessLog.Debug($"Result collection for element {baseSchemaElement.Name} " +
					$"({schemaElementUId}) of {this} not found.");
				return;
			}
			parametersDataWriter.Value.ActualizeResultParameters(request.MultiInstanceExecutionData);
			TraceExecuted(request, baseSchemaElement);
		}
		
		/// <summary>
		/// With task-service error handling off, the error goes to the failed element, or to the
		/// process itself when no element matches. With it on, both the process and the element (if
		/// found) are marked through WriteElementError.
		/// </summary>
		internal virtual void WriteErrorToProcessLog(ElementExecutionErrorMessage message) {
			ProcessFlowElement processFlowElement = FindFlowElementBySchemaElementUId(message.FlowElementUId);
			if (GlobalAppSettings.FeatureHandleProcessErrorsByTaskService == false) {
				(processFlowElement ?? (ProcessFlowElement)this)
					.WriteErrorToProcessLog(UserConnection, message.ErrorMessage);
				return;
			}
			WriteElementError(processFlowElement, message.ErrorMessage);
		}

		/// <summary>
		/// The queue must be started before it is drained.
		/// </summary>
		internal void Start() {
			ExecutionQueue.Start();
			TryProcessQueue();
		}

		#region Methods: Private

		/// <summary>
		/// Element log decisions use this process as owner with fixed flags, so only the status and
		/// the element's own logging setting vary.
		/// </summary>
		private bool ShouldSkipWriteLog(ProcessStatus status, bool isLogging) =>
			ProcessFlowElement.ShouldSkipWriteLog(this, status, false, false, isLogging);

		/// <summary>
		/// The log caption gets the request's suffix after a space. For example, "Send email" with
		/// suffix "(2)" becomes "Send email (2)", and an empty suffix leaves a trailing space.
		/// </summary>
		private void RegisterElementInLog(RegisterProcessElementLogRequest registerElementLogRequest) {
			BaseProcessSchemaElement schemaElement = GetBaseSchemaElement(registerElementLogRequest.SchemaElementUId);
			ProcessElementLog elementLog = ProcessFlowElement.GetProcessElementLog(UserConnection, UId, schemaElement);
			elementLog.Id = registerElementLogRequest.ElementId;
			elementLog.Caption = string.Join(" ", elementLog.Caption, registerElementLogRequest.CaptionSuffix);
			elementLog.Status = ProcessStatus.Running;
			elementLog.Type = registerElementLogRequest.TypeName;
			LogStorage.Register(elementLog);
		}

		/// <summary>
		/// Sends only the id, modifier, status and error, so the log entry is updated rather than
		/// created.
		/// </summary>
		private void UpdateElementInLog(UpdateProcessElementLogRequest updateElementLogRequest) {
			var currentUser = UserConnection.CurrentUser;
			var elementLog = new ProcessElementLog {
				Id = updateElementLogRequest.ElementId,
				ModifiedById = currentUser.ContactId,
				Status = updateElementLogRequest.Status,
				ErrorDescription = updateElementLogRequest.ErrorDescription
			};
			LogStorage.Update(elementLog);
		}

		/// <summary>
		/// Tracing needs both the instance or global setting and a tracer that is active.
		/// </summary>
		private bool GetCanTraceMultiInstanceParameters(IProcessElementParametersTracer tracer) =>
			UseMultiInstanceProcessParameterTracing && tracer.IsPerformTracing;

		/// <summary>
		/// Reports the first iteration: number 1 of the requested total, with none completed or
		/// failed yet.
		/// </summary>
		private void TraceExecuting(RegisterProcessElementLogRequest request, BaseProcessSchemaElement schemaElement) {
			IProcessElementParametersTracer tracer = ParametersTracer;
			if (!GetCanTraceMultiInstanceParameters(tracer)) {
				return;
			}
			Option<MultiInstanceParameters> multiInstanceParameters =
				ProcessParameterValueProvider.GetMultiInstanceParameterOptions(schemaElement);
			if (!multiInstanceParameters.HasValue) {
				return;
			}
			var executionData = new MultiInstanceExecutionData {
				TotalNumberOfIterations = request.TotalNumberOfIterations,
				FailedIterationsCount = 0,
				CurrentIterationNumber = 1,
				CompletedIterationsCount = 0
			};
			tracer.TraceExecuting(multiInstanceParameters.Value, request.ElementId, executionData, this);
		}

		/// <summary>
		/// Traces results only for elements that have multi-instance parameter options.
		/// </summary>
		private void TraceExecuted(ActualizeResultParametersRequest request, BaseProcessSchemaElement element) {
			IProcessElementParametersTracer tracer = ParametersTracer;
			if (!GetCanTraceMultiInstanceParameters(tracer)) {
				return;
			}
			Option<MultiInstanceParameters> multiInstanceParameters =
				ProcessParameterValueProvider.GetMultiInstanceParameterOptions(element);
			if (multiInstanceParameters.HasValue) {
				tracer.TraceExecuted(multiInstanceParameters.Value, request.FlowContextId,
					request.MultiInstanceExecutionData, this);
			}
		}

		/// <summary>
		/// A completion with neither a result nor an error leaves the flow waiting. Otherwise the
		/// element's outcome becomes a Done or Error response for the queue. If the queue is
		/// already being drained higher up the stack, TryProcessQueue returns at once and that
		/// outer loop picks up the new items.
		/// </summary>
		private void ContinueFlow(ProcessActivityAfterEventArgs args) {
			if (!args.Result && !args.ErrorOccured) {
				return;
			}
			if (ShouldStopExecution()) {
				return;
			}
			var response = new ExecuteProcessElementResponse {
				FlowContextId = args.FlowContextId,
				FlowElementName = args.Context.SenderName,
				ProcessUId = UId,
				FlowSchemaId = Schema.Id,
				Status = args.ErrorOccured ? ProcessStatus.Error : ProcessStatus.Done,
				ErrorMessage = args.Exception?.ToString(),
			};
			ExecutionQueue.FillNextItems(response);
			TryProcessQueue();
		}

		/// <summary>
		/// Checked before each dequeued item, so cancelling or finishing the process stops the loop
		/// between items.
		/// </summary>
		private bool ShouldStopExecution() =>
			!GetContinueExecutingAllowed() || Status == ProcessStatus.Done || Status == ProcessStatus.Cancelled;

		/// <summary>
		/// Re-entrancy guard: true while a TryProcessQueue loop is active on this instance.
		/// </summary>
		private bool _isInProcessQueue = false;
		/// <summary>
		/// Nested calls made from handlers return immediately, and their items are handled by the
		/// outer loop. The finally block resets the flag even when an unfiltered exception escapes,
		/// so a later call can drain again.
		/// </summary>
		private void TryProcessQueue() {
			if (_isInProcessQueue) {
				return;
			}
			try {
				_isInProcessQueue = true;
				while (!ShouldStopExecution() && ExecutionQueue.TryDequeue(out object item)) {
					try {
						HandleQueueItem(item);
					} catch (Exception exception) when (GetIsHandleExecutionErrorsEnabled(item)) {
						CommonProcessUtilities.ProcessLog.Error(exception);
						var message = new ElementExecutionErrorMessage {
							ProcessUId = UId,
							ErrorMessage = exception.ToString()
						};
						HandleElementExecutionErrorMessage(message);
					}
				}
			} finally {
				_isInProcessQueue = false;
			}
		}
		
		/// <summary>
		/// Items are handled by pattern. A null item matches no typed case and, like any unknown
		/// type, throws NotSupportedException naming its type or "null".
		/// </summary>
		private void HandleQueueItem(object queueItem) {
			switch (queueItem) {
				case ExecuteProcessElementRequest executeElementRequest:
					RunFlowElement(executeElementRequest.FlowElementName, executeElementRequest.FlowContext);
					break;
				case RegisterProcessElementLogRequest registerElementLogRequest:
					// Register requests are logged only with the multi-instance log feature on,
					// while update requests are always passed on.
					if (GlobalAppSettings.FeatureWriteMultiInstanceProcessElementLog) {
						WriteElementInLog(registerElementLogRequest);
					}
					break;
				case UpdateProcessElementLogRequest updateElementLogRequest:
					WriteElementInLog(updateElementLogRequest);
					break;
				case ValueTuple<ActualizeResultParametersRequest, UpdateProcessElementLogRequest>
					actualizeAndLogRequest:
					ActualizeMiElementResultParameters(actualizeAndLogRequest.Item1);
					// After results are actualized, properties data is persisted when either
					// storage flag is set; then the log is updated.
					if (StorageModes.HasFlag(ProcessDataStorageModes.StoreFlowVisitorInSysProcessData) ||
							StorageModes.HasFlag(ProcessDataStorageModes.UseProcessParameterDataOptimization)) {
						WritePropertiesData();
					}
					WriteElementInLog(actualizeAndLogRequest.Item2);
					break;
				case CancelElementsRequest cancelRequest:
					HandleCancelElementsRequest(cancelRequest);
					break;
				case ElementExecutionErrorMessage errorRequest:
					HandleElementExecutionErrorMessage(errorRequest);
					// After the error is handled, properties data is persisted only when the flow
					// visitor is kept in the process data.
					if (StorageModes.HasFlag(ProcessDataStorageModes.StoreFlowVisitorInSysProcessData)) {
						WritePropertiesData();
					}
					break;
				case ExecuteBackgroundTokenRequest request:
					HandleExecuteBackgroundTokenRequest(request);
					break;
				case CheckGatewayConditionsRequest request:
					HandleCheckGatewayConditionsRequest(request);
					break;
				case GetIterationsCountRequest request:
					HandleGetIterationsCountRequest(request);
					break;
				default:
					var itemType = queueItem?.GetType().Name ?? "null";
					throw new NotSupportedException($"Request with the {itemType} type is not supported");
			}
		}

		/// <summary>
		/// The response is only added to the queue; the enclosing TryProcessQueue loop picks it up
		/// next.
		/// </summary>
		private void HandleGetIterationsCountRequest(GetIterationsCountRequest request) {
			int iterationsCount = GetElementIterationsCount(request.IterableElementUId);
			var getIterationsCountResponse = new GetIterationsCountResponse() {
				Request = request,
				IterationsCount = iterationsCount,
			};
			ExecutionQueue.FillNextItems(getIterationsCountResponse);
		}

		/// <summary>
		/// When no condition holds, no response is added to the queue.
		/// </summary>
		private void HandleCheckGatewayConditionsRequest(CheckGatewayConditionsRequest request)
		{
			LinkedList<Tuple<Guid, string, bool>> gatewayConditions = GetGatewayResultConditions(request);
			if (gatewayConditions.Count == 0) {
				return;
			}
			var response = new CheckGatewayConditionsResponse {
				ProcessUId = request.ProcessUId,
				FlowSchemaId = request.FlowSchemaId,
				FlowElementName = request.FlowElementName,
				GatewayConditions = gatewayConditions
			};
			ExecutionQueue.FillNextItems(response);
		}
		
		private void HandleExecuteBackgroundTokenRequest(ExecuteBackgroundTokenRequest request)
		{
			// A Start token is answered at once with a response when synchronous startup is off or
			// this is a sub-process. Every other case goes through a real background token and the
			// message bus.
			if ((request.TokenType == BackgroundTokenType.Start && 
					(GlobalAppSettings.FeatureUseSynchronousProcessStartup == false || IsSubProcess))) {
				var response = new ExecuteProcessElementResponse {
					FlowContextId = request.FlowContextId,
					FlowElementName = request.FlowElementName,
					ProcessUId = UId,
					FlowSchemaId = request.FlowSchemaId,
				};
				ExecutionQueue.FillNextItems(response);
				return;
			}
			ExecuteBackgroundToken(request.FlowElementName, request.FlowContextId);
		}

		/// <summary>
		/// The error is always written here. Only with task-service handling on and an owner of
		/// this type does the parent also get an error response. That response is named after this
		/// process's schema element in the parent and uses this process's flow context.
		/// </summary>
		private void HandleElementExecutionErrorMessage(ElementExecutionErrorMessage request) {
			WriteErrorToProcessLog(request);
			if (GlobalAppSettings.FeatureHandleProcessErrorsByTaskService == false ||
					!(Owner is ProcessComponentSet parentProcess)) {
				return;
			}
			BaseProcessSchemaElement schemaElement = GetCurrentSchemaElement();
			parentProcess.OnErrorOccured(schemaElement.Name, request.ErrorMessage, FlowContextId);
		}
		
		/// <summary>
		/// Runs on the parent: the sub-process error becomes an Error response for the parent's
		/// queue, which is then drained.
		/// </summary>
		private void OnErrorOccured(string flowElementName, string errorMessage, Guid flowContextId)
		{
			var response = new ExecuteProcessElementResponse {
				FlowContextId = flowContextId,
				FlowElementName = flowElementName,
				ProcessUId = UId,
				FlowSchemaId = BaseProcessSchema.Id,
				Status = ProcessStatus.Error,
				ErrorMessage = errorMessage
			};
			ExecutionQueue.FillNextItems(response);
			TryProcessQueue();
		}
		
		/// <summary>
		/// Each named element is cancelled in turn, and the state is persisted once at the end.
		/// </summary>
		private void HandleCancelElementsRequest(CancelElementsRequest request) {
			foreach (string flowElementName in request.FlowElementNames) {
				CancelElementExecuting(flowElementName);
			}
			WritePropertiesData();
		}

		/// <summary>
		/// Conditions already marked true are kept without evaluation and do not stop the loop.
		/// Others are evaluated, and the true ones are added marked true. With the Single strategy
		/// the first newly evaluated true condition ends the loop. For example, [A: "x&gt;1", B:
		/// "x&gt;0"] with x=5 gives only A under Single, and both under any other strategy.
		/// </summary>
		private LinkedList<Tuple<Guid, string, bool>> GetGatewayResultConditions(CheckGatewayConditionsRequest request) {
			var gatewayConditions = new LinkedList<Tuple<Guid, string, bool>>();
			foreach (Tuple<Guid, string, bool> condition in request.GatewayConditions) {
				if (condition.Item3) {
					gatewayConditions.AddLast(condition);
					continue;
				}
				string conditionExpression = condition.Item2;
				bool conditionResult = ValueProvider.EvalExpression<bool>(conditionExpression);
				if (conditionResult) {
					var resultCondition =
						new Tuple<Guid, string, bool>(condition.Item1, conditionExpression, true);
					gatewayConditions.AddLast(resultCondition);
					if (request.EvalStrategy == ConditionEvalStrategy.Single) {
						break;
					}
				}
			}
			return gatewayConditions;
		}

		/// <summary>
		/// Element-level starts return false with the options passed out. Any other start registers
		/// the process, drains the queue and returns true.
		/// </summary>
		private bool TryStartProcess(StartProcessOptions options,
				out StartElementOptions startElementOptions) {
			startElementOptions = options as StartElementOptions;
			if (startElementOptions != null) {
				return false;
			}
			// The started process is registered in the storage and the log before its flow runs, as an element is.
			RegisterInDB(UserConnection, ProcessStatus.Running);
			Start();
			return true;
		}
		
		/// <summary>
		/// The schema element is fetched only on failure to write the error. Exceptions are logged
		/// and reported as an element error rather than rethrown, and false is returned.
		/// </summary>
		private bool TryInitParameters(ProcessFlowElement processElement, Func<IProcessElementMetaInfo> schemaElement,
				Action initParameters) {
			try {
				initParameters();
				return true;
			} catch (Exception exception) {
				ProcessFlowElement.Log.Error(exception);
				WriteErrorToProcessLog(processElement, schemaElement(), exception.Message);
			}
			return false;
		}
		#endregion


		#endregion
		
		#region Methods: Public
		/// <summary>
		/// Returns null without the storage flag. Null bytes give a fresh visitor, while stored
		/// bytes are decoded as UTF-8 JSON against the flow schema, which loads FlowSchema. The
		/// visitor reads parameters from the instance store in optimization mode, and from the flow
		/// schema state service otherwise.
		/// </summary>
		private FlowVisitor CreateFlowVisitor(byte[] bytes = null) {
			if (!StorageModes.HasFlag(ProcessDataStorageModes.StoreFlowVisitorInSysProcessData)) {
				return null;
			}
			FlowVisitor flowVisitor;
			if (bytes == null) {
				flowVisitor = new FlowVisitor(UId);
			} else {
				string flowVisitorJson = Encoding.UTF8.GetString(bytes);
				flowVisitor = FlowVisitor.Deserialize(FlowSchema, flowVisitorJson);
			}
			if (StorageModes.HasFlag(ProcessDataStorageModes.UseProcessParameterDataOptimization)) {
				flowVisitor.InstanceParameterStore = InstanceParameterStore;
			} else {
				flowVisitor.ParameterStore = ProcessServiceProvider.FlowSchemaStateService;
			}
			return flowVisitor;
		}

		/// <summary>
		/// Prepares an element for another run. An Error status is reset to Running. With the reset
		/// feature on, an executed element reads only its non-serializable parameters again, while
		/// a failed one that never ran gets a full re-initialization. IsExecuted is cleared before
		/// the run, and the method returns true whatever happens.
		/// </summary>
		public override bool Execute(ProcessFlowElement processElement, params object[] parameters) {
			SynchronizeParametersMapInfo();
			bool hasError = processElement.Status == ProcessStatus.Error;
			if (hasError) {
				processElement.Status = ProcessStatus.Running;
			}
			bool isExecuted = processElement.IsExecuted;
			if (GlobalAppSettings.FeatureResetParameterValuesBeforeReExecuteProcessElement && (hasError || isExecuted)) {
				InitializeFlowElementPropertiesInternal(processElement, isExecuted);
			}
			processElement.IsExecuted = false;
			ExecuteFlowElement(processElement, parameters);
			return true;
		}
		
		/// <summary>
		/// A process still in Registered status writes nothing. Otherwise an object named after the
		/// process holds FlowSchemaUId, then the base data, then the token collection if any tokens
		/// are pending.
		/// </summary>
		public override void WritePropertiesData(DataWriter writer, bool shouldWriteElements) {
			if (Status == ProcessStatus.Registered) {
				return;
			}
			writer.WriteStartObject(Name);
			writer.WriteValue(FlowSchemaUIdPropertyName, FlowSchemaUId, Guid.Empty);
			base.WritePropertiesData(writer, shouldWriteElements);
			if (!BackgroundTokens.IsNullOrEmpty()) {
				writer.WriteStartCollection(ProcessBackgroundTokensPropertyName);
				foreach (ProcessBackgroundToken token in BackgroundTokens.Values) {
					token.WritePropertiesData(writer);
				}
				writer.WriteFinishCollection();
			}
			writer.WriteFinishObject();
		}
		
		/// <summary>
		/// A clone prepared for re-execution is used when available. Otherwise a new instance is
		/// created and Assign copies this one, including its UId, so a fresh UId is set afterwards
		/// to keep the clone distinct.
		/// </summary>
		public override object CloneShallow() {
			//Не вызываем конструктор копий ProcessBase(ProcessComponentSet original)
			Process clone = OnPrepareForReExecute();
			if (clone == null) {
				clone = ProcessServiceProvider.CreateProcessComponentSet(UserConnection, BaseProcessSchema);
				clone.Assign(this);
				clone.UId = Guid.NewGuid();
			}
			return clone;
		}
		
		[Obsolete("7.18.1 | Method is not in use and will be removed in upcoming releases.")]
		public override void InitializeFlowElementProperties(ProcessFlowElement flowElement) {
			InitializeFlowElementPropertiesInternal(flowElement, false);
		}
		
		/// <summary>
		/// Returns null when the meta path cannot be mapped to a parameter.
		/// </summary>
		public override object GetParameterValueByMetaPath(string metaPath) {
			//"{BusinessRules}" + "c31eaabf-d616-456b-b78b-57c8ff8c1508"
			//"{UserTask}Activity_1u6hynw" + "c31eaabf-d616-456b-b78b-57c8ff8c1508" 
			if (FlowSchemaGenerator.TryGetParameterMapPath(metaPath, out ProcessParameterMapInfo path)) {
				return ParameterValueProvider.GetParameterValue(path);
			}
			return null;
		}

		/// <exception cref="NullOrEmptyException"/>
		public void Execute(string elementName) {
			Execute(elementName, null);
		}
		
		/// <summary>
		/// A null other gives false; otherwise the two serialized properties data values are
		/// compared with ==.
		/// </summary>
		public bool Equals(ProcessComponentSet other) {
			return other != null
				&& GetPropertiesData() == other.GetPropertiesData();
		}
		#endregion
	}
}
