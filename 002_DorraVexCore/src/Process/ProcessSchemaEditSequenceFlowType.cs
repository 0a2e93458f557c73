namespace DorraVex.Core.Process
{
	/// <summary>
	/// Sequence flow types.
	/// </summary>
	public enum ProcessSchemaEditSequenceFlowType
	{
		/// <summary>
		/// Default and Conditional flows leave gateways; Data, Message and Association are drawn
		/// but do not carry sequence.
		/// </summary>
		Sequence,
		Default,
		Conditional,
		Data,
		Message,
		Association,
		NotDefined = Sequence
	}
}
