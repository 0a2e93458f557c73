/*
 * Shared machinery for generation steps, each of which changes the source element collection and
 * the result flow schema and then hands both to one next step. ProcessStep runs the current step
 * and then the first next step that can process or still has its once-flag set, so steps form a
 * chain that may loop. AddNextSteps copies Schema and ScheduledTime into added steps, so the root
 * must have them before linking. The helpers append flow elements after the schema's last element,
 * join them with a new gateway, and drop processed elements and their links from the source.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using DorraVex.Core.Process;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	#endregion

	/// <summary>
	/// Base implementation part of ICampaignSchemaGeneratorStep
	/// </summary>
	internal abstract class CampaignSchemaGeneratorStepBase : ICampaignSchemaGeneratorStep
	{

		/// <summary>
		/// Created on first read of NextSteps, so the getter never returns null.
		/// </summary>
		private List<ICampaignSchemaGeneratorStep> _nextSteps;

		internal CampaignSchemaGeneratorStepBase() {
			CanProcessAtLeastOnce = false;
		}

		internal CampaignSchemaGeneratorStepBase(bool canProcessAtLeastOnce) {
			CanProcessAtLeastOnce = canProcessAtLeastOnce;
		}

		#region Methods:Private

		/// <summary>
		/// Only steps passed to AddNextSteps get these values; AddLinkToStep copies nothing.
		/// </summary>
		private void InitNextStep(ICampaignSchemaGeneratorStep nextStep) {
			nextStep.Schema = Schema;
			nextStep.ScheduledTime = ScheduledTime;
		}

		#endregion

		#region Methods:Protected

		/// <summary>
		/// Process current step
		/// </summary>
		protected abstract void ProcessCurrentStep(
				ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema);

		/// <summary>
		/// Append sequence flow to resul schema
		/// </summary>
		protected void AppendSequenceFlow(ref FlowSchema flowSchema, FlowElement sourceElement,
				FlowElement targetElement) {
			// Example: a source named A and a target named B give From:A_To:B; each flow gets a
			// new Guid.
			var name = string.Format("From:{0}_To:{1}", sourceElement.Name, targetElement.Name);
			var sequenceFlow = flowSchema.CreateSequenceFlow(System.Guid.NewGuid(), name);
			sequenceFlow.SourceFlowElementUId = sourceElement.UId;
			sequenceFlow.TargetFlowElementUId = targetElement.UId;
			flowSchema.Add(sequenceFlow);
		}

		/// <summary>
		/// Append parallel gawteway to result schema
		/// </summary>
		protected FlowElement AppendGateway(ref FlowSchema flowSchema) {
			var gateway = flowSchema.CreateFlowElement(System.Guid.NewGuid(), "CampaignStagesGateway", "PG");
			flowSchema.Add(gateway);
			return gateway;
		}

		/// <summary>
		/// Link elements with input collection of elements to single element
		/// </summary>
		protected void LinkElements(ref FlowSchema flowSchema, IEnumerable<FlowElement> fromElements,
				FlowElement toElement) {
			foreach (var sourceElement in fromElements) {
				AppendSequenceFlow(ref flowSchema, sourceElement, toElement);
			}
		}

		/// <summary>
		/// Link element to collcetion of element
		/// </summary>
		protected void LinkElements(ref FlowSchema flowSchema, FlowElement fromElement,
				IEnumerable<FlowElement> toElements) {
			foreach (var targetElement in toElements) {
				AppendSequenceFlow(ref flowSchema, fromElement, targetElement);
			}
		}

		/// <summary>
		/// Remove elements and their links from source collection
		/// </summary>
		protected void RemoveSchemaElements(ref FlowElementCollection sourceCollection,
				IEnumerable<CampaignSchemaElement> elementsToRemove) {
			// Listed once before any removal, since the input may be a lazy query over this same
			// collection.
			foreach (var element in elementsToRemove.ToList()) {
				// Every remaining element loses its incoming and outgoing references to the
				// removed one, which can leave successors with no incomings.
				sourceCollection.ToList().ForEach(x => {
					if (x.Incomings.FirstOrDefault(i => i.UId == element.UId) != null) {
						x.Incomings.RemoveByUId(element.UId);
					}
					if (x.Outgoings.FirstOrDefault(i => i.UId == element.UId) != null) {
						x.Outgoings.RemoveByUId(element.UId);
					}
				});
				sourceCollection.RemoveByUId(element.UId);
			}
		}

		/// <summary>
		/// Append elementsToAppend to result schema
		/// </summary>
		protected void AppendAndLinkElements(ref FlowSchema resultSchema, IEnumerable<FlowElement> flowElements) {
			if (!flowElements.Any()) {
				return;
			}
			// Read before the new elements are added, so links start from what the schema held on
			// entry.
			var lastElement = resultSchema.FlowElements.LastOrDefault();
			foreach (var flowElement in flowElements) {
				resultSchema.Add(flowElement);
			}
			// Example: with last element L and new elements E1 and E2, this adds flows L to E1 and
			// L to E2, then one gateway G, then E1 to G and E2 to G.
			LinkElements(ref resultSchema, lastElement, flowElements);
			var gateway = AppendGateway(ref resultSchema);
			LinkElements(ref resultSchema, flowElements, gateway);
		}

		protected IEnumerable<FlowElement> CreateFlowElementsToAppend(IEnumerable<CampaignSchemaElement> elements,
				ref FlowSchema resultSchema) {
			// A list, so a lazy input is enumerated once, in order, before callers remove elements
			// from the source.
			var elementsToAppend = new List<FlowElement>();
			foreach (var element in elements) {
				elementsToAppend.Add(element.CreateFlowElement(resultSchema));
			}
			return elementsToAppend;
		}

		#endregion

		#region Properties:Public

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.CanProcessAtLeastOnce"/>
		/// </summary>
		public bool CanProcessAtLeastOnce { get; set; }

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.NextSteps"/>
		/// </summary>
		public List<ICampaignSchemaGeneratorStep> NextSteps {
			get {
				return _nextSteps ?? (_nextSteps = new List<ICampaignSchemaGeneratorStep>());
			}
			set {
				_nextSteps = value;
			}
		}

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.Schema"/>
		/// </summary>
		public CampaignSchema Schema { get; set; }

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.ScheduledTime"/>
		/// </summary>
		public DateTime ScheduledTime { get; set; }
		#endregion

		#region Methods:Public

		/// <summary>
		/// Add next steps and return the first of them
		/// </summary>
		public ICampaignSchemaGeneratorStep AddNextSteps(params ICampaignSchemaGeneratorStep[] nextSteps) {
			if (nextSteps == null || !nextSteps.Any()) {
				return null;
			}
			nextSteps.ToList().ForEach(x => InitNextStep(x));
			NextSteps.AddRange(nextSteps);
			// Returns the first added step, so a fluent chain continues from it; the others stay
			// as alternatives tried after it in ProcessStep.
			return nextSteps.First();
		}

		/// <summary>
		/// Link current step to target element
		/// </summary>
		public ICampaignSchemaGeneratorStep AddLinkToStep(ICampaignSchemaGeneratorStep targetElement) {
			// Returns this step, not the target, so the chain stays here; used to link a step back
			// to itself or to an earlier step, forming loops.
			NextSteps.Add(targetElement);
			return this;
		}

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.CanProcess(FlowElementCollection)"/>
		/// </summary>
		public virtual bool CanProcess(FlowElementCollection sourceCollection) {
			// Steps that don't override this always run when ProcessStep tries them.
			return true;
		}

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.ProcessStep(FlowElementCollection, FlowSchema)"/>
		/// </summary>
		public virtual void ProcessStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema) {
			ProcessCurrentStep(ref sourceCollection, ref resultSchema);
			if (NextSteps == null) {
				return;
			}
			foreach (var nextStep in NextSteps) {
				// Next steps are tried in list order; the once-flag lets a step run the first time
				// it is reached even when CanProcess is false.
				if (nextStep.CanProcess(sourceCollection) || nextStep.CanProcessAtLeastOnce) {
					// Cleared before running, so the bypass works once per instance; later visits
					// through a loop depend on CanProcess alone.
					nextStep.CanProcessAtLeastOnce = false;
					nextStep.ProcessStep(ref sourceCollection, ref resultSchema);
					// Only the first matching next step is followed; if none matches, generation
					// ends here.
					return;
				}
			}
		}
		#endregion
	}
}
