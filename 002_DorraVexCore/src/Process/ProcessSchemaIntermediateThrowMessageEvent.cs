namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	#region Class: ProcessSchemaIntermediateThrowMessageEvent

	/// <summary>
	/// Intermediate throw message event schema.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateThrowMessage",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General, DefValue = "",
			IsRequired = true, Position = 1, Group = "Behaviour", MetaPropertyName = "GL1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaIntermediateThrowMessageEvent : ProcessSchemaThrowEvent
	{

		#region Constants: Private

		/// <summary>
		/// This key must match MetaPropertyName on the Message design-mode attribute.
		/// </summary>
		private const string MessagePropertyName = "GL1";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowMessageEvent() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowMessageEvent(ProcessSchemaIntermediateThrowMessageEvent source)
				: base(source) {
			Message = source.Message;
			ThrowToBase = source.ThrowToBase;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateThrowMessageEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Message the event throws.
		/// </summary>
		public string Message { get; set; }

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "ITM";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateThrowMessageEventUId;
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
			ImageName = "intermediatethrowmessageevent-img-main.png";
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
		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			var flowElement = (FlowIntermediateThrowMessage)base.CreateFlowElement(flowSchema);
			flowElement.Message = Message;
			return flowElement;
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaIntermediateThrowMessageEvent(this);
		}

		#endregion

	}

	#endregion

}
