using System;
using DorraVex.Common;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Process
{
	#region Class: ProcessStartSignalEvent

	/// <summary>
	/// Сигнальное событие старта.
	/// </summary>
	public class ProcessStartSignalEvent : ProcessActivity, IProcessSignalEvent
	{

		#region Constants: Private

		/// <summary>
		/// Название поля, отвечающее за имя сигнала.
		/// </summary>
		/// <remarks>
		/// Присутствует для обратной совместимости.
		/// </remarks>
		private const string MessagePropertyName = "HR1";

		/// <summary>
		/// Название поля, ответственного за идентификатор схемы сущности.
		/// </summary>
		private const string EntitySchemaUIdPropertyName = "HR2";

		/// <summary>
		/// Название поля, ответственного за идентификатор записи.
		/// </summary>
		private const string RecordIdPropertyName = "HR3";

		#endregion

		#region Fields: Private

		private string _entityFilters;

		#endregion

		#region Constructors: Public

		/// <inheritdoc cref="ProcessStartSignalEvent"/>
		public ProcessStartSignalEvent() {
			IsInteractive = false;
		}

		/// <inheritdoc cref="ProcessStartSignalEvent"/>
		public ProcessStartSignalEvent(UserConnection userConnection) : base(userConnection) {
			IsInteractive = false;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Имя сигнала.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Флаг задержки.
		/// </summary>
		public bool WaitingRandomSignal { get; set; }

		/// <summary>
		/// Флаг задержки по сигналу от сущности.
		/// </summary>
		public bool WaitingEntitySignal { get; set; }

		/// <summary>
		/// Идентификатор схемы сущности.
		/// </summary>
		public Guid EntitySchemaUId { get; set; }

		/// <summary>
		/// Тип действия над сущностью, по которому произойдет запуск процесса.
		/// </summary>
		public EntityChangeType EntitySignal { get; set; }

		/// <summary>
		/// Уникальный идентификатор записи.
		/// </summary>
		public virtual Guid RecordId { get; set; }

		/// <summary>
		/// Изменяемые колонки.
		/// </summary>
		public string EntityChangedColumns { get; set; }

		/// <summary>
		/// Флаг наличия измененных колонок.
		/// </summary>
		public bool HasEntityColumnChange { get; set; }

		/// <summary>
		/// Флаг наличия фильтров по сущности.
		/// </summary>
		public bool HasEntityFilters { get; set; }

		/// <inheritdoc cref="IProcessSignalEvent.EntityFilters"/>
		public string EntityFilters {
			get {
				if (_entityFilters == null) {
					// Loaded the first time it is read, from the localizable string
					// "BaseElements.<Name>.EntityFilters.Value" in the owner schema's storage, and
					// cached after that.
					var entityFiltersName = "BaseElements." + Name + ".EntityFilters.Value";
					var manager = Owner.Schema.Storage;
					_entityFilters =
						new LocalizableString(manager, Owner.Schema.Name, entityFiltersName).Value;
				}
				return _entityFilters;
			}
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void AfterInternalExecute() {
			base.AfterInternalExecute();
			// Process parameters are written only in flow engine mode, and only after a successful
			// run.
			if (UseFlowEngineMode && ExecutionResult) {
				WriteProcessParameters();
			}
		}

		/// <inheritdoc />
		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
			var propertyName = reader.CurrentName;
			switch (propertyName) {
				// "HR1" is read for backward compatibility. Entity schema and record id are
				// accepted under their short keys and under their property names.
				case MessagePropertyName:
					Message = reader.GetStringValue();
					break;
				case EntitySchemaUIdPropertyName:
				case nameof(EntitySchemaUId):
					EntitySchemaUId = reader.GetGuidValue();
					break;
				case RecordIdPropertyName:
				case nameof(RecordId):
					RecordId = reader.GetGuidValue();
					break;
			}
		}

		/// <inheritdoc />
		protected override bool InternalExecute(ProcessExecutingContext context) {
			base.InternalExecute(context);
			// Marks the owning process as started by a signal.
			Owner.IsProcessExecutedBySignal = true;
			return true;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WritePropertiesData(DataWriter writer, bool writeFlowElements = true) {
			base.WritePropertiesData(writer, writeFlowElements);
			writer.WriteValue(MessagePropertyName, Message, string.Empty);
			// Written under their property names, not the short keys; reading accepts both forms.
			writer.WriteValue(nameof(EntitySchemaUId), EntitySchemaUId, Guid.Empty);
			writer.WriteValue(nameof(RecordId), RecordId, Guid.Empty);
		}

		/// <inheritdoc />
		public override void WritePropertiesDataToOwner(DataWriter writer) {
			// Wraps the properties in an object named after the element.
			writer.WriteStartObject(Name);
			WritePropertiesData(writer);
			writer.WriteFinishObject();
		}

		#endregion

	}

	#endregion

}
