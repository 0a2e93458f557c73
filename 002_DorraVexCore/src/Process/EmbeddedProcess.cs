namespace DorraVex.Core.Process
{
	using System;
	using System.IO;
	using System.Text;
	using DorraVex.Common;

	/// <summary>
	/// The base class of the embedded process.
	/// </summary>
	public abstract class EmbeddedProcess : Process
	{
		#region Constructors: Protected

		/// <summary>
		/// An embedded process lives only in memory: it is not registered, logged or serialized to
		/// the database.
		/// </summary>
		protected EmbeddedProcess(UserConnection userConnection)
				: base(userConnection) {
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Defines whether a process start is forcibly logged to <see cref="SysProcessLog"/>.
		/// </summary>
		internal override bool IsForceLogging => false;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Indicates whether the process is an embedded process.
		/// </summary>
		public override bool IsEmbedded => true;

		/// <summary>
		/// Indicates whether the element state
		/// should be stored in the database.
		/// </summary>
		public override bool SerializeToDB => false;

		/// <summary>
		/// Indicates whether the element state
		/// should be stored in the memory.
		/// </summary>
		public override bool SerializeToMemory => true;

		/// <inheritdoc />
		public override bool IsLogging => false;

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns the schema with the specified identifier: the entity schema that the embedded process belongs to.
		/// </summary>
		/// <param name="schemaUId">Entity schema identifier.</param>
		/// <returns>Entity schema.</returns>
		protected override Schema GetSchema(Guid schemaUId) {
			return UserConnection.EntitySchemaManager.GetInstanceByUId(schemaUId);
		}

		/// <summary>
		/// Starts a process operation.
		/// </summary>
		/// <param name="context">Current operation context.</param>
		/// <returns>Result of processing the queue.</returns>
		protected override bool InternalExecute(ProcessExecutingContext context) {
			// The context is stored before PrepareStart so that start-up steps can reach it.
			InternalContext = context;
			PrepareStart(context);
			// ProcessQueue is overridden below to return true at once, so this returns true after
			// preparing the start.
			return ProcessQueue(context);
		}

		/// <summary>
		/// Completes the process by removing its stored properties data.
		/// </summary>
		protected override bool CompleteProcess() {

			// Stored property data is removed if present; a missing entry does not block completion.
			UserConnection.ProcessEngine.RemoveProcessPropertiesData(InstanceUId);
			return true;
		}

		/// <summary>
		/// Does not register the embedded process in the database.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
		/// <param name="newStatus">New process status.</param>
		/// <param name="errorDescription">Error message.</param>
		internal override void RegisterInDB(UserConnection userConnection, ProcessStatus newStatus, string errorDescription = null) {
			return;
		}

		/// <summary>
		/// Does not update the status of the log in the database.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
		/// <param name="newStatus">New process status.</param>
		/// <param name="errorDescription">Error message.</param>
		internal override void UpdateStatusInLog(UserConnection userConnection, ProcessStatus newStatus, string errorDescription = null) {
			return;
		}

		/// <inheritdoc/>
		protected internal override bool ProcessQueue(ProcessExecutingContext context) {
			return true;
		}

		/// <summary>
		/// Determines whether the properties of a flow element should be written.
		/// </summary>
		/// <param name="flowElement"><see cref="ProcessFlowElement"/> instance.</param>
		/// <returns>True if element properties should be written, otherwise returns false.</returns>
		protected internal override bool ShouldWriteFlowElementProperties(ProcessFlowElement flowElement) {
			// Only activities are written; intermediate catch events and non-activity elements are
			// skipped.
			if (flowElement is ProcessIntermediateCatchEvent || !(flowElement is ProcessActivity)) {
				return false;
			}

			var activity = flowElement as ProcessActivity;

			// Finished sub-process activities (done, error, cancelled) have no state worth
			// keeping.
			if (activity.IsProcess) {
				if (activity.Status == ProcessStatus.Done || activity.Status == ProcessStatus.Error
						|| activity.Status == ProcessStatus.Cancelled) {
					return false;
				}
			}

			// Activities still waiting are not written either.
			return activity.Status != ProcessStatus.Wait;
		}

		/// <inheritdoc/>
		protected internal override void WriteFlowElementsProperty(DataWriter writer) {
			writer.WriteStartCollection(FlowElementsPropertyName);
			foreach (var flowElementsGroup in FlowElements) {
				// Groups are keyed by element; whether to write is decided from the first entry
				// but the last entry is what gets written.
				if (flowElementsGroup.Value.Count > 0 && ShouldWriteFlowElementProperties(flowElementsGroup.Value[0])) {
					writer.WriteStartObject();
					writer.WriteStartCollection(flowElementsGroup.Key.ToString());
					ProcessFlowElement flowElement = flowElementsGroup.Value[flowElementsGroup.Value.Count - 1];
					writer.WriteStartObject();
					bool isUserTask = flowElement is ProcessUserTask;
					// User tasks write their data without a named wrapper object; other elements
					// are wrapped under their own name.
					if (!isUserTask) {
						writer.WriteStartObject(flowElement.Name);
					}
					flowElement.WritePropertiesData(writer);
					if (!isUserTask) {
						writer.WriteFinishObject();
					}
					// The element also persists its own data through its own default store, in
					// addition to the writer output.
					flowElement.WritePropertiesData();
					writer.WriteFinishObject();
					writer.WriteFinishCollection();
					writer.WriteFinishObject();
				}
			}
			writer.WriteFinishCollection();
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc/>
		public override bool Execute(UserConnection userConnection) {
			var context = new ProcessExecutingContext(userConnection);
			// Throw events are raised before execution starts, in the order stored in ThrowEvents.
			foreach (string throwEventName in ThrowEvents) {
				ThrowEvent(context, throwEventName);
			}
			return Execute(context);
		}

		/// <summary>
		/// Deserializes data from memory. Obsolete. Use the ReadPropertiesDataFromMemory() method.
		/// </summary>
		public override void ReadPropertiesData() {
			ReadPropertiesDataFromMemory();
		}

		/// <summary>
		/// Not supported for the embedded process.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
		public override void ReadPropertiesDataFromDB(UserConnection userConnection) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Serializes data to memory.
		/// Obsolete. Use the WritePropertiesDataToMemory() method.
		/// </summary>
		public override void WritePropertiesData() {
			WritePropertiesDataToMemory();
		}

		/// <summary>
		/// Does not serialize data to the database.
		/// </summary>
		/// <param name="userConnection"><see cref="UserConnection"/> instance.</param>
		public override void WritePropertiesDataToDB(UserConnection userConnection) {
			return;
		}

		/// <inheritdoc />
		public override string GetPropertiesData(bool writeFlowElements = true) {
			var stringBuilder = new StringBuilder();
			// Default values are omitted, so the JSON holds only properties that differ from their
			// defaults.
			var jsonWriterSettings = new JsonDataWriterSettings {WriteDefValues = false};
			using (var writer = new JsonDataWriter(jsonWriterSettings, new StringWriter(stringBuilder))) {
				writer.WriteStartObject(Name);
				WritePropertiesData(writer, writeFlowElements);
				writer.WriteFinishObject();
			}
			return stringBuilder.ToString();
		}

		#endregion
	}

}
