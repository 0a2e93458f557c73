/*
 * Turns a process schema into a flow schema in one Generate pass. The pass copies each element
 * except boundary events into the flow schema and flattens event subprocesses. It groups sequence
 * flows by source element and records event-based gateways and multi-instance activities in
 * instance fields. The grouped flows are then written out, with an exclusive gateway placed before
 * conditional branches and cancellation tokens placed after event-based gateway targets.
 * Multi-instance activities are then wrapped in iteration tokens and gateways, start background
 * tokens are added, and parameter mappings are attached last. Each Generate resets the shared
 * instance state first, so overlapping calls on one instance would share it.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using static DorraVex.Core.Process.FlowSchemaGeneratorUtilities;

	#endregion

	/// <summary>
	/// Business process flow scheme generator.
	/// </summary>
	public class FlowSchemaGenerator : BaseFlowSchemaGenerator<ProcessSchema>
	{
		#region Constructors: Public
		public FlowSchemaGenerator(ProcessSchema processSchema)
			: base(processSchema) {
		}
		#endregion

		#region Fields: Private

		/// <summary>
		/// Fixed value that AddFlowExclusiveGateway XORs with a source element UId, so the
		/// synthesized gateway gets the same UId for the same source on every generation.
		/// </summary>
		private static readonly Guid _exclusiveGatewayUId = new Guid("{AF56C015-32D5-463B-ADAC-A03AF3FC15CA}");
		/// <summary>
		/// Stores event based gateways.
		/// </summary>
		private Dictionary<Guid, EventBasedGatewayInfo> _eventBasedGateways;
		/// <summary>
		/// Keyed by schema activity, so each activity with multi-instance options is registered
		/// once per generation; Generate clears this map before each run.
		/// </summary>
		private readonly Dictionary<ProcessSchemaActivity, FlowElement> _multiInstanceElements =
			new Dictionary<ProcessSchemaActivity, FlowElement>();

		#endregion

		#region Properties: Private

		/// <summary>
		/// Created on first access, so code can read Count or Values without a null check before
		/// any gateway is seen.
		/// </summary>
		private Dictionary<Guid, EventBasedGatewayInfo> EventBasedGateways {
			get {
				return _eventBasedGateways ?? (_eventBasedGateways = new Dictionary<Guid, EventBasedGatewayInfo>());
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds one sequence flow and files it under its source element's group. It also
		/// registers the target with an event-based gateway and collects parameter paths. The flow
		/// is not added to the flow schema here; FillSequenceFlows does that once every group is
		/// complete.
		/// </summary>
		private void AddSequenceFlow(Dictionary<Guid, SequenceFlowGroup> sequenceFlowGroups, FlowSchema flowSchema,
				ProcessSchemaFlowElement schemaFlowElement) {
			SequenceFlow sequenceFlow = schemaFlowElement.CreateSequenceFlowElement(flowSchema);
			// The first flow from a given source creates that source's group; later flows from the
			// same source join it in encounter order.
			if (!sequenceFlowGroups.TryGetValue(sequenceFlow.SourceFlowElementUId, out SequenceFlowGroup sequenceFlowGroup)) {
				sequenceFlowGroup = new SequenceFlowGroup();
				sequenceFlowGroups.Add(sequenceFlow.SourceFlowElementUId, sequenceFlowGroup);
			}
			// The flag only ever turns on: one "CSF" flow marks the whole group as conditional,
			// whatever order its flows arrive in.
			sequenceFlowGroup.HasConditionalSequenceFlow = sequenceFlowGroup.HasConditionalSequenceFlow
				|| sequenceFlow.BpmnElementName == "CSF";
			sequenceFlowGroup.SequenceFlows.AddLast(sequenceFlow);
			// The lookup finds only gateways that AddFlowElement has already registered earlier in
			// Generate's loop. A match gives the flow's target its own cancellation token.
			if (EventBasedGateways.TryGetValue(sequenceFlow.SourceFlowElementUId, out EventBasedGatewayInfo eventBasedГatewayInfo)) {
				eventBasedГatewayInfo.AddElementInfo(flowSchema, sequenceFlow.TargetFlowElementUId);
			}
			// A flow with an expression feeds the extra parameters and skips the parameter-path
			// step; only flows without expression text contribute their ParameterPathes to
			// MapPathes.
			if (sequenceFlow.ExpressionText.IsNotNullOrEmpty()) {
				FillConditionallSequenceFlowExtraParameters(ExtraProcessParameters, sequenceFlow);
				return;
			}
			var parameterPathes = sequenceFlow.ParameterPathes;
			if (parameterPathes.IsNullOrEmpty()) {
				return;
			}
			foreach (string path in parameterPathes) {
				AddMapPathes(MapPathes, path);
			}
		}

		/// <summary>
		/// Adds every grouped flow to the flow schema. A group that has a conditional flow and
		/// whose source is neither "EG" nor "IG" is routed through a new exclusive gateway. Every
		/// other flow is added as is, after possibly passing through InsertCancellationToken.
		/// </summary>
		private void FillSequenceFlows(FlowSchema flowSchema, Dictionary<Guid, SequenceFlowGroup> sequenceFlowGroups) {
			foreach (KeyValuePair<Guid, SequenceFlowGroup> pair in sequenceFlowGroups) {
				SequenceFlowGroup group = pair.Value;
				if (group.HasConditionalSequenceFlow) {
					FlowElement currentElement = flowSchema.GetFlowElement(pair.Key);
					if (currentElement.BpmnElementName != "EG" &&
						currentElement.BpmnElementName != "IG") {
						// Only the redirected flows are added here. The single source-to-gateway
						// flow is added inside AddFlowExclusiveGateway, and continue skips the
						// cancellation-token step for this group.
						FlowElement exclusiveGateway = AddFlowExclusiveGateway(flowSchema, currentElement.UId);
						foreach (var sequenceFlow in group.SequenceFlows) {
							sequenceFlow.SourceFlowElementUId = exclusiveGateway.UId;
							flowSchema.Add(sequenceFlow);
						}
						continue;
					}
				}
				foreach (SequenceFlow sequenceFlow in group.SequenceFlows) {
					// Without event-based gateways there are no tokens to look up, so the search
					// is skipped.
					if (EventBasedGateways.Count != 0) {
						InsertCancellationToken(flowSchema, pair.Key, sequenceFlow);
					}
					flowSchema.Add(sequenceFlow);
				}
			}
		}

		/// <summary>
		/// Handles a flow leaving a target of an event-based gateway. It records the gateway's
		/// other targets on that target's cancellation token. If the token still has to be placed,
		/// it inserts the token between the target and the flow.
		/// </summary>
		private void InsertCancellationToken(FlowSchema flowSchema, Guid currentElementUId, SequenceFlow sequenceFlow) {
			Guid sourceElementUId = sequenceFlow.SourceFlowElementUId;
			// Finds the gateway whose targets include this flow's source; sources that are not
			// gateway targets return at once.
			EventBasedGatewayInfo info = EventBasedGateways.Values.FirstOrDefault(f => f.TokensToInsert.Keys.Contains(sourceElementUId));
			if (info == null) {
				return;
			}
			var token = info.TokensToInsert[sourceElementUId];
			// The token's ElementsToCancel gets the names of the other targets of the same
			// gateway, excluding the source itself. For example, a gateway with targets A and B
			// gives A's token the name of B.
			token.ElementsToCancel.AddRangeIfNotExists(flowSchema.FlowElements.Where(f => info.TokensToInsert.ContainsKey(f.UId)
				&& f.UId != sourceElementUId).Select(s => s.Name).ToHashSet());
			// FixGatewaySequenceFlows has already removed targets that had no outgoing flow, so
			// their tokens are not added twice.
			if (!info.TokensShouldInsert.Contains(sourceElementUId)) {
				return;
			}
			// A target with several outgoing flows reaches this point once per flow. The check
			// adds the token and its incoming flow only the first time, and every one of those
			// flows is then moved to start from the token.
			if (flowSchema.FlowElements.All(a => a.UId != token.UId)) {
				flowSchema.Add(token);
				var sequenceFlowToToken = flowSchema.CreateSequenceFlow(Guid.NewGuid(),
					$"{sourceElementUId}:{token.UId}");
				sequenceFlowToToken.SourceFlowElementUId = currentElementUId;
				sequenceFlowToToken.TargetFlowElementUId = token.UId;
				flowSchema.Add(sequenceFlowToToken);
			}
			sequenceFlow.SourceFlowElementUId = token.UId;
		}

		/// <summary>
		/// Puts a new "EG" element after the given source and connects source to gateway. The
		/// caller then points the source's original flows at the returned gateway.
		/// </summary>
		private FlowElement AddFlowExclusiveGateway(FlowSchema flowSchema, Guid sourceFlowElementUId) {
			Guid gatewayUId = GuidUtilities.Xor(sourceFlowElementUId, _exclusiveGatewayUId);
			string gatewayName = gatewayUId.ToString();
			string elementName = $"ExclusiveGateway{gatewayName}";
			FlowElement exclusiveGateway = flowSchema.CreateFlowElement(gatewayUId, elementName, "EG");
			flowSchema.Add(exclusiveGateway);
			elementName = $"SequenceFlow{gatewayName}";
			SequenceFlow sequenceFlow = flowSchema.CreateSequenceFlow(Guid.NewGuid(), elementName);
			sequenceFlow.SourceFlowElementUId = sourceFlowElementUId;
			sequenceFlow.TargetFlowElementUId = exclusiveGateway.UId;
			flowSchema.Add(sequenceFlow);
			return exclusiveGateway;
		}

		/// <summary>
		/// Builds the parts shared by both iteration modes: start, end and error tokens, an
		/// iterator gateway and the flow from the start token to that gateway. It also adds a
		/// compensation flow from the element to the error token.
		/// </summary>
		private BaseIterationFlowData AddBaseIterationFlow(FlowSchema flowSchema, FlowElement iterableElement, bool ignoreErrors) {
			FlowIterationToken CreateIterationToken(FlowIterationTokenType type) {
				// Token names combine the token type with the element name, for example
				// "Start_FIT_Task1", so the three tokens of one element have different names.
				var token = CreateElement<FlowIterationToken>(flowSchema, $"{type}_FIT_{iterableElement.Name}", "FIT");
				token.Type = type;
				token.IterableElementUId = iterableElement.UId;
				return token;
			}
			FlowIterationToken startToken = CreateIterationToken(FlowIterationTokenType.Start);
			FlowIterationToken endToken = CreateIterationToken(FlowIterationTokenType.End);
			FlowIterationToken errorToken = CreateIterationToken(FlowIterationTokenType.Error);
			errorToken.IgnoreErrors = ignoreErrors;
			// Must run before any new flow touches the element. Flows into the element now end at
			// the start token and flows out of it leave from the end token. Running it later would
			// also remap the iteration flows added below.
			RemapSequenceFlows(flowSchema, iterableElement, startToken, endToken);
			var iteratorGateway = CreateElement<FlowIteratorGateway>(flowSchema,
				$"IteratorGateway_{iterableElement.Name}", "FIG");
			flowSchema.AddSequenceFlow(startToken, iteratorGateway);
			flowSchema.AddCompensationFlow(iterableElement, errorToken);
			return new BaseIterationFlowData {
				StartToken = startToken,
				ErrorToken = errorToken,
				EndToken = endToken,
				IteratorGateway = iteratorGateway
			};
		}

		/// <summary>
		/// Sequential mode: the iterator gateway either leaves to the end token or conditionally
		/// runs the element once more. The element and the error token then lead back toward the
		/// gateway for the next pass.
		/// </summary>
		private void AddSequentialIterationFlow(FlowSchema flowSchema, FlowElement iterableElement, bool needBackgroundTokens,
				bool ignoreErrors) {
			var data = AddBaseIterationFlow(flowSchema, iterableElement, ignoreErrors);
			flowSchema.AddSequenceFlow(data.IteratorGateway, data.EndToken);
			flowSchema.CreateConditionalSequenceFlow(data.IteratorGateway, iterableElement);
			// In background mode, the element and error outputs go to a background token inserted
			// at the start token instead of straight back to the iterator gateway.
			if (needBackgroundTokens) {
				var backgroundToken = flowSchema.InsertElement<FlowBackgroundToken>(data.StartToken, "FBT",
					$"FBT_{iterableElement.Name}", isBackgroundToEnd: true);
				flowSchema.AddSequenceFlow(iterableElement, backgroundToken);
				flowSchema.AddSequenceFlow(data.ErrorToken, backgroundToken);
			} else {
				flowSchema.AddSequenceFlow(iterableElement, data.IteratorGateway);
				flowSchema.AddSequenceFlow(data.ErrorToken, data.IteratorGateway);
			}
		}
		/// <summary>
		/// Parallel mode: a conditional branch from the iterator gateway goes to a parallel
		/// gateway. That gateway starts the element and also loops back to the iterator, so further
		/// instances can start without waiting. Finished and failed instances meet at the join
		/// gateway, which leads to the end token.
		/// </summary>
		private void AddParallelIterationFlow(FlowSchema flowSchema, FlowElement iterableElement, bool needBackgroundTokens,
				bool ignoreErrors) {
			var data = AddBaseIterationFlow(flowSchema, iterableElement, ignoreErrors);
			var joinIteratorGateway = CreateElement<FlowJoinIteratorGateway>(flowSchema,
				$"JoinIteratorGateway_{iterableElement.Name}", "FJIG");
			joinIteratorGateway.IterableElementUId = iterableElement.UId;
			flowSchema.AddSequenceFlow(data.IteratorGateway, joinIteratorGateway);
			flowSchema.AddSequenceFlow(joinIteratorGateway, data.EndToken);
			var parallelGateway = CreateElement<FlowParallelGateway>(flowSchema, $"ParallelGateway_{iterableElement.Name}", "PG");
			flowSchema.CreateConditionalSequenceFlow(data.IteratorGateway, parallelGateway);
			flowSchema.AddSequenceFlow(parallelGateway, iterableElement);
			flowSchema.AddSequenceFlow(parallelGateway, data.IteratorGateway);
			flowSchema.AddSequenceFlow(iterableElement, joinIteratorGateway);
			flowSchema.AddSequenceFlow(data.ErrorToken, joinIteratorGateway);
			// Background mode adds one background token at the parallel gateway for each iteration
			// and one at the join gateway for the output.
			if (needBackgroundTokens) {
				flowSchema.InsertElement<FlowBackgroundToken>(parallelGateway, "FBT", $"Iteration_FBT_{iterableElement.Name}",
					isBackgroundToEnd: false);
				flowSchema.InsertElement<FlowBackgroundToken>(joinIteratorGateway, "FBT", $"Output_FBT_{iterableElement.Name}",
					isBackgroundToEnd: true);
			}
		}

		/// <summary>
		/// The cast assumes that CreateFlowElement returns a TElement for the given BPMN name;
		/// otherwise it throws InvalidCastException. Each call uses a fresh Guid, so these UIds
		/// change on every generation.
		/// </summary>
		private TElement CreateElement<TElement>(FlowSchema flowSchema, string name, string bpmElementName)
			where TElement : FlowElement {
			var element = (TElement)flowSchema.CreateFlowElement(Guid.NewGuid(), name, bpmElementName);
			flowSchema.Add(element);
			return element;
		}

		/// <summary>
		/// A flow that ends at the element gets the start element as its target. Otherwise, a flow
		/// that leaves the element gets the end element as its source.
		/// </summary>
		private void RemapSequenceFlows(FlowSchema flowSchema, IFlowElement sourceElement, IFlowElement startElement,
				IFlowElement endElement) {
			foreach (SequenceFlow sequenceFlow in flowSchema.SequenceFlows) {
				if (sequenceFlow.TargetFlowElementUId == sourceElement.UId) {
					sequenceFlow.TargetFlowElementUId = startElement.UId;
				} else if (sequenceFlow.SourceFlowElementUId == sourceElement.UId) {
					sequenceFlow.SourceFlowElementUId = endElement.UId;
				}
			}
		}

		/// <summary>
		/// An event subprocess adds nothing of its own: its child elements are added instead,
		/// marked as used in an event subprocess, and nesting passes the flag down.
		/// </summary>
		private void AddFlowElement(FlowSchema flowSchema, ProcessSchemaFlowElement schemaFlowElement,
				bool isUsedInEventSubProcess = false) {
			switch (schemaFlowElement.BpmnElementName) {
				case "ESP": {
					var eventSubProcess = (ProcessSchemaEventSubProcess)schemaFlowElement;
					foreach (ProcessSchemaFlowElement subProcessFlowElement in eventSubProcess.FlowElements) {
						AddFlowElement(flowSchema, subProcessFlowElement, isUsedInEventSubProcess: true);
					}
					return;
				}
				case "EBG": {
					// Dictionary.Add throws if two elements share a UId within one generation.
					EventBasedGateways.Add(schemaFlowElement.UId, new EventBasedGatewayInfo());
					break;
				}
				default:
					break;
			}
			var flowElement = schemaFlowElement.CreateFlowElement(flowSchema);
			flowElement.IsUsedInEventSubProcess = isUsedInEventSubProcess;
			flowSchema.Add(flowElement);
			ApplyMultiInstanceOptions(schemaFlowElement, flowElement);
		}

		/// <summary>
		/// Only activities that have MultiInstanceOptions are recorded. Their iteration flow is
		/// built later, once all sequence flows are in place.
		/// </summary>
		private void ApplyMultiInstanceOptions(ProcessSchemaFlowElement schemaFlowElement, FlowElement flowElement) {
			if (schemaFlowElement is ProcessSchemaActivity activity && activity.MultiInstanceOptions != null) {
				_multiInstanceElements.Add(activity, flowElement);
			}
		}

		/// <summary>
		/// Some gateway targets have no outgoing flow of their own. For each of them this method
		/// creates a target-to-token flow and its group, and adds the token to the schema. It then
		/// drops the target from TokensShouldInsert, so InsertCancellationToken later only updates
		/// that token's cancel list.
		/// </summary>
		private void FixGatewaySequenceFlows(FlowSchema flowSchema, Dictionary<Guid, SequenceFlowGroup> sequenceFlowsGroups) {
			foreach (EventBasedGatewayInfo info in EventBasedGateways.Values) {
				foreach (KeyValuePair<Guid, FlowCancellationToken> pair in info.TokensToInsert) {
					if (!sequenceFlowsGroups.ContainsKey(pair.Key)) {
						var sequenceFlow = flowSchema.CreateSequenceFlow(Guid.NewGuid(), $"{pair.Key}:{pair.Value.UId}");
						sequenceFlow.SourceFlowElementUId = pair.Key;
						sequenceFlow.TargetFlowElementUId = pair.Value.UId;
						var group = new SequenceFlowGroup();
						group.SequenceFlows.AddLast(sequenceFlow);
						sequenceFlowsGroups.Add(pair.Key, group);
						flowSchema.Add(pair.Value);
						info.TokensShouldInsert.Remove(pair.Key);
					}
				}
			}
		}

		private void InsertStartBackgroundTokens(FlowSchema flowSchema) {
			// Does nothing unless the synchronous process startup feature is on.
			if (!GlobalAppSettings.FeatureUseSynchronousProcessStartup) {
				return;
			}
			HashSet<Guid> backgroundEventUIds = Schema.FlowElements
				.Where(e => CommonProcessUtilities.ShouldUseStartBackgroundToken(e, Schema))
				.Select(e => e.UId)
				.ToHashSet();
			// ToList takes a snapshot, so inserting tokens into FlowElements does not change the
			// sequence being enumerated. Elements are matched to source elements by UId.
			foreach (FlowElement element in flowSchema.FlowElements.ToList().Where(element => backgroundEventUIds.Contains(element.UId))) {
				InsertBackgroundToken(flowSchema, element, BackgroundTokenType.Start);
			}
		}

		/// <summary>
		/// Runs after FillSequenceFlows because RemapSequenceFlows can only redirect flows that are
		/// already in the flow schema.
		/// </summary>
		private void ProcessMultiInstanceElements(FlowSchema flowSchema) {
			foreach (KeyValuePair<ProcessSchemaActivity, FlowElement> pair in _multiInstanceElements) {
				var activity = pair.Key;
				var flowElement =  pair.Value;
				var processSchemaMultiInstanceOptions = activity.MultiInstanceOptions;
				var useBackgroundMode = activity.UseBackgroundMode;
				var ignoreErrors = processSchemaMultiInstanceOptions.IgnoreErrors;
				if (processSchemaMultiInstanceOptions.ExecutionMode == MultiInstanceExecutionMode.Parallel) {
					AddParallelIterationFlow(flowSchema, flowElement, useBackgroundMode, ignoreErrors);
				} else {
					AddSequentialIterationFlow(flowSchema, flowElement, useBackgroundMode, ignoreErrors);
				}
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Inserts the token after the element with a null name and sets its type. The type value
		/// is the only difference between callers.
		/// </summary>
		internal static FlowBackgroundToken InsertBackgroundToken(FlowSchema flowSchema, FlowElement flowElement,
				BackgroundTokenType type) {
			var token = flowSchema.InsertElement<FlowBackgroundToken>(flowElement, "FBT", null, isBackgroundToEnd: true);
			token.Type = type;
			return token;
		}

		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Generates schema by metadata.
		/// </summary>
		public override FlowSchema Generate() {
			// Clears the gateway info and multi-instance map so a repeated Generate starts from an empty set.
			EventBasedGateways.Clear();
			_multiInstanceElements.Clear();
			// Each call builds a new FlowSchema, so results from earlier calls are not changed.
			var flowSchema = new FlowSchema(Schema.Id, Schema.Name);
			var sequenceFlowGroups = new Dictionary<Guid, SequenceFlowGroup>();
			foreach (ProcessSchemaFlowElement schemaFlowElement in Schema.FlowElements) {
				// Boundary events are skipped entirely, neither as elements nor as flows.
				if (schemaFlowElement is ProcessSchemaBoundaryEvent) {
					continue;
				}
				if (schemaFlowElement.IsSequenceFlow) {
					AddSequenceFlow(sequenceFlowGroups, flowSchema, schemaFlowElement);
				} else {
					AddFlowElement(flowSchema, schemaFlowElement);
				}
			}
			// Must come before FillSequenceFlows, so the groups created for gateway targets
			// without outgoing flows are written out too.
			FixGatewaySequenceFlows(flowSchema, sequenceFlowGroups);
			FillSequenceFlows(flowSchema, sequenceFlowGroups);
			ProcessMultiInstanceElements(flowSchema);
			InsertStartBackgroundTokens(flowSchema);
			// Mappings are generated after all elements and flows are placed, and the extended
			// info is derived from the same mapping result.
			var parametersMapInfo = GenerateProcessParameterMappings();
			flowSchema.ParametersMapInfo = parametersMapInfo;
			flowSchema.ExtendedParametersMapInfo = GenerateExtendedParametersInfo(parametersMapInfo);
			return flowSchema;
		}
		#endregion

		#region Classes: Private

		/// <summary>
		/// Outgoing sequence flows of one source element, kept in the order they were met.
		/// </summary>
		private class SequenceFlowGroup
		{
			public bool HasConditionalSequenceFlow {
				get;
				set;
			}
			public LinkedList<SequenceFlow> SequenceFlows {
				get;
			} = new LinkedList<SequenceFlow>();
		}

		/// <summary>
		/// Per event-based gateway data: TokensToInsert maps each gateway target to its
		/// cancellation token, and TokensShouldInsert lists targets whose token
		/// InsertCancellationToken still has to place in the flow.
		/// </summary>
		private class EventBasedGatewayInfo
		{
			public Dictionary<Guid, FlowCancellationToken> TokensToInsert {
				get;
			} = new Dictionary<Guid, FlowCancellationToken>();

			public HashSet<Guid> TokensShouldInsert {
				get;
			} = new HashSet<Guid>();

			/// <summary>
			/// Dictionary.Add throws if the same target is registered twice for one gateway.
			/// </summary>
			public void AddElementInfo(FlowSchema flowSchema, Guid elementUId) {
				var schemaElement = (FlowCancellationToken)flowSchema.CreateFlowElement("FCT");
				schemaElement.UId = Guid.NewGuid();
				schemaElement.Name = "FCT:" + elementUId;
				TokensToInsert.Add(elementUId, schemaElement);
				TokensShouldInsert.Add(elementUId);
			}
		}
		/// <summary>
		/// Carries the elements made by AddBaseIterationFlow to the mode-specific builders.
		/// </summary>
		private class BaseIterationFlowData
		{
			public FlowIterationToken StartToken { get; set; }
			public FlowIterationToken EndToken { get; set; }
			public FlowIterationToken ErrorToken { get; set; }
			public FlowIteratorGateway IteratorGateway { get; set; }
		}
		
		#endregion
	}
}
