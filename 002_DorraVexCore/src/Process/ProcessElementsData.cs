/*
 * Holds element and subprocess lists that are created when first read.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;

	internal struct ProcessElementsData
	{
		private IList<ProcessElementData> _elements;
		public IList<ProcessElementData> Elements
		{
			// Assigning null is allowed; the next read replaces it with a new empty list.
			get => _elements ?? (_elements = new List<ProcessElementData>());
			set => _elements = value;
		}

		private IList<ProcessData> _subProcesses;
		public IList<ProcessData> SubProcesses
		{
			get => _subProcesses ?? (_subProcesses = new List<ProcessData>());
			set => _subProcesses = value;
		}
	}
}
