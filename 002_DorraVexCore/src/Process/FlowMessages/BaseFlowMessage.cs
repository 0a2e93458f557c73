/*
 * Common base of flow messages, identifying the process and the flow schema.
 */
namespace DorraVex.Core.Process.FlowMessages
{
	using System;

	class BaseFlowMessage
	{
		#region Properties: Public

		public Guid ProcessUId { get; set; }

		public Guid FlowSchemaId { get; set; }

		#endregion Properties: Public
	}
}
