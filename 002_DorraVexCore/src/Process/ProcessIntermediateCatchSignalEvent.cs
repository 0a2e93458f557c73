/*
 * Makes a process element wait for a signal in one of two ways, chosen by flags loaded with the
 * element's properties. For a random signal, RegisterInDB inserts a row tied to the element's UId
 * and message, and DeleteRandomSignal removes it again on completion or cancel. For an entity
 * signal, InternalExecute links the owning process to a record and registers a listener for a
 * change type, with optional filters and columns. CompleteExecuting and CancelExecuting remove
 * that listener by the same record, schema, element and change-type key. ApplyPropertiesDataValues
 * and WritePropertiesData carry these settings to and from serialized data under camelCase names.
 */
namespace DorraVex.Core.Process
{
	using System;

	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;

	#region Class: ProcessIntermediateCatchSignalEvent
	/// <summary>
	/// Represents the class that waits for trigger signal.
	/// </summary>
	public class ProcessIntermediateCatchSignalEvent : ProcessIntermediateCatchEvent, IProcessSignalEvent
	{
		#region Constants: Private

		/// <summary>
		/// Camel-case names used when writing properties; reading accepts these as well as the
		/// PascalCase spellings.
		/// </summary>
		private const string MessagePropertyName = "message";

		private const string WaitingRandomSignalPropertyName = "waitingRandomSignal";

		private const string WaitingEntitySignalPropertyName = "waitingEntitySignal";

		private const string EntitySignalPropertyName = "entitySignal";

		private const string HasEntityColumnChangePropertyName = "hasEntityColumnChange";

		private const string HasEntityFiltersPropertyName = "hasEntityFilters";

		private const string EntityChangedColumnsPropertyName = "entityChangedColumns";

		private const string EntitySchemaUIdPropertyName = "entitySchemaUId";

		private const string RecordIdPropertyName = "recordId";

		private const string EntityFiltersPropertyName = "entityFilters";

		#endregion

		#region Constructors: Public

		public ProcessIntermediateCatchSignalEvent()
		{
		}

		public ProcessIntermediateCatchSignalEvent(UserConnection userConnection)
			: base(userConnection)
		{
		}

		#endregion

		#region Properties: Public

		public string Entity { get; set; }

		public bool NewEntityChangedColumns { get; set; }

		public string Message { get; set; }

		private string _entityFilters;
		public string EntityFilters
		{
			// When no valid filter has been set, falls back to the localized value stored in the
			// owner schema under BaseElements.<element name>.EntityFilters.Value and caches it; a
			// null result is fetched again on the next read.
			get {
				return _entityFilters ??
					(_entityFilters = new LocalizableString(Owner.Schema.Storage, Owner.Schema.Name,
						$"BaseElements.{this.Name}.EntityFilters.Value").Value);
			}
			set {
				// Only values recognised as a data-contract filter are kept; anything else is
				// stored as null, so the next read falls back to the schema resource.
				_entityFilters = ProcessConvertorUtilities.GetIsDataContractFilter(value) ? value : null;
			}
		}

		public bool WaitingRandomSignal { get; set; }

		public bool WaitingEntitySignal { get; set; }

		public Guid EntitySchemaUId { get; set; }

		public Core.Entities.EntityChangeType EntitySignal { get; set; }

		/// <summary>
		/// ID of entity record.
		/// </summary>
		public virtual Guid RecordId { get; set; }

		public string EntityChangedColumns { get; set; }

		public bool HasEntityColumnChange { get; set; }

