/*
 * Graph node for a named manager and the set of managers it depends on. The dependencies are
 * exposed as LinkedNodes for graph algorithms.
 */
using System.Diagnostics;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;
	using System.Linq;

	[DebuggerDisplay("Name={Name}")]
	public class ManagerCompileDescriptor : IGraphNode
	{
		private readonly ICollection<ManagerCompileDescriptor> _dependsOnManagers;

		public ManagerCompileDescriptor(string name)
		{
			Name = name;
			_dependsOnManagers = new HashSet<ManagerCompileDescriptor>();
		}

		public string Name { get; private set; }

		public IEnumerable<ManagerCompileDescriptor> DependsOnManagers
		{
			get { return _dependsOnManagers; }
		}

		public IGraphNode[] LinkedNodes
		{
			// A new array is built on each call, so changing it does not touch the dependency set.
			get { return _dependsOnManagers.Cast<IGraphNode>().ToArray(); }
		}

		public void AddManager(ManagerCompileDescriptor descriptor)
		{
			// Self-references and repeats are ignored, so the set never holds this node itself or
			// the same instance twice.
			if ((this == descriptor) || _dependsOnManagers.Contains(descriptor))
			{
				return;
			}

			_dependsOnManagers.Add(descriptor);
		}

		public void ClearDependsOnManagers()
		{
			_dependsOnManagers.Clear();
		}
	}
}
