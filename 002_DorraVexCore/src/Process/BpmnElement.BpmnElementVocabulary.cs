namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Short codes identifying diagram element types; they are stored values, so changing one
	/// breaks matching existing elements.
	/// </summary>
	public static class BpmnElementVocabulary
	{

		#region Constants: Internal

		/// <summary>
		/// The token name for cancellation flow.
		/// </summary>
		internal const string FlowCancellationTokenName = "FCT";

		/// <summary>
		/// The name of the iterator gateway for the iteration flow.
		/// </summary>
		internal const string FlowIteratorGatewayName = "FIG";

		/// <summary>
		/// The token name for the background flow.
		/// </summary>
		internal const string FlowBackgroundTokenName = "FBT";

		/// <summary>
		/// The name of the synchronous iterator gateway for the iteration flow.
		/// </summary>
		internal const string FlowJoinIteratorGatewayName = "FJIG";

		/// <summary>
		/// The token name for the iteration flow.
		/// </summary>
		internal const string FlowIterationTokenName = "FIT";

		/// <summary>
		/// The compensation sequence flow element name.
		/// </summary>
		internal const string CompensationSequenceFlowName = "CF";

		#endregion

		#region Constants: Public

		/// <summary>
		/// The collaboration diagram element name.
		/// </summary>
		public const string CollaborationDiagramName = "CB";

		/// <summary>
		/// The start element name.
		/// </summary>
		public const string StartEventName = "SE";

		/// <summary>
		/// The message start element name.
		/// </summary>
		public const string StartMessageName = "SM";

		/// <summary>
		/// The signal start element name.
		/// </summary>
		public const string StartSignalName = "SS";

		/// <summary>
		/// The timer start element name.
		/// </summary>
		public const string StartTimerEventName = "STE";

		/// <summary>
		/// The terminate end element name.
		/// </summary>
		public const string TerminateEventName = "TE";

		/// <summary>
		/// The boundary event element name.
		/// </summary>
		public const string BoundaryEventName = "BE";

		/// <summary>
		/// The user task element name.
		/// </summary>
		public const string UserTaskName = "UT";

		/// <summary>
		/// The unsupported BPMN element name.
		/// </summary>
		public const string UnsupportedElementName = "UE";

		/// <summary>
		/// The script task element name.
		/// </summary>
		public const string ScriptTaskName = "ST";

		/// <summary>
		/// The formula task element name.
		/// </summary>
		public const string FormulaTaskName = "FT";

		/// <summary>
		/// The sequence flow element name.
		/// </summary>
		public const string SequenceFlowName = "SF";

		/// <summary>
		/// The conditional sequence flow element name.
		/// </summary>
		public const string ConditionalSequenceFlowName = "CSF";

		/// <summary>
		/// The parallel gateway element name.
		/// </summary>
		public const string ParallelGatewayName = "PG";

		/// <summary>
		/// The exclusive gateway element name.
		/// </summary>
		public const string ExclusiveGatewayName = "EG";

		/// <summary>
		/// The inclusive gateway element name.
		/// </summary>
		public const string InclusiveGatewayName = "IG";

		/// <summary>
		/// The intermediate catch signal element name.
		/// </summary>
		public const string IntermediateCatchSignalName = "ICS";

		/// <summary>
		/// The intermediate throw signal element name.
		/// </summary>
		public const string IntermediateThrowSignalName = "ITS";

		/// <summary>
		/// The intermediate catch message element name.
		/// </summary>
		public const string IntermediateCatchMessageName = "ICM";

		/// <summary>
		/// The intermediate throw message element name.
		/// </summary>
		public const string IntermediateThrowMessageName = "ITM";

		/// <summary>
		/// The sub process element name.
		/// </summary>
		public const string SubProcessName = "SP";

		/// <summary>
		/// The event sub process element name.
		/// </summary>
		public const string EventSubProcessName = "ESP";

		/// <summary>
		/// The intermediate catch timer element name.
		/// </summary>
		public const string IntermediateCatchTimerEventName = "ICT";

		/// <summary>
		/// The event based gateway element name.
		/// </summary>
		public const string EventBasedGatewayName = "EBG";

		/// <summary>
		/// The core user task element name.
		/// </summary>
		public const string CoreUserTaskName = "CUT";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Bpmn elements that are executed by the task service.
		/// </summary>
		private static readonly HashSet<string> _bpmnElementNamesExecutedByTaskService = new HashSet<string>() {
			TerminateEventName,
			UserTaskName,
			ScriptTaskName,
			FormulaTaskName,
			SubProcessName,
			IntermediateCatchSignalName,
			IntermediateCatchMessageName,
			IntermediateThrowSignalName,
			IntermediateCatchTimerEventName,
			CoreUserTaskName,
			FlowCancellationTokenName,
			FlowBackgroundTokenName
		};

		#endregion

		#region Methods: Public

		/// <summary>
		/// A plain set lookup on the element's code; codes not in the set return false.
		/// </summary>
		public static bool GetShouldProcessByTaskService(FlowElement flowElement) {
			return _bpmnElementNamesExecutedByTaskService.Contains(flowElement.BpmnElementName);
		}

		#endregion

	}
}
