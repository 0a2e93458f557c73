/*
 * Minimal contract for a flow element: a settable unique id and name.
 */
namespace DorraVex.Core.Process
{
	using System;

	interface IFlowElement
	{
		Guid UId { get; set; }

		string Name { get; set; }
	}
}
