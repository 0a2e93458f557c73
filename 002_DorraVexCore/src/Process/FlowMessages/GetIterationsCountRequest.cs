/*
 * Asks how many iterations an iterable element has for an iterator token.
 */
using System;

namespace DorraVex.Core.Process.FlowMessages
{
	class GetIterationsCountRequest : BaseFlowMessage
	{
		public Guid IterableElementUId { get; set; }
		public string IteratorTokenName { get; set; }
	}
}
