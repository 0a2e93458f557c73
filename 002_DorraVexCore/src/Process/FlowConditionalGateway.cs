/*
 * Gateway that chooses outgoing sequence flows by condition and collects them in
 * ResultSequenceFlows. Accept sorts the outgoing flows: default flows, meaning any whose element
 * name is not "CSF", are added to the results; conditional flows with expression text are gathered
 * for evaluation by message; other conditional flows are checked in place. If no flows need a
 * message, it goes straight to the base Accept; otherwise it sends a
 * CheckGatewayConditionsRequest. Once results exist, Accept goes straight to the base. OnVisited,
 * subscribed as the Visited handler, turns the results into target elements and drops the default
 * flow when a conditional one matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Process.FlowMessages;

namespace DorraVex.Core.Process
{
	public class FlowConditionalGateway : FlowElement
	{
		#region Constructors: Protected

		protected FlowConditionalGateway(FlowSchema flowSchema, string bpmnElementName, ConditionEvalStrategy conditionEvalStrategy) :
			base(flowSchema, bpmnElementName)
		{
			ConditionEvalStrategy = conditionEvalStrategy;
		}

		protected FlowConditionalGateway(FlowElement flowElement, ConditionEvalStrategy conditionEvalStrategy)
			: base(flowElement)
		{
			ConditionEvalStrategy = conditionEvalStrategy;
		}

		#endregion

		#region Properties: Internal

		internal IList<SequenceFlow> ResultSequenceFlows { get; set; } = new List<SequenceFlow>();

		#endregion

		#region Properties: Protected
		
		protected virtual bool ShouldRemoveDefSequenceFlowOnVisited {
			get {
				return true;
			}
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc/>
		internal override bool UseClonedInstance => true;

		public ConditionEvalStrategy ConditionEvalStrategy { get; }

		#endregion

		#region Methods: Private
		private bool GetIsDefSequenceFlow(SequenceFlow defSequenceFlow) {
			// Any flow whose element name is not "CSF" counts as a default flow.
			return defSequenceFlow.BpmnElementName != "CSF";
		}

		private void RemoveDefSequenceFlow(IList<SequenceFlow> sequenceFlowList) {
			// Only the first default flow found is removed.
			SequenceFlow defSequenceFlow =
				sequenceFlowList.Find(GetIsDefSequenceFlow);
			if (defSequenceFlow != null) {
				sequenceFlowList.Remove(defSequenceFlow);
			}
		}

		/// <summary>
		/// Create message and add to visitor
		/// </summary>
		/// <param name="evalStrategy">Evaluaton strategy</param>
		/// <param name="visitor">Process visitor</param>
		private void SendCheckGatewayConditionsMessage(LinkedList<SequenceFlow> conditionalSequenceFlows,
			ConditionEvalStrategy evalStrategy, FlowVisitor visitor) {
			LinkedList<Tuple<Guid, string, bool>> gatewayConditions =
				new LinkedList<Tuple<Guid, string, bool>>();
			foreach (SequenceFlow sequenceFlow in conditionalSequenceFlows) {
				// Each condition is sent as a tuple of flow UId, expression text and an
				// empty-expression flag.
				bool isEmptyCondition = sequenceFlow.ExpressionText.IsNullOrEmpty();
				Tuple<Guid, string, bool> gatewayCondition = new Tuple<Guid, string, bool>(
					sequenceFlow.UId, sequenceFlow.ExpressionText, isEmptyCondition);
				gatewayConditions.AddLast(gatewayCondition);
			}
			CheckGatewayConditionsRequest request =
				new CheckGatewayConditionsRequest {
					ProcessUId = visitor.ProcessUId,
					FlowSchemaId = FlowSchema.SchemaId,
					FlowElementName = Name,
					GatewayConditions = gatewayConditions,
					EvalStrategy = evalStrategy
				};
			FlowService.SendMessage(request, visitor);
		}

		#endregion

		#region Methods: Protected
		
		/// <summary>
		/// Base functionality of conditional event.
		/// </summary>
		/// <param name="flowElement">Target element in relation to current</param>
		protected virtual IEnumerable<FlowElement> OnVisited(FlowElement flowElement) {
			// With no selected flows the gateway cannot continue, so an empty result throws
			// MismatchItemsCountException.
			if (ResultSequenceFlows.Count == 0) {
				//if no matches, throw an exception
				throw new MismatchItemsCountException(new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.MatchCondition.ByCount"));
			}
			// The default flow is dropped only if a conditional flow matched, e.g. results
			// [default, CSF1] become [CSF1], while [default] alone is kept.
			if (ShouldRemoveDefSequenceFlowOnVisited) {
				if (ResultSequenceFlows.Any(sequenceFlow => sequenceFlow.BpmnElementName == "CSF")) {
					RemoveDefSequenceFlow(ResultSequenceFlows);
				}
			}
			var flowElements = new List<FlowElement>(ResultSequenceFlows.Count);
			flowElements.AddRange(ResultSequenceFlows.Select(sequenceFlow =>
				FlowSchema.GetFlowElement(sequenceFlow.TargetFlowElementUId)));
			return flowElements;
		}

		/// <summary>
		/// The passed default handler is ignored; OnVisited always handles Visited.
		/// </summary>
		internal override void SubscribeOnVisited(Func<FlowElement, IEnumerable<FlowElement>> defaultHandler) {
			Visited += OnVisited;
		}


		#endregion

		#region Methods: Public

		public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null) {
			// Results are already present, so the gateway continues with itself as the previous
			// element.
			if (ResultSequenceFlows.Count > 0) {
				base.Accept(visitor, this);
				return;
			}
			LinkedList<SequenceFlow> conditionalSequenceFlows = new LinkedList<SequenceFlow>();
			var outcomeSequenceFlows = FlowSchema.FindSequenceFlowsBySourceUId(UId);
			foreach (SequenceFlow sequenceFlow in outcomeSequenceFlows) {
				if (GetIsDefSequenceFlow(sequenceFlow)) {
					// AddIfNotExists keeps a default flow from being added twice when Accept runs
					// again.
					ResultSequenceFlows.AddIfNotExists(sequenceFlow);
				} else if (sequenceFlow.ExpressionText.IsNotNullOrEmpty()) {
					conditionalSequenceFlows.AddLast(sequenceFlow);
				} else {
					// The gateway's parameter stores are handed to the flow before CheckCondition
					// so the condition can read parameter values.
					sequenceFlow.ParameterStore = ParameterStore;
					sequenceFlow.InstanceParameterStore = InstanceParameterStore;
					Guid processUId = visitor.ProcessUId;
					if (sequenceFlow.CheckCondition(processUId)) {
						ResultSequenceFlows.Add(sequenceFlow);
						// With FirstMatch, the first in-place match ends the loop at once: the
						// default flow is removed and flows not yet looked at are ignored.
						if (ConditionEvalStrategy == ConditionEvalStrategy.FirstMatch) {
							RemoveDefSequenceFlow(ResultSequenceFlows);
							base.Accept(visitor, this);
							return;
						}
					}
				}
			}
			// With no expression flows, the decision is made here without a message.
			if (conditionalSequenceFlows.Count == 0) {
				base.Accept(visitor, this);
				return;
			}
			// Current results are added to the list that is sent, so the request also carries
			// default flows and in-place matches.
			conditionalSequenceFlows.AddRangeIfNotExists(ResultSequenceFlows);
			SendCheckGatewayConditionsMessage(conditionalSequenceFlows, ConditionEvalStrategy, visitor);
		}
		
		#endregion

	}
}
