namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	#region Class: ProcessSchemaIntermediateThrowSignalEvent

	/// <summary>
	/// Intermediate throw signal event schema.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateThrowSignal",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General, DefValue = "",
			IsRequired = true, Position = 1, Group = "Behaviour", MetaPropertyName = "GM1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaIntermediateThrowSignalEvent : ProcessSchemaThrowEvent
	{

		#region Constants: Private

		/// <summary>
		/// This key must match MetaPropertyName on the Message design-mode attribute.
		/// </summary>
		private const string MessagePropertyName = "GM1";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowSignalEvent() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowSignalEvent(ProcessSchemaIntermediateThrowSignalEvent source)
				: base(source) {
			Message = source.Message;
			ThrowToBase = source.ThrowToBase;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowSignalEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Signal the event throws.
		/// </summary>
		public string Message { get; set; }

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "ITS";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateThrowSignalEventUId;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == MessagePropertyName) {
				Message = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageName = "intermediatethrowsignalevent-img-main.png";
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes metadata to the data record.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(MessagePropertyName, Message, string.Empty);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaIntermediateThrowSignalEvent(this);
		}

		#endregion

	}

	#endregion

}
