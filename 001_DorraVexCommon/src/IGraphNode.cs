namespace DorraVex.Common
{

	#region Interface: IGraphNode

	/// <summary>
	/// Node of a directed graph.
	/// </summary>
	public interface IGraphNode
	{

		/// <summary>
		/// Nodes that this node links to (depends on).
		/// </summary>
		IGraphNode[] LinkedNodes { get; }

	}

	#endregion

}
