namespace DorraVex.Core.Process
{
	using DorraVex.Core.Campaign;

	#region Interface: IFlowElementsContainer

	/// <summary>
	/// Represents a schema item that contains campaign flow elements.
	/// </summary>
	public interface IFlowElementsContainer
	{

		#region Properties: Public

		/// <summary>
		/// Flow elements of the container.
		/// </summary>
		FlowElementCollection FlowElements { get; }

		#endregion

	}

	#endregion

}
