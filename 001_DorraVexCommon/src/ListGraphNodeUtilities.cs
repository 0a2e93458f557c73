namespace DorraVex.Common
{
	using System.Collections.Generic;

	#region Class: ListGraphNodeUtilities

	/// <summary>
	/// Utilities for lists of graph nodes.
	/// </summary>
	public static class ListGraphNodeUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the nodes so that each node comes before the nodes it links to.
		/// </summary>
		/// <exception cref="TopologicalSorterLoopsException{T}">The nodes have a loop.</exception>
		public static IEnumerable<T> OrderByTopology<T>(this IEnumerable<T> source) where T : class, IGraphNode {
			return TopologicalSorter.Sort(source);
		}

		#endregion

	}

	#endregion

}
