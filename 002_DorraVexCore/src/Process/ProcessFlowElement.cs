namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Data;
	using DorraVex.Core;

	#region Class: ProcessFlowElement

	/// <summary>
	/// Represents the base element of the process flow: events, gateways, tasks and processes.
	/// </summary>
	public class ProcessFlowElement
	{

		#region Constants: Protected

		/// <summary>
		/// Name of the identifier column.
		/// </summary>
		protected const string IdParameterName = "Id";

		/// <summary>
		/// Name of the creation date column.
		/// </summary>
		protected const string CreatedOnParameterName = "CreatedOn";

		/// <summary>
		/// Name of the author column.
		/// </summary>
		protected const string CreatedByIdParameterName = "CreatedById";

		/// <summary>
		/// Name of the modification date column.
		/// </summary>
		protected const string ModifiedOnParameterName = "ModifiedOn";

		/// <summary>
		/// Name of the modifier column.
		/// </summary>
		protected const string ModifiedByIdParameterName = "ModifiedById";

		/// <summary>
		/// Name of the date and time parameter type.
		/// </summary>
		protected const string DateTimeTypeName = "DateTime";

		/// <summary>
		/// Name of the column that stores the element properties data.
		/// </summary>
		protected const string PropertiesDataParameterName = "PropertiesData";

		/// <summary>
		/// Name of the status value.
		/// </summary>
		protected const string StatusParameterName = "Status";

		/// <summary>
		/// Name of the schema element identifier.
		/// </summary>
		protected const string SchemaElementUIdParameterName = "SchemaElementUId";

		/// <summary>
		/// Name of the element type.
		/// </summary>
		protected const string TypeParameterName = "Type";

		/// <summary>
		/// Key of the element identifier in the properties data.
		/// </summary>
		protected const string UIdPropertyName = "HK1";

		/// <summary>
		/// Key of the element name in the properties data.
		/// </summary>
		protected const string NamePropertyName = "HK2";

		/// <summary>
		/// Key of the element status in the properties data.
		/// </summary>
		protected const string StatusPropertyName = "HL1";

		#endregion

		#region Constants: Private

		private const string IsStateRegisteredPropertyName = "HL3";
		private const string SchemaElementUIdPropertyName = "HK3";
		private const string IsExecutedPropertyName = "HK4";
		private const string ExecutionResultPropertyName = "HK5";
		private const string LoopCounterPropertyName = "HK6";
		private const string CreatedInSchemaUIdPropertyName = "HK7";
		private const string PreviousFlowElementsPropertyName = "HK8";
		private const string TypePropertyName = "HK9";

		#endregion

		#region Fields: Private

		private static readonly global::Common.Logging.ILog _log =
			global::Common.Logging.LogManager.GetLogger("Process");

		private Collection<string> _previousFlowElements;
		private ProcessStatus _status = ProcessStatus.Idle;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessFlowElement"/> class.
		/// </summary>
		public ProcessFlowElement() {
			IsInteractive = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessFlowElement"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public ProcessFlowElement(UserConnection userConnection) : this() {
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Logger of the process elements.
		/// </summary>
		protected internal static global::Common.Logging.ILog Log => _log;

		/// <summary>
		/// Indicates whether the element runs in the flow engine (interpreted) mode.
		/// </summary>
		protected virtual bool UseFlowEngineMode => Owner != null && Owner.UseFlowEngineMode;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Flow context of the current execution.
		/// </summary>
		internal FlowContext FlowContext { get; set; }

		/// <summary>
		/// Indicates whether the element state is being restored from the saved data.
		/// </summary>
		internal bool IsRestoringState { get; set; }

		/// <summary>
		/// Indicates whether the element state is registered in the storage.
		/// </summary>
		internal bool IsStateRegistered { get; set; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Element identifier.
		/// </summary>
		public virtual Guid UId { get; set; }

		/// <summary>
		/// Element name.
		/// </summary>
		public virtual string Name { get; set; }

		/// <summary>
		/// Element type name.
		/// </summary>
		public virtual string Type { get; set; }

		/// <summary>
		/// Process that owns the element.
		/// </summary>
		public virtual Process Owner { get; set; }

		/// <summary>
		/// Identifier of the schema element of the element.
		/// </summary>
		public virtual Guid SchemaElementUId { get; set; }

		/// <summary>
		/// Identifier of the schema that holds the element.
		/// </summary>
		public virtual Guid SchemaUId { get; set; }

		/// <summary>
		/// Identifier of the process schema in which the element instance was created.
		/// </summary>
		public virtual Guid CreatedInSchemaUId { get; set; }

		/// <summary>
		/// Element status.
		/// </summary>
		public virtual ProcessStatus Status {
			get => _status;
			set => _status = value;
		}

		/// <summary>
		/// Indicates whether the element state is stored in the database.
		/// </summary>
		public virtual bool SerializeToDB { get; set; }

		/// <summary>
		/// Indicates whether the element execution is written to the process log.
		/// </summary>
		public virtual bool IsLogging { get; set; }

		/// <summary>
		/// Indicates whether the element was executed.
		/// </summary>
		public virtual bool IsExecuted { get; internal set; }

		/// <summary>
		/// Result of the last execution.
		/// </summary>
		public virtual bool ExecutionResult { get; internal set; }

		/// <summary>
		/// Number of the element executions in the process loop.
		/// </summary>
		public virtual int LoopCounter { get; internal set; }

		/// <summary>
		/// Names of the flow elements that precede the element.
		/// </summary>
		public virtual Collection<string> PreviousFlowElements {
			get => _previousFlowElements ??= new Collection<string>();
			set => _previousFlowElements = value;
		}

		/// <summary>
		/// Handler called when the element is executed.
		/// </summary>
		public virtual EventHandler<ProcessActivityAfterEventArgs> ExecutedEventHandler { get; set; }

		/// <summary>
		/// Indicates whether the element interacts with a user.
		/// </summary>
		public bool IsInteractive { get; set; }

		/// <summary>
		/// Indicates whether the element is a process.
		/// </summary>
		public virtual bool IsProcess => false;

		#endregion

		#region Methods: Private

		private string GetProcessElementTypeName() => Type.IsNullOrEmpty() ? GetType().Name : Type;

		private static string ReadIntoPropertiesData(IDataReader reader) {
			reader.ReadInto();
			string name = reader.CurrentName;
			return name.IsNullOrEmpty() ? reader.Read() : name;
		}

		private void ApplyBasePropertiesDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				case UIdPropertyName:
					UId = reader.GetGuidValue();
					break;
				case NamePropertyName:
					Name = reader.GetStringValue();
					break;
				case StatusPropertyName:
					Status = reader.GetEnumValue<ProcessStatus>();
					break;
				case IsStateRegisteredPropertyName:
					IsStateRegistered = reader.GetBoolValue();
					break;
				case SchemaElementUIdPropertyName:
					SchemaElementUId = reader.GetGuidValue();
					break;
				case IsExecutedPropertyName:
					IsExecuted = reader.GetBoolValue();
					break;
				case ExecutionResultPropertyName:
					ExecutionResult = reader.GetBoolValue();
					break;
				case LoopCounterPropertyName:
					LoopCounter = reader.GetIntValue();
					break;
				case CreatedInSchemaUIdPropertyName:
					CreatedInSchemaUId = reader.GetGuidValue();
					break;
				case TypePropertyName:
					Type = reader.GetStringValue();
					break;
				case PreviousFlowElementsPropertyName:
					PreviousFlowElements = ReadSerializableObjectValue<Collection<string>>(reader);
					break;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Executes the element logic. The base element has no own logic and completes at once.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <returns>True if the element is completed, false if it waits.</returns>
		protected virtual bool InternalExecute(ProcessExecutingContext context) {
			return true;
		}

		/// <summary>
		/// Calls the executed handler of the element.
		/// </summary>
		/// <param name="e">Execution result arguments.</param>
		protected virtual void OnExecuted(ProcessActivityAfterEventArgs e) {
			ExecutedEventHandler?.Invoke(this, e);
		}

		/// <summary>
		/// Applies the current value of the reader to the element property.
		/// </summary>
		/// <param name="reader">Properties data reader.</param>
		protected virtual void ApplyPropertiesDataValues(DataReader reader) {
			ApplyBasePropertiesDataValue(reader);
		}

		/// <summary>
		/// Reads the values of the current object of the reader and passes each of them to the action.
		/// The values that an element wrote inside an object named after itself are read from that object.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		/// <param name="applyPropertiesDataValue">Action that applies the current value.</param>
		protected void ReadPropertiesData<TReader>(TReader reader, Action<TReader> applyPropertiesDataValue)
				where TReader : IDataReader {
			string name = ReadIntoPropertiesData(reader);
			bool isNamedObject = !(reader is IProcessParametersDataReader) && name.IsNotNullOrEmpty() && name == Name;
			if (isNamedObject) {
				name = ReadIntoPropertiesData(reader);
			}
			while (name.IsNotNullOrEmpty()) {
				applyPropertiesDataValue(reader);
				name = reader.Read();
			}
			reader.ReadOut();
			if (isNamedObject) {
				reader.ReadOut();
			}
		}

		/// <summary>
		/// Reads the serialized object value of the reader.
		/// </summary>
		/// <param name="reader">Properties data reader.</param>
		protected static T ReadSerializableObjectValue<T>(DataReader reader) {
			object value = reader.ReadSerializableObjectValue();
			return value is T typedValue ? typedValue : default(T);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns the process element log record for the schema element.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="processUId">Process identifier.</param>
		/// <param name="schemaElement">Schema element.</param>
		internal static ProcessElementLog GetProcessElementLog(UserConnection userConnection, Guid processUId,
				BaseProcessSchemaElement schemaElement) {
			var currentUser = userConnection.CurrentUser;
			return new ProcessElementLog {
				SysProcessId = processUId,
				OwnerId = currentUser.ContactId,
				CreatedById = currentUser.ContactId,
				ModifiedById = currentUser.ContactId,
				Caption = (string)schemaElement.Caption,
				SchemaElementUId = schemaElement.UId,
				Type = schemaElement.TypeName
			};
		}

		/// <summary>
		/// Defines whether the log record must not be written.
		/// </summary>
		/// <param name="process">Process that writes the log.</param>
		/// <param name="status">Status to write.</param>
		/// <param name="isForceLogging">Indicates whether the log is written in any case.</param>
		/// <param name="isEmbedded">Indicates whether the element belongs to an embedded process.</param>
		/// <param name="isLogging">Indicates whether the element is logged.</param>
		internal static bool ShouldSkipWriteLog(Process process, ProcessStatus status, bool isForceLogging,
				bool isEmbedded, bool isLogging) {
			if (isForceLogging) {
				return false;
			}
			if (isEmbedded || process == null || process.IsEmbedded) {
				return true;
			}
			if (status == ProcessStatus.Error) {
				return false;
			}
			return !isLogging || !process.IsLogging;
		}

		/// <summary>
		/// Defines whether the element data is registered in the storage.
		/// </summary>
		internal virtual bool GetCanRegisterElementData() {
			return IsInteractive || !GlobalAppSettings.FeatureUseIsInteractiveProcessElementsBehaviour;
		}

		/// <summary>
		/// Returns the element instance to execute: a finished element is executed by its copy.
		/// </summary>
		internal virtual ProcessFlowElement GetExecutingItem() {
			if (!IsExecuted) {
				return this;
			}
			var element = (ProcessFlowElement)CloneShallow();
			element.IsExecuted = false;
			element.ExecutionResult = false;
			element.Status = ProcessStatus.Idle;
			element.LoopCounter = LoopCounter + 1;
			return element;
		}

		/// <summary>
		/// Registers the element in the storage and in the process log.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="status">Element status.</param>
		/// <param name="errorDescription">Error description.</param>
		internal virtual void RegisterInDB(UserConnection userConnection, ProcessStatus status,
				string errorDescription = null) {
			Process owner = Owner;
			if (owner == null) {
				return;
			}
			Status = status;
			if (SerializeToDB && GetCanRegisterElementData()) {
				var currentUser = userConnection.CurrentUser;
				owner.DataStorage.Register(new ProcessElementData {
					Id = UId,
					ProcessId = owner.UId,
					SchemaElementUId = SchemaElementUId,
					SchemaUId = SchemaUId,
					Status = status,
					CreatedById = currentUser.ContactId,
					ModifiedById = currentUser.ContactId,
					OwnerId = currentUser.ContactId
				});
				IsStateRegistered = true;
			}
			if (ShouldSkipWriteLog(owner, status, false, false, IsLogging)) {
				return;
			}
			BaseProcessSchemaElement schemaElement = GetSchemaElement(SchemaElementUId);
			if (schemaElement == null) {
				return;
			}
			ProcessElementLog elementLog = GetProcessElementLog(userConnection, owner.UId, schemaElement);
			elementLog.Id = UId;
			elementLog.Status = status;
			elementLog.Type = GetProcessElementTypeName();
			elementLog.ErrorDescription = errorDescription;
			owner.LogStorage.Register(elementLog);
		}

		/// <summary>
		/// Sets the element status and writes it to the process log.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="newStatus">New status.</param>
		/// <param name="errorDescription">Error description.</param>
		internal virtual void UpdateStatusInLog(UserConnection userConnection, ProcessStatus newStatus,
				string errorDescription = null) {
			Status = newStatus;
			Process owner = Owner;
			if (owner == null || ShouldSkipWriteLog(owner, newStatus, false, false, IsLogging)) {
				return;
			}
			owner.LogStorage.Update(new ProcessElementLog {
				Id = UId,
				ModifiedById = userConnection.CurrentUser.ContactId,
				Status = newStatus,
				ErrorDescription = errorDescription
			});
		}

		/// <summary>
		/// Sets the status of the owner process and writes it to the process log.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="owner">Owner process.</param>
		/// <param name="status">New status.</param>
		/// <param name="description">Status description.</param>
		internal virtual void UpdateOwnerStatus(UserConnection userConnection, Process owner, ProcessStatus status,
				string description = null) {
			if (owner == null) {
				return;
			}
			owner.UpdateStatusInLog(userConnection, status, description);
		}

		/// <summary>
		/// Writes the element error to the process log.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="errorMessage">Error message.</param>
		internal virtual void WriteErrorToProcessLog(UserConnection userConnection, string errorMessage) {
			UpdateOwnerStatus(userConnection, Owner, ProcessStatus.Error, errorMessage);
			UpdateStatusInLog(userConnection, ProcessStatus.Error, errorMessage);
		}

		/// <summary>
		/// Returns the data of the element for the user interaction.
		/// </summary>
		internal virtual string GetInteractionData() {
			return string.Empty;
		}

		/// <summary>
		/// Initializes the element parameters with the values of the reader.
		/// </summary>
		/// <param name="dataReader">Parameter values reader.</param>
		internal virtual void InitializeParameters(DataReader dataReader) {
			ReadPropertiesData(dataReader, ApplyPropertiesDataValues);
		}

		/// <summary>
		/// Actualizes the element in the owner process state.
		/// </summary>
		/// <param name="processElementIsCloned">Indicates whether the element is a clone.</param>
		internal virtual void ActualizeOwnerState(bool processElementIsCloned) {
			Owner?.ActualizeProcessElement(this);
		}

		/// <summary>
		/// Returns the schema element with the specified identifier from the owner schema.
		/// </summary>
		/// <param name="schemaElementUId">Schema element identifier.</param>
		internal BaseProcessSchemaElement GetSchemaElement(Guid schemaElementUId) {
			Process owner = Owner;
			if (owner == null) {
				return null;
			}
			BaseProcessSchema schema = owner.IsEmbedded && owner.Schema is ProcessBasedSchema processBasedSchema
				? processBasedSchema.EventsProcessSchema
				: owner.BaseProcessSchema;
			return schema?.BaseElements.FindByUId(schemaElementUId);
		}

		/// <summary>
		/// Returns the schema element of the element.
		/// </summary>
		internal BaseProcessSchemaElement GetCurrentSchemaElement() {
			return GetSchemaElement(SchemaElementUId);
		}

		#endregion

		#region Methods: Private Protected

		/// <summary>
		/// Executes the element and sets its state.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <returns>True if the element is completed, false if it waits.</returns>
		private protected virtual bool ExecuteItem(ProcessExecutingContext context) {
			if (Status != ProcessStatus.Running) {
				if (UId == Guid.Empty) {
					UId = Guid.NewGuid();
				}
				RegisterInDB(context.UserConnection, ProcessStatus.Running);
			}
			bool result = InternalExecute(context);
			IsExecuted = true;
			ExecutionResult = result;
			UpdateStatusInLog(context.UserConnection, result ? ProcessStatus.Done : ProcessStatus.Running);
			return result;
		}

		/// <summary>
		/// Handles the error of the element execution.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <param name="exception">Execution error.</param>
		/// <returns>True if the error is handled, false if it must be thrown.</returns>
		private protected virtual bool HandleExecutionError(ProcessExecutingContext context, Exception exception) {
			Log.Error($"Error during executing element \"{Name}\" in process \"{Owner?.Name}\"", exception);
			if (Owner == null || Owner.IsEmbedded) {
				return false;
			}
			WriteErrorToProcessLog(context.UserConnection, exception.ToString());
			return true;
		}

		#endregion

		#region Methods: Protected Internal

		/// <summary>
		/// Copies the state of the specified element.
		/// </summary>
		/// <param name="processElement">Source element.</param>
		protected internal virtual void Assign(ProcessFlowElement processElement) {
			UId = processElement.UId;
			Name = processElement.Name;
			Type = processElement.Type;
			Owner = processElement.Owner;
			SchemaElementUId = processElement.SchemaElementUId;
			CreatedInSchemaUId = processElement.CreatedInSchemaUId;
			SerializeToDB = processElement.SerializeToDB;
			IsLogging = processElement.IsLogging;
			IsInteractive = processElement.IsInteractive;
			LoopCounter = processElement.LoopCounter;
			PreviousFlowElements = new Collection<string>(processElement.PreviousFlowElements);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Executes the element and, when it is completed or failed, calls the executed handler.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <returns>True if the element is completed, false if it waits or failed.</returns>
		public virtual bool Execute(ProcessExecutingContext context) {
			bool result;
			try {
				result = ExecuteItem(context);
			} catch (Exception exception) {
				if (!HandleExecutionError(context, exception)) {
					throw;
				}
				OnExecuted(new ProcessActivityAfterEventArgs {
					Result = false,
					Context = context,
					FlowContextId = FlowContext?.Id ?? Guid.Empty,
					ErrorOccured = true,
					Exception = exception
				});
				return false;
			}
			OnExecuted(new ProcessActivityAfterEventArgs {
				Result = result,
				Context = context,
				FlowContextId = FlowContext?.Id ?? Guid.Empty
			});
			return result;
		}

		/// <summary>
		/// Returns the performer of the element.
		/// </summary>
		/// <param name="performerUId">Performer contact identifier.</param>
		/// <returns>True if the element has a performer.</returns>
		public virtual bool TryGetPerformer(out Guid performerUId) {
			performerUId = Guid.Empty;
			return false;
		}

		/// <summary>
		/// Creates a shallow copy of the element.
		/// </summary>
		public virtual object CloneShallow() {
			return MemberwiseClone();
		}

		/// <summary>
		/// Reads the element state from its own storage.
		/// </summary>
		public virtual void ReadPropertiesData() {
		}

		/// <summary>
		/// Reads the element state.
		/// </summary>
		/// <param name="reader">Properties data reader.</param>
		public virtual void ReadPropertiesData(DataReader reader) {
			ReadPropertiesData(reader, ApplyPropertiesDataValues);
		}

		/// <summary>
		/// Reads the element state from the data of the owner process.
		/// </summary>
		/// <param name="reader">Owner properties data reader.</param>
		public virtual void ReadPropertiesDataFromOwner(DataReader reader) {
			ReadPropertiesData(reader);
		}

		/// <summary>
		/// Writes the element state to its own storage.
		/// </summary>
		public virtual void WritePropertiesData() {
		}

		/// <summary>
		/// Writes the element state.
		/// </summary>
		/// <param name="writer">Properties data writer.</param>
		public virtual void WritePropertiesData(DataWriter writer) {
			WritePropertiesData(writer, true);
		}

		/// <summary>
		/// Writes the element state.
		/// </summary>
		/// <param name="writer">Properties data writer.</param>
		/// <param name="shouldWriteElements">Indicates whether the nested flow elements are written.</param>
		public virtual void WritePropertiesData(DataWriter writer, bool shouldWriteElements) {
			writer.WriteValue(UIdPropertyName, UId, Guid.Empty);
			writer.WriteValue(NamePropertyName, Name, string.Empty);
			writer.WriteValue(StatusPropertyName, Status, ProcessStatus.Inactive);
			writer.WriteValue(IsStateRegisteredPropertyName, IsStateRegistered, false);
			writer.WriteValue(SchemaElementUIdPropertyName, SchemaElementUId, Guid.Empty);
			writer.WriteValue(TypePropertyName, Type, string.Empty);
			writer.WriteValue(IsExecutedPropertyName, IsExecuted, false);
			writer.WriteValue(ExecutionResultPropertyName, ExecutionResult, false);
			writer.WriteValue(LoopCounterPropertyName, LoopCounter, 0);
			writer.WriteValue(CreatedInSchemaUIdPropertyName, CreatedInSchemaUId, Guid.Empty);
			if (_previousFlowElements != null && _previousFlowElements.Count > 0) {
				writer.WriteSerializableObjectValue(PreviousFlowElementsPropertyName, _previousFlowElements);
			}
		}

		/// <summary>
		/// Writes the element state to the data of the owner process.
		/// </summary>
		/// <param name="writer">Owner properties data writer.</param>
		public virtual void WritePropertiesDataToOwner(DataWriter writer) {
			WritePropertiesData(writer);
		}

		/// <summary>
		/// Writes the element state to the database.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public virtual void WritePropertiesDataToDB(UserConnection userConnection) {
			Process owner = Owner;
			if (!SerializeToDB || owner == null || !IsStateRegistered) {
				return;
			}
			owner.DataStorage.Update(new ProcessElementData {
				Id = UId,
				ProcessId = owner.UId,
				SchemaElementUId = SchemaElementUId,
				SchemaUId = SchemaUId,
				Status = Status,
				ModifiedById = userConnection.CurrentUser.ContactId,
				PropertiesData = Encoding.UTF8.GetBytes(GetPropertiesData(false))
			});
		}

		/// <summary>
		/// Returns the element state as JSON.
		/// </summary>
		public virtual string GetPropertiesData() {
			return GetPropertiesData(true);
		}

		/// <summary>
		/// Returns the element state as JSON.
		/// </summary>
		/// <param name="shouldWriteElements">Indicates whether the nested flow elements are written.</param>
		public virtual string GetPropertiesData(bool shouldWriteElements) {
			var stringBuilder = new StringBuilder();
			var settings = new JsonDataWriterSettings {
				WriteDefValues = false
			};
			using (var writer = new JsonDataWriter(settings, new StringWriter(stringBuilder))) {
				writer.WriteStartObject(Name);
				WritePropertiesData(writer, shouldWriteElements);
				writer.WriteFinishObject();
			}
			return stringBuilder.ToString();
		}

		/// <inheritdoc />
		public override string ToString() {
			return $"{GetType().Name} \"{Name}\" ({UId})";
		}

		#endregion

	}

	#endregion

}
