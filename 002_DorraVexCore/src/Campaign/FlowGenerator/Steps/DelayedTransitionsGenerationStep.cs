/*
 * Moves delayed transitions from the source collection into the result schema, one priority level
 * per call. Transitions that carry a delay are picked and narrowed to those sharing the highest
 * Priority. These are turned into flow elements, removed from the source and then appended and
 * linked in the result. CanProcess reports whether any delayed transition remains, so repeated
 * runs can drain them level by level.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class DelayedTransitionsGenerationStep : CampaignSchemaGeneratorStepBase
	{

		internal DelayedTransitionsGenerationStep() : base() { }

		internal DelayedTransitionsGenerationStep(bool canProcessAtLeastOnce) : base(canProcessAtLeastOnce) { }

		private IEnumerable<CampaignSchemaElement> GetTransitionsWithMaxPriority(IEnumerable<CampaignSchemaElement> transitionsWithDelay)
		{
			IEnumerable<ITransitionPriority> transitions = transitionsWithDelay.Select(x => (x as ITransitionPriority));
			// Max throws on an empty sequence, and ProcessCurrentStep calls this only after
			// checking that delayed transitions exist. Example: priorities 1, 3, 3 give a max of 3
			// and keep both transitions with 3.
			int maxPriority = transitions.Select(x => x.Priority).Max();

			return transitions.Where(x => x.Priority == maxPriority).Select(x => x as CampaignSchemaElement);
		}

		private IEnumerable<CampaignSchemaElement> GetTransitionsToProcess(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Where(x =>
				x.ElementType.HasFlag(CampaignSchemaElementType.Transition) &&
				x is IDelayedExecutionCondition timer &&
				(x as IDelayedExecutionCondition).HasDelay());
		}


		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsWithDelay = GetTransitionsToProcess(sourceCollection);

			if (!elementsWithDelay.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsToProcess = GetTransitionsWithMaxPriority(elementsWithDelay);
			IEnumerable<FlowElement> tasks = CreateFlowElementsToAppend(elementsToProcess, ref resultSchema);
			RemoveSchemaElements(ref sourceCollection, elementsToProcess);

			AppendAndLinkElements(ref resultSchema, tasks);
		}

		public override bool CanProcess(FlowElementCollection sourceCollection)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return false;
			}

			return GetTransitionsToProcess(sourceCollection).Any();
		}
	}
}
