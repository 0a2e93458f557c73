namespace DorraVex.Core.Process
{
	/// <summary>
	/// Edit flow element type.
	/// </summary>
	public enum ProcessSchemaEditElementType
	{
		/// <summary>
		/// None marks that nothing is being edited.
		/// </summary>
		None,
		ProcessSchema,
		Container,
		FlowNode,
		SequenceFlow
	}
}