		public bool HasEntityFilters { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Removes the rows RegisterInDB wrote for this element, matched by SysProcessElementId
		/// equal to UId; it does nothing unless the element waits for a random signal, so callers
		/// can call it without checking.
		/// </summary>
		private void DeleteRandomSignal() {
			if (!WaitingRandomSignal) {
				return;
			}
			var eventSchema = new SysProcessIntermediateEvent(UserConnection);
			var delete = new Core.DB.Delete(UserConnection).From(eventSchema.SchemaName)
				.Where("SysProcessElementId").IsEqual(Column.Parameter(this.UId));
			delete.Execute();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Runs the base reader first, then matches the current property name against both the
		/// PascalCase and the camelCase spelling, so either form of stored data is accepted;
		/// unknown names fall through untouched.
		/// </summary>
		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
			var propertyName = reader.CurrentName;
			switch (propertyName) {
				case "Message":
				case MessagePropertyName: {
					Message = reader.GetStringValue();
					break;
				}
				case "WaitingRandomSignal":
				case WaitingRandomSignalPropertyName: {
					WaitingRandomSignal = reader.GetBoolValue();
					break;
				}
				case "WaitingEntitySignal":
				case WaitingEntitySignalPropertyName: {
					WaitingEntitySignal = reader.GetBoolValue();
					break;
				}
				case "EntitySignal":
				case EntitySignalPropertyName: {
					// Stored as an integer and cast back to the enum; WritePropertiesData writes
					// it with None as the default.
					EntitySignal = (Core.Entities.EntityChangeType)reader.GetIntValue();
					break;
				}
				case "HasEntityColumnChange":
				case HasEntityColumnChangePropertyName: {
					HasEntityColumnChange = reader.GetBoolValue();
					break;
				}
				case "HasEntityFilters":
				case HasEntityFiltersPropertyName: {
					HasEntityFilters = reader.GetBoolValue();
					break;
				}
				case "NewEntityChangedColumns":
				// The PascalCase key here is NewEntityChangedColumns, but the value lands in
				// EntityChangedColumns.
				case EntityChangedColumnsPropertyName: {
					EntityChangedColumns = reader.GetStringValue();
					break;
				}
				case "EntitySchemaUId":
				case EntitySchemaUIdPropertyName: {
					EntitySchemaUId = reader.GetGuidValue();
					break;
				}
				case "RecordId":
				case RecordIdPropertyName: {
					RecordId = reader.GetGuidValue();
					break;
				}
				case "EntityFilters":
				case EntityFiltersPropertyName: {
					EntityFilters = reader.GetStringValue();
					break;
				}
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Only the entity-signal mode does work here; the random-signal mode relies on the row
		/// RegisterInDB inserts. Both modes return false.
		/// </summary>
		protected override bool InternalExecute(ProcessExecutingContext context) {
			if (WaitingEntitySignal) {
				var engine =(ProcessEngine)UserConnection.ProcessEngine;
				engine.SetProcess(Owner);
				// Filters and columns are passed as null when their flags are off, so stored but
				// disabled settings do not reach the listener; filters are first converted against
				// the schema given by EntitySchemaUId.
				string filters = HasEntityFilters ? ConvertToProcessDataSourceFilters(EntitySchemaUId, EntityFilters) : null;
				string columns = HasEntityColumnChange ? EntityChangedColumns : null;
				// The process is linked to the record before the listener is added, using the same
				// RecordId and EntitySchemaUId that CompleteExecuting and CancelExecuting later
				// use to remove it.
				engine.LinkProcessToEntity(Owner, EntitySchemaUId, RecordId);
				engine.AddProcessListener(RecordId, EntitySchemaUId, UId, filters, columns, EntitySignal);
			}
			return false;
		}

		/// <summary>
		/// Base registration always runs; the extra SysProcessIntermediateEvent row is written only
		/// for random-signal waits. Created and modified fields both get the current user's time
		/// and contact, a fresh Id is generated, and a null Message is saved as an empty string.
		/// </summary>
		internal override void RegisterInDB(UserConnection userConnection, ProcessStatus status,
			string errorDescription = null) {
			base.RegisterInDB(userConnection, status, errorDescription);
			if (!WaitingRandomSignal) {
				return;
			}
			DateTime currentDate = userConnection.CurrentUser.GetCurrentDateTime();
			var currentTime = new QueryParameter("CurrentDateTime", currentDate, DateTimeTypeName);
			var userContactId = new QueryParameter(userConnection.CurrentUser.ContactId);
			new Core.DB.Insert(userConnection).Into("SysProcessIntermediateEvent")
				.Set(IdParameterName, new QueryParameter(Guid.NewGuid()))
				.Set(CreatedOnParameterName, currentTime).Set(CreatedByIdParameterName, userContactId)
				.Set(ModifiedOnParameterName, currentTime).Set(ModifiedByIdParameterName, userContactId)
				.Set("SysProcessElementId", new QueryParameter(UId))
				.Set("Message", new QueryParameter(Message ?? string.Empty))
				.Execute();
		}

		/// <summary>
		/// Base completion runs first and its result is returned unchanged; both cleanup steps then
		/// run, each guarded by its own flag, so an element with both flags set loses both the row
		/// and the listener.
		/// </summary>
		public override bool CompleteExecuting(params object[] parameters) {
			bool result = base.CompleteExecuting(parameters);
			DeleteRandomSignal();
			// A completed element no longer waits for its record.
			if (WaitingEntitySignal) {
				UserConnection.ProcessEngine.RemoveProcessListener(RecordId, EntitySchemaUId, UId,
					EntitySignal);
			}
			return result;
		}

		/// <summary>
		/// Unlike CompleteExecuting, the two cleanups are exclusive here: with WaitingEntitySignal
		/// set, only the listener is removed and DeleteRandomSignal is not called.
		/// </summary>
		public override void CancelExecuting(params object[] parameters) {
			base.CancelExecuting(parameters);
			if (WaitingEntitySignal) {
				var engine = (ProcessEngine)UserConnection.ProcessEngine;
				engine.RemoveProcessListener(RecordId, EntitySchemaUId, UId, EntitySignal);
			} else {
				DeleteRandomSignal();
			}
		}

		/// <summary>
		/// Each value is written under its camelCase name together with its default, using the same
		/// names ApplyPropertiesDataValues reads back.
		/// </summary>
		public override void WritePropertiesData(DataWriter writer, bool writeFlowElements = true) {
			base.WritePropertiesData(writer, writeFlowElements);
			writer.WriteValue(MessagePropertyName, Message, string.Empty);
			writer.WriteValue(WaitingRandomSignalPropertyName, WaitingRandomSignal, false);
			writer.WriteValue(WaitingEntitySignalPropertyName, WaitingEntitySignal, false);
			writer.WriteValue(EntitySignalPropertyName, EntitySignal,
				Core.Entities.EntityChangeType.None);
			writer.WriteValue(HasEntityColumnChangePropertyName, HasEntityColumnChange, false);
			writer.WriteValue(HasEntityFiltersPropertyName, HasEntityFilters, false);
			writer.WriteValue(EntityChangedColumnsPropertyName, EntityChangedColumns, string.Empty);
			writer.WriteValue(EntitySchemaUIdPropertyName, EntitySchemaUId, Guid.Empty);
			writer.WriteValue(RecordIdPropertyName, RecordId, Guid.Empty);
			writer.WriteValue(EntityFiltersPropertyName, EntityFilters, string.Empty);
		}

		/// <summary>
		/// Wraps the element's properties in an object named after the element, as part of the
		/// owner's data.
		/// </summary>
		public override void WritePropertiesDataToOwner(DataWriter writer) {
			writer.WriteStartObject(Name);
			WritePropertiesData(writer);
			writer.WriteFinishObject();
		}

		#endregion

	}

	#endregion

}
