/*
 * Base of element log requests, adding schema element and element identifiers.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;

	class BaseProcessElementLogRequest : BaseFlowMessage
	{
		public Guid SchemaElementUId { get; set; }
		public Guid ElementId { get; set; }
	}
}
