namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;

	#region Class: TopologicalSorterLoopsException

	/// <summary>
	/// The graph to be sorted has a loop.
	/// </summary>
	public class TopologicalSorterLoopsException<T> : InvalidOperationException where T : IGraphNode
	{

		#region Constructors: Public

		/// <summary>
		/// Creates an exception for the loop <paramref name="loop"/>.
		/// </summary>
		public TopologicalSorterLoopsException(IList<T> loop) : base("The graph has a loop.") {
			Loop = loop;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Nodes of the loop, each linking to the next and the last to the first.
		/// </summary>
		public IList<T> Loop { get; }

		#endregion

	}

	#endregion

}
