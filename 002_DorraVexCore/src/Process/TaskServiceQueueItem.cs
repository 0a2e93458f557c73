/*
 * Serializable queue entry describing a flow element step: result, identifiers, gateway
 * conditions, evaluation strategy, item type and error text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorraVex.Core.Process
{
	[Serializable]
	public class TaskServiceQueueItem
	{
		public bool Result { get; set; }
		public Guid UId { get; set; }

		public Guid SchemaId { get; set; }
		/// <summary>
		/// The schema object is excluded from both binary and JSON serialization, so a deserialized
		/// item keeps only SchemaId and FlowSchema comes back null.
		/// </summary>
		[NonSerialized]
		private FlowSchema _flowSchema;
		[JsonIgnore]
		public FlowSchema FlowSchema {
			get {
				return _flowSchema;
			}
			set {
				_flowSchema = value;
			}
		}

		public Guid FlowElementUId { get; set; }

		public Guid PreviousFlowElementUId { get; set; }

		public string FlowElementName { get; set; }

		public LinkedList<Tuple<Guid, string, bool>> GatewayConditions { get; set; }

		public ConditionEvalStrategy EvalStrategy { get; set; }

		public TaskServiceQueueItemType Type { get; set; }
		[Obsolete("7.14.1 | Property is not in use and will be removed in upcoming builds")]
		public string Body { get; set; }

		public string ErrorMessage { get; set; }
	}
}
