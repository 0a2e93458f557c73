namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysEntityPrcStartEvent

	/// <summary>
	/// Start event of a process schema: the change of an entity, or a signal, that starts it.
	/// </summary>
	public class SysEntityPrcStartEvent : SysBaseEntity
	{

		#region Constructors: Public

		public SysEntityPrcStartEvent(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysEntityPrcStartEvent";
		}

		public SysEntityPrcStartEvent(SysEntityPrcStartEvent source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the process schema.
		/// </summary>
		public Guid ProcessSchemaId {
			get => GetTypedColumnValue<Guid>("ProcessSchemaId");
			set => SetColumnValue("ProcessSchemaId", value);
		}

		/// <summary>
		/// Identifier of the start element.
		/// </summary>
		public Guid ProcessSchemaElementUId {
			get => GetTypedColumnValue<Guid>("ProcessSchemaElementUId");
			set => SetColumnValue("ProcessSchemaElementUId", value);
		}

		/// <summary>
		/// Identifier of the entity schema.
		/// </summary>
		public Guid EntitySchemaUId {
			get => GetTypedColumnValue<Guid>("EntitySchemaUId");
			set => SetColumnValue("EntitySchemaUId", value);
		}

		/// <summary>
		/// Kind of the record change.
		/// </summary>
		public int RecordChangeType {
			get => GetTypedColumnValue<int>("RecordChangeType");
			set => SetColumnValue("RecordChangeType", value);
		}

		/// <summary>
		/// Whether the event waits for a signal.
		/// </summary>
		public bool WaitingRandomSignal {
			get => GetTypedColumnValue<bool>("WaitingRandomSignal");
			set => SetColumnValue("WaitingRandomSignal", value);
		}

		/// <summary>
		/// Signal.
		/// </summary>
		public string Signal {
			get => GetTypedColumnValue<string>("Signal");
			set => SetColumnValue("Signal", value);
		}

		/// <summary>
		/// Filters of the records.
		/// </summary>
		public string ConditionData {
			get => GetTypedColumnValue<string>("ConditionData");
			set => SetColumnValue("ConditionData", value);
		}

		/// <summary>
		/// Columns whose change starts the process.
		/// </summary>
		public string ChangedColumns {
			get => GetTypedColumnValue<string>("ChangedColumns");
			set => SetColumnValue("ChangedColumns", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysEntityPrcStartEvent(this);
		}

		#endregion

	}

	#endregion

}
