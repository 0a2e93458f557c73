/*
 * Enumerates kinds of process schema elements: flow variants, event variants, tasks, gateways,
 * artifacts, lanes, sub-processes and data.
 */
namespace DorraVex.Core.Process
{
	/// <summary>
	/// Lob type kind.
	/// </summary>
	public enum ProcessSchemaElementManagerItemKind
	{
		SequenceFlow,
		DefaultFlow,
		ConditionalFlow,
		DataFlow,
		MessageFlow,
		Event,
		EventSubProcessNonInterruptingEvent,
		IntermediateBoundaryNonInterruptingEvent,
		Task,
		UserTask,
		Gateway,
		Association,
		Group,
		TextAnnotation,
		LaneSet,
		Lane,
		SubProcess,
		EventSubProcess,
		Data
	}
}
