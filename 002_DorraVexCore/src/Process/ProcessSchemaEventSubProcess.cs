/*
 * Models a sub-process started by an event. The parameterless and schema constructors set
 * TriggeredByEvent to true, and every constructor sets the BPMN short name "ESP". The schema
 * constructor also assigns a localized caption, and WriteUIData adds the trigger flag after the
 * base UI data.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	#region Class: ProcessSchemaEventSubProcess

	[DesignModeClass(DefNamePrefix = "EventSubProcess")]
	[DesignModeProperty(Name = "SchemaUId"            , UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "SerializeToDB"        , UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "UseLastSchemaVersion" , UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaEventSubProcess : ProcessSchemaSubProcess
	{
		
		#region Constructors: Public
		
        public ProcessSchemaEventSubProcess() {
			TriggeredByEvent = true;
			Initialize();
		}

        public ProcessSchemaEventSubProcess(ProcessSchema processSchema) : base(processSchema){
			TriggeredByEvent = true;
			Caption = new LocalizableString("DorraVex.Core", "ProcessSchemaEventSubProcess.Caption");
			Initialize();
		}

        /// <summary>
        /// TriggeredByEvent is not set in this constructor.
        /// </summary>
        public ProcessSchemaEventSubProcess(ProcessSchemaEventSubProcess source) : base(source) {
			Initialize();
		}
		
		#endregion

		#region Methods: Private
		
		private void Initialize() {
			BpmnElementName = "ESP";
		}
		
		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteUIData(DataWriter writer)
		{
			base.WriteUIData(writer);
			// Written with false as the writer's default value.
			writer.WriteValue("TriggeredByEvent", TriggeredByEvent, false);
		}

        /// <inheritdoc />
        public override object Clone() => new ProcessSchemaEventSubProcess(this);

		#endregion

	}
	#endregion
}
