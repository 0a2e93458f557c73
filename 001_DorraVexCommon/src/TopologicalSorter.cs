namespace DorraVex.Common
{
	using System.Collections.Generic;

	#region Class: TopologicalSorter

	/// <summary>
	/// Sorts the nodes of a directed graph by topology.
	/// </summary>
	public static class TopologicalSorter
	{

		#region Methods: Private

		private static void Visit<T>(T node, HashSet<T> sourceNodes, Dictionary<T, bool> visited, List<T> path,
				List<T> result) where T : class, IGraphNode {
			if (visited.TryGetValue(node, out bool isFinished)) {
				if (!isFinished) {
					throw new TopologicalSorterLoopsException<T>(path.GetRange(path.IndexOf(node),
						path.Count - path.IndexOf(node)));
				}
				return;
			}
			visited[node] = false;
			path.Add(node);
			foreach (IGraphNode linkedNode in node.LinkedNodes ?? new IGraphNode[0]) {
				if (linkedNode is T linked && sourceNodes.Contains(linked)) {
					Visit(linked, sourceNodes, visited, path, result);
				}
			}
			path.RemoveAt(path.Count - 1);
			visited[node] = true;
			result.Add(node);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the nodes of <paramref name="source"/> so that each node comes before the nodes it links
		/// to. Links to nodes outside <paramref name="source"/> are ignored.
		/// </summary>
		/// <exception cref="TopologicalSorterLoopsException{T}">The nodes have a loop.</exception>
		public static List<T> Sort<T>(IEnumerable<T> source) where T : class, IGraphNode {
			var sourceNodes = new HashSet<T>(source);
			var visited = new Dictionary<T, bool>();
			var result = new List<T>();
			foreach (T node in source) {
				Visit(node, sourceNodes, visited, new List<T>(), result);
			}
			result.Reverse();
			return result;
		}

		#endregion

	}

	#endregion

}
