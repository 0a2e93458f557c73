namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	#region Class: ProcessSchemaIntermediateCatchMessageEvent

	/// <summary>
	/// Intermediate catch message event schema.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateCatchMessage",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General, DefValue = "",
			IsRequired = true, Position = 1, Group = "Behaviour", MetaPropertyName = "GK1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaIntermediateCatchMessageEvent : ProcessSchemaIntermediateCatchEvent
	{

		#region Constants: Private

		/// <summary>
		/// This key must match MetaPropertyName on the Message design-mode attribute.
		/// </summary>
		private const string MessagePropertyName = "GK1";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchMessageEvent() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchMessageEvent(ProcessSchemaIntermediateCatchMessageEvent source)
				: base(source) {
			Message = source.Message;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchMessageEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Message the event waits for.
		/// </summary>
		public string Message {
			get {
				return Condition;
			}
			set {
				Condition = value;
			}
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "ICM";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateCatchMessageEventUId;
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
			ImageName = "intermediatecatchmessageevent-img-main.png";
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
			var flowElement = (FlowIntermediateCatchMessage)base.CreateFlowElement(flowSchema);
			flowElement.Message = Message;
			return flowElement;
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaIntermediateCatchMessageEvent(this);
		}

		#endregion

	}

	#endregion

}
