 /*
  * Defines the base schema node that sequence flows connect to, with its incoming and outgoing
  * flows and two boolean metadata flags. A copied node keeps only the UIds of the source's flows,
  * and the flow collections are built lazily on first read by looking each UId up in the owning
  * ProcessSchema, so those elements must be reachable there before Incomings or Outgoings is used.
  * The outgoing-flow queries pass through gateways: an edge into a gateway makes the search
  * continue with that gateway's own outgoing flows, so conditions and defaults behind chained
  * gateways are reported for the starting node.
  */
 namespace DorraVex.Core.Process {
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;

	#region Class: ProcessSchemaFlowNode

	/// <summary>
	/// Creates instance of <see cref="ProcessSchemaFlowNode" />.
	/// </summary>
	[DesignModeProperty(Name = "SerializeToDB", MetaPropertyName = "BO2", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "IsLogging", MetaPropertyName = "BO3", UsageType = DesignModeUsageType.NotVisible)]
	public class ProcessSchemaFlowNode : ProcessSchemaFlowElement {

		#region Constants: Private

		/// <summary>
		/// Metadata keys for the two flags; they match the MetaPropertyName values in the class
		/// attributes.
		/// </summary>
		private const string SerializeToDBPropertyName = "BO2";
		private const string IsLoggingPropertyName = "BO3";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Built on the first read of Incomings or Outgoings and cached, so later reads return the
		/// same collection object.
		/// </summary>
		private ProcessSchemaSequenceFlowCollection _incomings;
		private ProcessSchemaSequenceFlowCollection _outgoings;
		/// <summary>
		/// Filled only by the copy constructor; the parameterless and schema constructors leave
		/// them empty, which yields empty flow collections.
		/// </summary>
		private readonly Collection<System.Guid> _incomingUIds = new Collection<System.Guid>();
		private readonly Collection<System.Guid> _outgoingUIds = new Collection<System.Guid>();

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Every plain flow node reports a manual start unless a subclass overrides this.
		/// </summary>
		internal override ProcessStartType StartType {
			get {
				return ProcessStartType.Manual;
			}
		}

		#endregion

		#region Constructors: Public

		public ProcessSchemaFlowNode() {
		}

		/// <summary>
		/// Copies the flags and records only the UIds of the source's flows, not the flow objects,
		/// so the copy resolves them against its own ProcessSchema when a collection is first read.
		/// </summary>
		public ProcessSchemaFlowNode(ProcessSchemaFlowNode source) : base(source) {
			IsLogging = source.IsLogging;
			SerializeToDB = source.SerializeToDB;
			foreach (var incoming in source.Incomings) {
				_incomingUIds.Add(incoming.UId);
			}
			foreach (var outgoing in source.Outgoings) {
				_outgoingUIds.Add(outgoing.UId);
			}
		}

		public ProcessSchemaFlowNode(ProcessSchema processSchema) : base(processSchema) {
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{C4359D7A-3EC7-41A9-84C7-B7C519A9E395}")]
		public virtual bool SerializeToDB { get; set; }
		
		/// <summary>
		/// Gets collection of flow node incoming <see cref="ProcessSchemaSequenceFlow" />.
		/// </summary>
		public ProcessSchemaSequenceFlowCollection Incomings {
			get {
				return _incomings
					?? (_incomings = InitializeSequenceFlowCollectionByUId(_incomingUIds));
			}
		}

		/// <summary>
		/// Gets collection of flow node outgoings <see cref="ProcessSchemaSequenceFlow" />.
		/// </summary>
		public ProcessSchemaSequenceFlowCollection Outgoings {
			get {
				return _outgoings
					?? (_outgoings = InitializeSequenceFlowCollectionByUId(_outgoingUIds));
			}
		}

		/// <summary>
		/// Определяет использование логирования.
		/// </summary>
		[MetaTypeProperty("{054CFE94-266B-4E7C-A2D6-B334F456D740}")]
		public bool IsLogging { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Each UId must name a ProcessSchemaSequenceFlow in ProcessSchema; an element of another
		/// type makes the cast throw InvalidCastException.
		/// </summary>
		private ProcessSchemaSequenceFlowCollection InitializeSequenceFlowCollectionByUId(Collection<System.Guid> userIds) {
			var sequenceFlowCollection = new ProcessSchemaSequenceFlowCollection {ParentMetaSchema = ProcessSchema};
			foreach (var inUId in userIds) {
				sequenceFlowCollection.Add((ProcessSchemaSequenceFlow)ProcessSchema.GetBaseElementByUId(inUId));
			}
			return sequenceFlowCollection;
		}

		private bool GetIsGateway(ProcessSchemaFlowNode schemaFlowNode) {
			return schemaFlowNode is ProcessSchemaGateway;
		}

		/// <summary>
		/// Returns Default flows of flowNode and, only when flowNode has no Conditional outgoing
		/// flow, follows NotDefined edges into gateways for their defaults. Example: A has one
		/// NotDefined edge to gateway G, whose flows are Default D and Conditional C; A has no
		/// conditions, so D is returned. If A also had a Conditional flow, G would not be searched.
		/// </summary>
		private IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefFlows(ProcessSchemaFlowNode flowNode) {
			var sequenceFlowCollection = flowNode.Outgoings;
			bool hasCondition =
				sequenceFlowCollection.Any(
					flow => flow.FlowType == ProcessSchemaEditSequenceFlowType.Conditional);
			foreach (ProcessSchemaSequenceFlow sequenceFlow in sequenceFlowCollection){
				if (sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Default) {
					yield return sequenceFlow;
				}
				if (!hasCondition && sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.NotDefined
					&& GetIsGateway(sequenceFlow.TargetRef)) {
					var defaultFlows = GetOutgoingsDefaultFlows(sequenceFlow.TargetRef);
					foreach (var defaultFlow in defaultFlows) {
						yield return defaultFlow;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the default search, this follows an edge into a gateway whatever its flow type,
		/// including a conditional edge that is itself returned.
		/// </summary>
		private IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlowsInternal(ProcessSchemaFlowNode flowNode) {
			foreach (ProcessSchemaSequenceFlow sequenceFlow in flowNode.Outgoings) {
				if (sequenceFlow.FlowType == ProcessSchemaEditSequenceFlowType.Conditional) {
					var conditionalFlow = (ProcessSchemaConditionalFlow)sequenceFlow;
					// Keyed by this node's UId even while recursing into gateways, so only
					// conditional flows that record a result for the starting node are returned.
					if (conditionalFlow.ProcessActivitiesSelectedResults.ContainsKey(UId)) {
						yield return conditionalFlow;
					}
				}
				if (GetIsGateway(sequenceFlow.TargetRef)) {
					var conditionalFlows = GetOutgoingsConditionalFlows(sequenceFlow.TargetRef);
					foreach (var conditionalFlow in conditionalFlows) {
						yield return conditionalFlow;
					}
				}
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Called for each metadata item read; the base handles its own keys first, and names other
		/// than the two flag keys are ignored here.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case SerializeToDBPropertyName:
					SerializeToDB = reader.GetBoolValue();
					break;
				case IsLoggingPropertyName:
					IsLogging = reader.GetBoolValue();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes both flags under the same keys ApplyMetaDataValue reads, so a written node reads
		/// back with the same flag values.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(SerializeToDBPropertyName, SerializeToDB, false);
			writer.WriteValue(IsLoggingPropertyName, IsLogging, false);
		}

		public override object Clone() {
			return new ProcessSchemaFlowNode(this);
		}

		public override IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlows(ProcessSchemaFlowNode flowNode) {
			var collection = GetOutgoingsConditionalFlowsInternal(flowNode);
			foreach (var flow in collection) {
				yield return flow;
			}
		}

		/// <summary>
		/// Starts the conditional-flow search at this node; the overload above starts at a given
		/// node but still filters by this node's UId.
		/// </summary>
		public override IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlows() {
			var collection = GetOutgoingsConditionalFlowsInternal(this);
			foreach (var flow in collection) {
				yield return flow;
			}
		}

		public override IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefaultFlows(ProcessSchemaFlowNode flowNode) {
			foreach (var flow in GetOutgoingsDefFlows(flowNode)) {
				yield return flow;
			}
		}

		/// <summary>
		/// Starts the default-flow search at this node rather than at a passed node.
		/// </summary>
		public override IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefaultFlows() {
			foreach (var flow in GetOutgoingsDefFlows(this)) {
				yield return flow;
			}
		}

		#endregion
	}

	#endregion
}
