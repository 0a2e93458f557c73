namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Data;
	using DorraVex.Core.DI;
	using DorraVex.File.Abstractions;

	#region Class: Process

	/// <summary>
	/// Represents the process: the owner of the flow elements, their state and the parameter values.
	/// </summary>
	public class Process : BaseProcess
	{

		#region Constants: Public

		/// <summary>
		/// Key of the process schema identifier in the process data.
		/// </summary>
		public const string SchemaUIdPropertyName = "SchemaUId";

		/// <summary>
		/// Key of the schema manager name in the process data.
		/// </summary>
		public const string SchemaManagerNamePropertyName = "SchemaManagerName";

		#endregion

		#region Constants: Internal

		/// <summary>
		/// Key of the properties data in the process data.
		/// </summary>
		internal const string PropertiesDataPropertyName = "HN1";

		#endregion

		#region Constants: Protected

		/// <summary>
		/// Key of the flow elements in the properties data.
		/// </summary>
		protected const string FlowElementsPropertyName = "HN2";

		#endregion

		#region Constants: Private

		private const string StartDatePropertyName = "HN3";
		private const string ActivatedEventElementsPropertyName = "HN4";
		private const string ShowExecutionPagePropertyName = "HN5";
		private const string IsProcessExecutedBySignalPropertyName = "HN6";
		private const string CaptionPropertyName = "HN7";

		#endregion

		#region Fields: Private

		private readonly Collection<string> _activatedEventElements = new Collection<string>();
		private readonly Collection<string> _throwEvents = new Collection<string>();
		private readonly Dictionary<Guid, Collection<ProcessFlowElement>> _flowElements =
			new Dictionary<Guid, Collection<ProcessFlowElement>>();
		private readonly Dictionary<string, Func<object>> _metaPathParameterValues =
			new Dictionary<string, Func<object>>();
		private readonly Collection<ProcessFlowElement> _waitingUserTasks = new Collection<ProcessFlowElement>();
		private BaseProcessSchema _baseProcessSchema;
		private ProcessSchema _processSchema;
		private IProcessInstanceParameterStore _instanceParameterStore;
		private ProcessParameterValueProvider _parameterValueProvider;
		private IProcessElementParametersTracer _parametersTracer;
		private IProcessFileStorage _fileStorage;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="Process"/> class.
		/// </summary>
		protected Process() {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="Process"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public Process(UserConnection userConnection) : base(userConnection) {
		}

		#endregion

		#region Events: Internal

		/// <summary>
		/// Raised before the process is executed.
		/// </summary>
		internal event EventHandler OnBeforeExecute;

		/// <summary>
		/// Raised when the state of the owner of the process has to be actualized.
		/// </summary>
		internal event EventHandler<ActualizeOwnerStateEventArgs> TryActualizeOwnerState;

		/// <summary>
		/// Raised when the process is prepared for the re-execution.
		/// </summary>
		internal event EventHandler<PrepareForReExecuteEventArgs<Process>> PrepareForReExecute;

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Model of the process methods. A compiled process holds its methods itself and has no model.
		/// </summary>
		protected virtual IProcessModel ProcessModel => null;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Schema of the process.
		/// </summary>
		internal virtual BaseProcessSchema BaseProcessSchema {
			get => _baseProcessSchema ?? Schema as BaseProcessSchema;
			set => _baseProcessSchema = value;
		}

		/// <summary>
		/// Store of the parameter values of the process instance.
		/// </summary>
		internal IProcessInstanceParameterStore InstanceParameterStore =>
			_instanceParameterStore ??= GetInstanceParameterStore();

		/// <summary>
		/// Parameter value provider as the internal interface.
		/// </summary>
		internal IInternalProcessParameterValueProvider ValueProvider => ParameterValueProvider;

		/// <summary>
		/// Tracer of the parameter values of the process elements.
		/// </summary>
		internal IProcessElementParametersTracer ParametersTracer {
			get => _parametersTracer ?? ProcessTracer.Empty;
			set => _parametersTracer = value;
		}

		/// <summary>
		/// Builder of the extra data of the process element notifications.
		/// </summary>
		internal IElementExtraDataBuilder ElementExtraDataBuilder =>
			BaseProcessSchema?.DependencyFactory.ElementExtraDataBuilder ?? EmptyElementExtraDataBuilder.Instance;

		/// <summary>
		/// Receiver of the parameter values of the finished process.
		/// </summary>
		internal IProcessParameterValueReceiver ParameterValueReceiver { get; set; }

		/// <summary>
		/// Identifier of the flow context in which the process runs.
		/// </summary>
		internal Guid FlowContextId => FlowContext?.Id ?? Guid.Empty;

		/// <summary>
		/// Indicates whether the process is executed as a sub-process.
		/// </summary>
		internal bool IsSubProcess => Owner != null;

		/// <summary>
		/// Indicates whether the process can interpret its nested processes.
		/// </summary>
		internal virtual bool CanBeInterpreted => UseFlowEngineMode;

		/// <summary>
		/// Indicates whether the next interactive element is ready.
		/// </summary>
		internal bool IsNextInteractiveElementReady { get; private set; }

		/// <summary>
		/// Storage of the temporary files of the process.
		/// </summary>
		internal IProcessFileStorage FileStorage {
			get => _fileStorage ??= CoreApiContainer.Resolve<IProcessFileStorage>();
			set => _fileStorage = value;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override bool IsProcess => true;

		/// <summary>
		/// Manager of the process schema; a compiled process reads its schema from it in its constructor.
		/// </summary>
		public override ISchemaManager SchemaManager => UserConnection.ProcessSchemaManager;

		/// <summary>
		/// Process caption.
		/// </summary>
		public virtual string Caption { get; set; }

		/// <summary>
		/// Result of the process event handler.
		/// </summary>
		public virtual object Result { get; set; }

		/// <summary>
		/// Identifier of the process instance as a string.
		/// </summary>
		public virtual string InstanceUId => UId.ToString();

		/// <summary>
		/// Names of the activated event elements.
		/// </summary>
		public virtual Collection<string> ActivatedEventElements => _activatedEventElements;

		/// <summary>
		/// Names of the events thrown before the process is executed.
		/// </summary>
		public virtual Collection<string> ThrowEvents => _throwEvents;

		/// <summary>
		/// Instances of the flow elements grouped by the schema element identifier.
		/// </summary>
		public virtual Dictionary<Guid, Collection<ProcessFlowElement>> FlowElements => _flowElements;

		/// <summary>
		/// Value getters of the parameters by their meta path.
		/// </summary>
		public virtual Dictionary<string, Func<object>> MetaPathParameterValues => _metaPathParameterValues;

		/// <summary>
		/// Context of the current process execution.
		/// </summary>
		public virtual ProcessExecutingContext InternalContext { get; set; }

		/// <summary>
		/// Indicates whether the process is embedded.
		/// </summary>
		public virtual bool IsEmbedded => false;

		/// <summary>
		/// Indicates whether the process state is saved.
		/// </summary>
		public virtual bool IsSaved { get; set; }

		/// <summary>
		/// Maximum number of the loops of the process elements.
		/// </summary>
		public virtual int MaxLoopCount => BaseProcessSchema?.MaxLoopCount ?? ProcessEngineConstants.DefMaxLoopCount;

		/// <summary>
		/// Indicates whether the process is executed by a signal.
		/// </summary>
		public virtual bool IsProcessExecutedBySignal { get; set; }

		/// <summary>
		/// Indicates whether the process is executed by a service.
		/// </summary>
		[Obsolete("7.13.1 | Property is not in use and will be removed in upcoming builds")]
		public virtual bool IsProcessExecutedByService { get; set; }

		/// <summary>
		/// Type of the process.
		/// </summary>
		public virtual Type ProcessType => GetType();

		/// <summary>
		/// Schema of the compiled process.
		/// </summary>
		public virtual ProcessSchema ProcessSchema {
			get => _processSchema ?? Schema as ProcessSchema;
			internal set => _processSchema = value;
		}

		/// <summary>
		/// Provider of the parameter values.
		/// </summary>
		public virtual ProcessParameterValueProvider ParameterValueProvider =>
			_parameterValueProvider ??= CreateParameterValueProvider();

		/// <summary>
		/// User tasks that wait for the user.
		/// </summary>
		public Collection<ProcessFlowElement> WaitingUserTasks => _waitingUserTasks;

		#endregion

		#region Methods: Private

		private ProcessParameterValueProvider CreateParameterValueProvider() {
			BaseProcessSchema schema = BaseProcessSchema;
			if (schema == null || UId == Guid.Empty) {
				return new ProcessParameterValueProvider(UserConnection);
			}
			return new ProcessParameterValueProvider(UserConnection, UId, ProcessParameterStore,
				schema.DependencyFactory.FlowSchemaGenerator, InstanceParameterStore);
		}

		private IEnumerable<ProcessFlowElement> GetAllFlowElements() {
			return FlowElements.Values.SelectMany(elements => elements);
		}

		private void ReadFlowElementsProperty(DataReader reader) {
			while (reader.ReadNextCollectionItem()) {
				reader.ReadInto();
				string schemaElementUIdValue = reader.CurrentName;
				Guid.TryParse(schemaElementUIdValue, out Guid schemaElementUId);
				int index = 0;
				while (reader.ReadNextCollectionItem()) {
					reader.ReadInto();
					string propertyName = reader.CurrentName;
					reader.ReadOut();
					ProcessFlowElement flowElement =
						GetFlowElementsBySchemaElementUId(schemaElementUId).ElementAtOrDefault(index);
					if (flowElement == null &&
							TryCreateFlowElementInstance(propertyName, schemaElementUId, out flowElement)) {
						AddFlowElement(flowElement);
					}
					flowElement?.ReadPropertiesDataFromOwner(reader);
					index++;
				}
				reader.ReadOut();
			}
		}

		private void AddFlowElement(ProcessFlowElement flowElement) {
			if (!FlowElements.TryGetValue(flowElement.SchemaElementUId, out Collection<ProcessFlowElement> elements)) {
				elements = new Collection<ProcessFlowElement>();
				FlowElements[flowElement.SchemaElementUId] = elements;
			}
			if (!elements.Contains(flowElement)) {
				elements.Add(flowElement);
			}
		}

		private void ReadPropertiesDataJson(byte[] propertiesData) {
			if (propertiesData == null || propertiesData.Length == 0) {
				return;
			}
			string json = Encoding.UTF8.GetString(propertiesData);
			ReadPropertiesDataJson(json);
		}

		private void ReadPropertiesDataJson(string json) {
			if (json.IsNullOrEmpty()) {
				return;
			}
			using (var reader = new JsonDataReader(new StringReader(json))) {
				reader.Read();
				ReadPropertiesData(reader);
			}
			CompleteApplyingFlowElementsPropertiesData();
		}

		#endregion

		#region Methods: Private Protected

		/// <summary>
		/// Returns the store of the parameter values of the process instance.
		/// </summary>
		private protected virtual IProcessInstanceParameterStore GetInstanceParameterStore() {
			return new ProcessInstanceParameterStore(() => UId, BaseProcessSchema,
				ProcessParameterStore as IInternalProcessParameterStore);
		}

		/// <summary>
		/// Creates the data of the process to store.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		private protected virtual ProcessData CreateProcessData(UserConnection userConnection) {
			Guid contactId = userConnection.CurrentUser.ContactId;
			return new ProcessData {
				Id = UId,
				SchemaId = Schema?.Id ?? Guid.Empty,
				ParentId = Owner?.UId ?? Guid.Empty,
				ManagerName = SchemaManagerName,
				SchemaElementUId = SchemaElementUId,
				Status = Status,
				StorageModes = StorageModes,
				CreatedById = contactId,
				ModifiedById = contactId,
				OwnerId = contactId,
				PropertiesData = Encoding.UTF8.GetBytes(GetPropertiesData(true))
			};
		}

		/// <summary>
		/// Persists the parameter values of the process.
		/// </summary>
		private protected virtual void PersistParameterValues() {
		}

		/// <inheritdoc />
		private protected override void Register() {
			Execute(InternalContext ?? new ProcessExecutingContext(UserConnection));
		}

		/// <inheritdoc />
		private protected override void InternalRun(StartProcessOptions options) {
			// A compiled process takes the values given in its properties, converted as an interpreted one does.
			if (!options.ParameterValues.IsNullOrEmpty()) {
				ProcessParameterDataUtils.InitializeParameterValues(options.ParameterValues, BaseProcessSchema,
					options.UseSerializableObjectJson, (parameter, value) => SetParameterValue(parameter.Name, value));
			}
			if (options is StartElementOptions startElementOptions) {
				BaseProcessSchemaElement schemaElement =
					BaseProcessSchema.BaseElements.GetByUId(startElementOptions.SchemaElementUId);
				InternalContext = InternalContext ?? new ProcessExecutingContext(UserConnection) { Process = this };
				ProcessFlowElement flowElement = ForceGetProcessFlowElement(schemaElement.Name);
				InitElementForStart(startElementOptions, flowElement);
				// The process runs (and is logged) as on a whole start, from the element instead of its start event.
				IsProcessExecutedBySignal = true;
				InternalContext.QueueTasks.Enqueue(flowElement.Name);
				Register();
				return;
			}
			Register();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Prepares the process to start.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		protected virtual void PrepareStart(ProcessExecutingContext context) {
			OnBeforeExecute?.Invoke(this, EventArgs.Empty);
			StartDate = UserConnection?.CurrentUser.GetCurrentDateTime() ?? DateTime.UtcNow;
		}

		/// <inheritdoc />
		protected override bool InternalExecute(ProcessExecutingContext context) {
			return InternalExecuteProcess(context);
		}

		/// <inheritdoc />
		protected override bool CompleteProcess() {
			UpdateStatusInLog(UserConnection, ProcessStatus.Done);
			IsExecuted = true;
			ExecutionResult = true;
			Process owner = Owner;
			if (owner == null) {
				ClearProcessData();
				return true;
			}
			if (UseFlowEngineMode || owner.UseFlowEngineMode) {
				WriteProcessParameters();
			}
			ClearProcessData();
			ProcessExecutingContext context = owner.InternalContext ??= new ProcessExecutingContext(UserConnection);
			context.SenderName = Name;
			context.Process = owner;
			OnExecuted(new ProcessActivityAfterEventArgs {
				Result = true,
				Context = context,
				FlowContextId = FlowContextId
			});
			if (!owner.UseFlowEngineMode) {
				owner.ProcessQueue(context);
			}
			if (!owner.IsSaved) {
				owner.WritePropertiesData();
			}
			return true;
		}

		/// <summary>
		/// Fills <see cref="MetaPathParameterValues"/> with the getters of the parameter values; the generated
		/// processes add their own parameters.
		/// </summary>
		protected virtual void InitializeMetaPathParameterValues() {
		}

		/// <summary>
		/// Called when the properties data of all flow elements is applied.
		/// </summary>
		protected virtual void CompleteApplyingFlowElementsPropertiesData() {
			foreach (ProcessFlowElement flowElement in GetAllFlowElements()) {
				if (flowElement.Owner == null) {
					flowElement.Owner = this;
				}
			}
		}

		/// <summary>
		/// Creates the flow element instance for the saved data.
		/// </summary>
		/// <param name="propertyName">Name of the saved element.</param>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		/// <param name="processFlowElement">Created element.</param>
		protected virtual bool TryCreateFlowElementInstance(string propertyName, Guid schemaElementUId,
				out ProcessFlowElement processFlowElement) {
			processFlowElement = FindFlowElementByName(propertyName);
			return processFlowElement != null;
		}

		/// <summary>
		/// Creates the copy of the process for the re-execution.
		/// </summary>
		protected Process OnPrepareForReExecute() {
			EventHandler<PrepareForReExecuteEventArgs<Process>> handler = PrepareForReExecute;
			if (handler == null) {
				return null;
			}
			var eventArgs = new PrepareForReExecuteEventArgs<Process> {
				SourceInstance = this
			};
			handler(this, eventArgs);
			return eventArgs.ExecutingInstance;
		}

		/// <inheritdoc />
		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
			switch (reader.CurrentName) {
				case FlowElementsPropertyName:
					ReadFlowElementsProperty(reader);
					break;
				case StartDatePropertyName:
					StartDate = reader.GetDateTimeValue();
					break;
				case ShowExecutionPagePropertyName:
					ShowExecutionPage = reader.GetBoolValue();
					break;
				case IsProcessExecutedBySignalPropertyName:
					IsProcessExecutedBySignal = reader.GetBoolValue();
					break;
				case CaptionPropertyName:
					Caption = reader.GetStringValue();
					break;
				case ActivatedEventElementsPropertyName:
					ActivatedEventElements.Clear();
					Collection<string> activatedEventElements =
						ReadSerializableObjectValue<Collection<string>>(reader);
					if (activatedEventElements != null) {
						foreach (string elementName in activatedEventElements) {
							ActivatedEventElements.Add(elementName);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Writes the values of the process properties; the generated process class writes those of its schema.
		/// </summary>
		/// <param name="writer">Properties data writer.</param>
		protected virtual void WritePropertyValues(DataWriter writer) {
		}

		/// <inheritdoc />
		protected override void WriteProcessParameters() {
			Owner?.ReadSubProcessParameters((IProcessElementMetaInfo)GetSchemaElement(), this);
		}

		#endregion

		#region Methods: Protected Internal

		/// <summary>
		/// Executes the elements in the queue of the context.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <returns>True if the queue is empty.</returns>
		protected internal virtual bool ProcessQueue(ProcessExecutingContext context) {
			while (true) {
				if (context.QueueTasks.Count == 0 && context.QueueTasksV2.Count > 0) {
					ProcessQueueElement queueElement = context.QueueTasksV2.Dequeue();
					context.QueueElement = queueElement;
					context.QueueTasks.Enqueue(queueElement.SenderName);
				}
				if (!GetContinueExecutingAllowed()) {
					context.QueueTasks.Clear();
					context.QueueTasksV2.Clear();
				}
				if (context.QueueTasks.Count == 0) {
					return true;
				}
				// The element executed queues the elements that follow it (the generated handler of the process).
				context.SenderName = context.QueueTasks.Dequeue();
				ForceGetProcessFlowElement(context.SenderName).Execute(context);
			}
		}

		/// <summary>
		/// Adds the element to the user tasks that wait for the user.
		/// </summary>
		/// <param name="processElement">Waiting element.</param>
		protected internal virtual void FillWaitingUserTaskCollection(ProcessFlowElement processElement) {
			if (!processElement.IsInteractive || _waitingUserTasks.Contains(processElement)) {
				return;
			}
			_waitingUserTasks.Add(processElement);
		}

		/// <summary>
		/// Defines whether the state of the flow element is written to the process data.
		/// </summary>
		/// <param name="flowElement">Flow element.</param>
		protected internal virtual bool ShouldWriteFlowElementProperties(ProcessFlowElement flowElement) {
			return flowElement.Status != ProcessStatus.Idle && flowElement.Status != ProcessStatus.Inactive;
		}

		/// <summary>
		/// Writes the state of the flow elements.
		/// </summary>
		/// <param name="writer">Properties data writer.</param>
		protected internal virtual void WriteFlowElementsProperty(DataWriter writer) {
			writer.WriteStartCollection(FlowElementsPropertyName);
			foreach (KeyValuePair<Guid, Collection<ProcessFlowElement>> flowElementsGroup in FlowElements) {
				List<ProcessFlowElement> elements = flowElementsGroup.Value.Where(ShouldWriteFlowElementProperties).ToList();
				if (elements.Count == 0) {
					continue;
				}
				writer.WriteStartObject();
				writer.WriteStartCollection(flowElementsGroup.Key.ToString());
				foreach (ProcessFlowElement flowElement in elements) {
					writer.WriteStartObject();
					flowElement.WritePropertiesDataToOwner(writer);
					writer.WriteFinishObject();
				}
				writer.WriteFinishCollection();
				writer.WriteFinishObject();
			}
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Returns the value of the process parameter.
		/// </summary>
		/// <param name="parameterName">Parameter name.</param>
		protected internal virtual TValue GetParameterValue<TValue>(string parameterName) {
			object value = ReflectionUtilities.GetPropertyValue(this, parameterName);
			return value is TValue typedValue ? typedValue : default(TValue);
		}

		/// <summary>
		/// Sets the value of the process parameter.
		/// </summary>
		/// <param name="parameterName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		protected internal virtual void SetParameterValue<TValue>(string parameterName, TValue value) {
			ReflectionUtilities.SetPropertyValue(this, parameterName, value);
		}

		/// <summary>
		/// Sets the value of the private field of the object.
		/// </summary>
		/// <param name="fieldName">Field name.</param>
		/// <param name="source">Object.</param>
		/// <param name="value">Field value.</param>
		protected internal virtual void SetPrivateFieldValue(string fieldName, object source, object value) {
			CommonProcessUtilities.SetPrivateFieldValue(fieldName, source, value);
		}

		/// <inheritdoc />
		protected internal override void Assign(ProcessFlowElement processElement) {
			base.Assign(processElement);
			if (processElement is Process process) {
				Schema = process.Schema;
				SchemaManagerName = process.SchemaManagerName;
				SerializeToMemory = process.SerializeToMemory;
				UseSystemSecurityContext = process.UseSystemSecurityContext;
				ShowExecutionPage = process.ShowExecutionPage;
				StorageModes = process.StorageModes;
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Executes the process: prepares the start and processes the queue.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		internal virtual bool InternalExecuteProcess(ProcessExecutingContext context) {
			InternalContext = context;
			PrepareStart(context);
			return ProcessQueue(context);
		}

		/// <summary>
		/// Runs the process.
		/// </summary>
		/// <param name="options">Start options.</param>
		/// <returns>Descriptor of the started process.</returns>
		internal virtual ProcessDescriptor Run(StartProcessOptions options) {
			ShowExecutionPage = options.ShowExecutionPage;
			if (UId == Guid.Empty) {
				UId = Guid.NewGuid();
			}
			IProcessEventBridge eventBridge = ProcessServiceProvider.ProcessEventBridge;
			Action<ProcessCancelRequestedEvent> onCancelRequested = NotifyCancellationRequested;
			if (eventBridge != null) {
				eventBridge.ProcessCancelRequested += onCancelRequested;
			}
			try {
				InternalRun(options);
			} finally {
				if (eventBridge != null) {
					eventBridge.ProcessCancelRequested -= onCancelRequested;
				}
			}
			return new ProcessDescriptor {
				UId = UId,
				ProcessStatus = Status,
				IsNextElementReady = IsNextInteractiveElementReady,
				WaitingUserTasksCount = WaitingUserTasks.Count,
				ResultParameterValues = ParameterValueReceiver?.ReceivedValues
			};
		}

		/// <summary>
		/// Prepares the element to be started by the start options.
		/// </summary>
		/// <param name="options">Start options.</param>
		/// <param name="flowElement">Element to start.</param>
		internal void InitElementForStart(StartElementOptions options, ProcessFlowElement flowElement) {
			ShowExecutionPage = options.ShowExecutionPage;
			if (options is StartSignalOptions startSignalOptions && flowElement is ProcessStartSignalEvent signalEvent) {
				signalEvent.RecordId = startSignalOptions.EntityId;
				IsProcessExecutedBySignal = true;
			}
		}

		/// <summary>
		/// Applies the stored data to the flow element.
		/// </summary>
		/// <param name="element">Flow element.</param>
		/// <param name="elementData">Stored data of the element.</param>
		internal void InitializeProcessElement(ProcessFlowElement element, BaseProcessData elementData) {
			element.UId = elementData.Id;
			element.SchemaElementUId = elementData.SchemaElementUId;
			element.Status = elementData.Status;
			element.Owner = this;
			element.IsStateRegistered = true;
			if (element is Process process && elementData is ProcessData processData) {
				process.SetProcessProperties(processData);
				return;
			}
			if (elementData.PropertiesData == null || elementData.PropertiesData.Length == 0) {
				return;
			}
			using (var reader = new JsonDataReader(new StreamReader(new MemoryStream(elementData.PropertiesData)))) {
				reader.Read();
				element.ReadPropertiesData(reader);
			}
		}

		/// <summary>
		/// Sets the properties of the process by the stored data.
		/// </summary>
		/// <param name="processData">Stored process data.</param>
		internal virtual void SetProcessProperties(ProcessData processData) {
			UId = processData.Id;
			Status = processData.Status;
			SchemaElementUId = processData.SchemaElementUId;
			StorageModes = processData.StorageModes;
			IsStateRegistered = true;
			IsRegisteredElementInLog = true;
			ReadPropertiesDataJson(processData.PropertiesData);
		}

		/// <summary>
		/// Passes the values of the process parameters to the receiver.
		/// </summary>
		internal void ProvideParameterValues() {
			IProcessParameterValueReceiver receiver = ParameterValueReceiver;
			BaseProcessSchema schema = BaseProcessSchema;
			if (receiver == null || schema == null) {
				return;
			}
			receiver.Receive(schema, parameter => GetParameterValue<object>(parameter.Name));
		}

		/// <summary>
		/// Returns the flow element instance by the schema element name.
		/// </summary>
		/// <param name="schemaElementName">Schema element name.</param>
		internal virtual ProcessFlowElement ForceGetProcessFlowElement(string schemaElementName) {
			ProcessFlowElement flowElement = FindFlowElementByName(schemaElementName);
			if (flowElement == null) {
				throw new ItemNotFoundException(schemaElementName);
			}
			return flowElement.GetExecutingItem();
		}

		/// <summary>
		/// Reads the parameter values of the finished sub-process.
		/// </summary>
		/// <param name="subProcessElementSchema">Schema element of the sub-process.</param>
		/// <param name="subProcessElementInstance">Sub-process instance.</param>
		internal virtual void ReadSubProcessParameters(IProcessElementMetaInfo subProcessElementSchema,
				Process subProcessElementInstance) {
			foreach (ProcessSchemaParameter parameter in subProcessElementSchema.ForceGetParameters()) {
				if (ReflectionUtilities.TryGetPropertyValue(subProcessElementInstance, parameter.Name, out object value)) {
					SetParameterValue(subProcessElementSchema, parameter, value, null);
				}
			}
		}

		/// <summary>
		/// Actualizes the state of the process by the changed element.
		/// </summary>
		/// <param name="element">Changed element.</param>
		internal virtual void ActualizeProcessElement(ProcessFlowElement element) {
			bool isCloned = false;
			if (element.SchemaElementUId != Guid.Empty) {
				isCloned = !FlowElements.TryGetValue(element.SchemaElementUId, out Collection<ProcessFlowElement> elements) ||
					!elements.Contains(element);
			}
			if (element is Process process) {
				process.TryActualizeOwnerState?.Invoke(process, new ActualizeOwnerStateEventArgs {
					ProcessElementIsCloned = isCloned
				});
			} else if (isCloned) {
				AddFlowElement(element);
			}
			IsSaved = false;
		}

		/// <inheritdoc />
		internal override void ActualizeOwnerState(bool processElementIsCloned) {
			if (Owner == null) {
				TryActualizeOwnerState?.Invoke(this, new ActualizeOwnerStateEventArgs {
					ProcessElementIsCloned = processElementIsCloned
				});
				return;
			}
			base.ActualizeOwnerState(processElementIsCloned);
		}

		/// <summary>
		/// Removes the stored data of the process; the values of its parameters are handed on before.
		/// </summary>
		internal virtual void ClearProcessData() {
			ProvideParameterValues();
			_waitingUserTasks.Clear();
			if (SerializeToMemory && UserConnection != null && !SerializeToDB) {
				UserConnection.ProcessEngine.RemoveProcessPropertiesData(InstanceUId);
			}
		}

		/// <summary>
		/// Initializes the memory store of the parameter values. A compiled process keeps the parameter
		/// values in its own properties, so it has no store to switch.
		/// </summary>
		internal virtual void InitMemoryParameterStore() {
		}

		/// <summary>
		/// Creates the flow element by its stored data.
		/// </summary>
		/// <param name="elementSchema">Schema element.</param>
		/// <param name="elementData">Stored element data.</param>
		/// <param name="processElement">Created element.</param>
		internal virtual bool TryCreateProcessElement(BaseProcessSchemaElement elementSchema, BaseProcessData elementData,
				out ProcessFlowElement processElement) {
			processElement = FindFlowElementBySchemaElementUId(elementSchema.UId);
			if (processElement == null) {
				return false;
			}
			if (elementData != null) {
				InitializeProcessElement(processElement, elementData);
			}
			return true;
		}

		/// <summary>
		/// Creates the sub-process by its stored data.
		/// </summary>
		/// <param name="subProcessElementSchema">Schema element of the sub-process.</param>
		/// <param name="subProcessSchema">Schema of the sub-process.</param>
		/// <param name="processData">Stored data of the sub-process.</param>
		internal virtual Process CreateSubProcess(BaseProcessSchemaElement subProcessElementSchema,
				BaseProcessSchema subProcessSchema, ProcessData processData) {
			if (processData.Status == ProcessStatus.Done || processData.Status == ProcessStatus.Cancelled) {
				return null;
			}
			Process subProcess = subProcessSchema.CreateProcess(UserConnection);
			subProcess.Owner = this;
			subProcess.Name = subProcessElementSchema.Name;
			subProcess.SchemaElementUId = subProcessElementSchema.UId;
			InitializeProcessElement(subProcess, processData);
			return subProcess;
		}

		/// <summary>
		/// Completes the background token of the process.
		/// </summary>
		/// <param name="tokenId">Token identifier.</param>
		internal virtual void CompleteBackgroundToken(Guid tokenId) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes the parameter values of the element to the process.
		/// </summary>
		/// <param name="element">Process element.</param>
		internal virtual void WriteElementParameters(ProcessActivity element) {
			IProcessParametersMetaInfo schemaElement = element.GetSchemaElement() as IProcessParametersMetaInfo;
			if (schemaElement == null) {
				return;
			}
			foreach (ProcessSchemaParameter parameter in schemaElement.ForceGetParameters()) {
				if (ReflectionUtilities.TryGetPropertyValue(element, parameter.Name, out object value)) {
					element.SetParameterValue(schemaElement, parameter, value, null);
				}
			}
		}

		/// <summary>
		/// Initializes the properties of the flow element that are not serialized.
		/// </summary>
		/// <param name="flowElement">Flow element.</param>
		internal virtual void InitializeNotSerializedProperties(ProcessFlowElement flowElement) {
		}

		/// <summary>
		/// Creates the writer of the parameter values of the schema element.
		/// </summary>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		/// <param name="parameters">Parameters.</param>
		internal virtual DataWriter CreateParametersDataWriter(Guid schemaElementUId,
				IEnumerable<ProcessSchemaParameter> parameters) {
			return new ProcessInstanceParametersDataWriter(ProcessParametersDataWriterSettings, schemaElementUId,
				parameters, InstanceParameterStore);
		}

		/// <summary>
		/// Creates the writer of the parameter values of the process.
		/// </summary>
		/// <param name="parameters">Parameters.</param>
		internal virtual IDataWriter CreateParametersDataWriter(IEnumerable<ProcessSchemaParameter> parameters) {
			return new ProcessInstanceParametersDataWriter(ProcessParametersDataWriterSettings, parameters,
				InstanceParameterStore);
		}

		/// <summary>
		/// Creates the writer of the parameter values of the process schema.
		/// </summary>
		internal IDataWriter CreateParametersDataWriter() {
			return CreateParametersDataWriter(BaseProcessSchema.ForceGetParameters());
		}

		/// <summary>
		/// Writes the process state to the database regardless of the saved flag.
		/// </summary>
		internal void ForceWritePropertiesDataToDB() {
			DataStorage.Update(CreateProcessData(UserConnection), UserConnection);
			IsSaved = true;
		}

		/// <summary>
		/// Marks that the next interactive element of the process is ready.
		/// </summary>
		internal void SetIsNextInteractiveElementReady() {
			IsNextInteractiveElementReady = true;
		}

		/// <summary>
		/// Returns the processes from this one up to the root process.
		/// </summary>
		internal LinkedList<Process> GetProcessBranch() {
			var branch = new LinkedList<Process>();
			for (Process process = this; process != null; process = process.Owner) {
				branch.AddLast(process);
			}
			return branch;
		}

		/// <summary>
		/// Creates a temporary file of the process.
		/// </summary>
		internal IFile CreateTempFile() {
			return FileStorage.CreateTempFile(GetParentProcess().UId, UserConnection);
		}

		/// <summary>
		/// Returns the temporary file of the process.
		/// </summary>
		/// <param name="fileId">File identifier.</param>
		internal IFile GetTempFile(Guid fileId) {
			return FileStorage.GetTempFile(GetParentProcess().UId, fileId, UserConnection);
		}

		/// <summary>
		/// A process keeps its state in its own process data, not in the element data of the owner.
		/// </summary>
		internal override bool GetCanRegisterElementData() {
			return false;
		}

		/// <inheritdoc />
		internal override void RegisterInDB(UserConnection userConnection, ProcessStatus status,
				string errorDescription = null) {
			if (Owner != null) {
				base.RegisterInDB(userConnection, status, errorDescription);
			}
			Status = status;
			if (SerializeToDB && !IsStateRegistered) {
				DataStorage.Register(CreateProcessData(userConnection));
				IsStateRegistered = true;
			}
			if (IsRegisteredElementInLog || (!IsLogging && !IsForceLogging)) {
				return;
			}
			Guid contactId = userConnection.CurrentUser.ContactId;
			Schema schema = Schema;
			LogStorage.Register(new ProcessLog {
				Id = UId,
				Caption = Caption.IsNullOrEmpty() ? (string)schema?.Caption ?? Name : Caption,
				Status = status,
				ErrorDescription = errorDescription,
				CreatedById = contactId,
				ModifiedById = contactId,
				OwnerId = contactId,
				SysSchemaId = schema?.Id ?? Guid.Empty,
				ParentId = Owner?.UId,
				Schema = BaseProcessSchema
			});
			IsRegisteredElementInLog = true;
		}

		/// <inheritdoc />
		internal override void UpdateStatusInLog(UserConnection userConnection, ProcessStatus newStatus,
				string errorDescription = null) {
			Status = newStatus;
			base.UpdateStatusInLog(userConnection, newStatus, errorDescription);
			if (!IsRegisteredElementInLog) {
				return;
			}
			LogStorage.Update(new ProcessLog {
				Id = UId,
				Status = newStatus,
				ErrorDescription = errorDescription,
				ModifiedById = userConnection.CurrentUser.ContactId
			});
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Executes the process element.
		/// </summary>
		/// <param name="processElement">Process element.</param>
		/// <param name="parameters">Execution parameters.</param>
		public virtual bool Execute(ProcessFlowElement processElement, params object[] parameters) {
			ProcessExecutingContext context = InternalContext ?? new ProcessExecutingContext(UserConnection);
			context.Process = this;
			context.SenderName = processElement.Name;
			if (parameters != null && parameters.Length > 0) {
				context.ThrowEventArgs = parameters;
			}
			InternalContext = context;
			bool result = processElement.Execute(context);
			ProcessQueue(context);
			return result;
		}

		/// <summary>
		/// Executes the process.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public virtual bool Execute(UserConnection userConnection) {
			return Execute(new ProcessExecutingContext(userConnection));
		}

		/// <summary>
		/// Executes the process from the specified element.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="startQueueTasksItem">Name of the element to start from.</param>
		public virtual bool Execute(UserConnection userConnection, string startQueueTasksItem) {
			var context = new ProcessExecutingContext(userConnection) {
				Process = this
			};
			context.QueueTasks.Enqueue(startQueueTasksItem);
			InternalContext = context;
			return ProcessQueue(context);
		}

		/// <summary>
		/// Throws the event in the process.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <param name="eventHandler">Event name.</param>
		public virtual void ThrowEvent(ProcessExecutingContext context, string eventHandler) {
			Owner?.ThrowEvent(context, eventHandler);
		}

		/// <summary>
		/// Converts the data source filters for the process activity.
		/// </summary>
		/// <param name="processActivity">Process activity.</param>
		/// <param name="entitySchemaUId">Entity schema identifier.</param>
		/// <param name="dataSourceFilters">Data source filters.</param>
		public virtual string ConvertToProcessDataSourceFilters(ProcessActivity processActivity, Guid entitySchemaUId,
				string dataSourceFilters) {
			return processActivity.ConvertToProcessDataSourceFilters(entitySchemaUId, dataSourceFilters);
		}

		/// <summary>
		/// Returns the value of the parameter by its meta path.
		/// </summary>
		/// <param name="metaPath">Parameter meta path.</param>
		public virtual object GetParameterValueByMetaPath(string metaPath) {
			return MetaPathParameterValues.TryGetValue(metaPath, out Func<object> getValue) ? getValue() : null;
		}

		/// <summary>
		/// Finds the flow element by its identifier.
		/// </summary>
		/// <param name="elementUId">Element identifier.</param>
		public virtual ProcessFlowElement FindFlowElementByUId(Guid elementUId) {
			return GetAllFlowElements().FirstOrDefault(element => element.UId == elementUId);
		}

		/// <summary>
		/// Finds the last flow element instance by the element name.
		/// </summary>
		/// <param name="name">Element name.</param>
		public virtual ProcessFlowElement FindFlowElementByName(string name) {
			return GetAllFlowElements().LastOrDefault(element => element.Name == name);
		}

		/// <summary>
		/// Finds the last flow element instance by the schema element identifier.
		/// </summary>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		public virtual ProcessFlowElement FindFlowElementBySchemaElementUId(Guid schemaElementUId) {
			return FlowElements.TryGetValue(schemaElementUId, out Collection<ProcessFlowElement> elements)
				? elements.LastOrDefault()
				: null;
		}

		/// <summary>
		/// Returns the last flow element instance by the schema element identifier.
		/// </summary>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		public virtual ProcessFlowElement GetFlowElementBySchemaElementUId(Guid schemaElementUId) {
			ProcessFlowElement flowElement = FindFlowElementBySchemaElementUId(schemaElementUId);
			if (flowElement == null) {
				throw new ItemNotFoundException(schemaElementUId.ToString());
			}
			return flowElement;
		}

		/// <summary>
		/// Returns the flow element instances by the schema element identifier.
		/// </summary>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		[Obsolete("7.13.4 | Use GetFlowElementsBySchemaElementUId(Guid schemaElementUId) instead")]
		public virtual IEnumerable<ProcessFlowElement> GetFlowElementsByShemaElementUId(Guid schemaElementUId) {
			return GetFlowElementsBySchemaElementUId(schemaElementUId);
		}

		/// <summary>
		/// Returns the flow element instances by the schema element identifier.
		/// </summary>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		public virtual IEnumerable<ProcessFlowElement> GetFlowElementsBySchemaElementUId(Guid schemaElementUId) {
			return FlowElements.TryGetValue(schemaElementUId, out Collection<ProcessFlowElement> elements)
				? elements
				: Enumerable.Empty<ProcessFlowElement>();
		}

		/// <summary>
		/// Cancels the process execution.
		/// </summary>
		public virtual void CancelExecution() {
			OnCancellationRequested();
			foreach (ProcessActivity activity in GetAllFlowElements().OfType<ProcessActivity>().ToList()) {
				if (activity.Status == ProcessStatus.Running) {
					activity.Cancel();
				}
			}
			UpdateStatusInLog(UserConnection, ProcessStatus.Cancelled);
			ClearProcessData();
		}

		/// <summary>
		/// Returns the root process.
		/// </summary>
		public virtual Process GetParentProcess() {
			Process process = this;
			while (process.Owner != null) {
				process = process.Owner;
			}
			return process;
		}

		/// <summary>
		/// Initializes the properties of the flow element by the schema.
		/// </summary>
		/// <param name="flowElement">Flow element.</param>
		[Obsolete("7.18.1 | Method is not in use and will be removed in upcoming releases.")]
		public virtual void InitializeFlowElementProperties(ProcessFlowElement flowElement) {
		}

		/// <inheritdoc />
		public override void ReadPropertiesData() {
			if (SerializeToDB) {
				ReadPropertiesDataFromDB(UserConnection);
			} else if (SerializeToMemory) {
				ReadPropertiesDataFromMemory();
			}
		}

		/// <inheritdoc />
		public override void ReadPropertiesDataFromDB(UserConnection userConnection) {
			IDictionary<Guid, ProcessData> processData = DataStorage.GetProcessData(UId);
			if (processData != null && processData.TryGetValue(UId, out ProcessData data)) {
				SetProcessProperties(data);
			}
		}

		/// <summary>
		/// Reads the process state from the memory.
		/// </summary>
		public virtual void ReadPropertiesDataFromMemory() {
			Dictionary<string, string> data = UserConnection.ProcessEngine.FindProcessPropertiesDataByUId(InstanceUId);
			if (data != null && data.TryGetValue(PropertiesDataPropertyName, out string json)) {
				ReadPropertiesDataJson(json);
			}
		}

		/// <inheritdoc />
		public override void WritePropertiesData() {
			if (Status == ProcessStatus.Idle) {
				return;
			}
			if (SerializeToDB) {
				WritePropertiesDataToDB(UserConnection);
			} else if (SerializeToMemory) {
				WritePropertiesDataToMemory();
			}
		}

		/// <inheritdoc />
		public override void WritePropertiesData(DataWriter writer, bool shouldWriteElements) {
			base.WritePropertiesData(writer, shouldWriteElements);
			writer.WriteValue(StartDatePropertyName, StartDate, DateTime.MinValue);
			writer.WriteValue(ShowExecutionPagePropertyName, ShowExecutionPage, false);
			writer.WriteValue(IsProcessExecutedBySignalPropertyName, IsProcessExecutedBySignal, false);
			writer.WriteValue(CaptionPropertyName, Caption, string.Empty);
			if (ActivatedEventElements.Count > 0) {
				writer.WriteSerializableObjectValue(ActivatedEventElementsPropertyName,
					new Collection<string>(ActivatedEventElements), null);
			}
			if (shouldWriteElements) {
				WriteFlowElementsProperty(writer);
			}
		}

		/// <inheritdoc />
		public override void WritePropertiesDataToDB(UserConnection userConnection) {
			if (!SerializeToDB) {
				return;
			}
			PersistParameterValues();
			if (!IsStateRegistered) {
				DataStorage.Register(CreateProcessData(userConnection));
				IsStateRegistered = true;
			} else {
				DataStorage.Update(CreateProcessData(userConnection), userConnection);
			}
			IsSaved = true;
		}

		/// <summary>
		/// Writes the process state to the memory.
		/// </summary>
		public virtual void WritePropertiesDataToMemory() {
			UserConnection.ProcessEngine.SetProcessPropertiesData(this);
			IsSaved = true;
		}

		/// <inheritdoc />
		public override object CloneShallow() {
			Process clone = OnPrepareForReExecute();
			return clone ?? base.CloneShallow();
		}

		#endregion

	}

	#endregion

}
