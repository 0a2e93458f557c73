/*
 * Data for a conditional branch: for each condition, the element and result that trigger the next
 * element, plus an else target.
 */
using System;

namespace DorraVex.Core.Process
{
	public class XorConditionalBranch
	{
		public System.Collections.Generic.List<XorCondition> Conditions { get; set; }

		public Guid ElseExecuteFlowElement { get; set; }
	}

	public class XorCondition
	{
		public Guid IfCompletedFlowElementUId { get; set; }

		public Guid CompletedWithResultUId { get; set; }

		public Guid ThenExecuteFlowElementUId { get; set; }
	}
}
