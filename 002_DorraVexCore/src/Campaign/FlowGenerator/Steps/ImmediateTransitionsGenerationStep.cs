/*
 * Moves transitions that have no incoming links into the result schema, taking only those with the
 * highest Priority on each run. The chosen transitions become flow elements, are removed from the
 * source collection and are then appended and linked in the result schema.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class ImmediateTransitionsGenerationStep : CampaignSchemaGeneratorStepBase
	{

		private IEnumerable<CampaignSchemaElement> GetTransitionsWithoutIncomings(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Where(x =>
				x.ElementType.HasFlag(CampaignSchemaElementType.Transition) &&
				!x.Incomings.Any());
		}

		private IEnumerable<CampaignSchemaElement> GetTransitionsWithMaxPriority(IEnumerable<CampaignSchemaElement> transitionsToProcess)
		{
			IEnumerable<ITransitionPriority> transitions = transitionsToProcess.Select(x => (x as ITransitionPriority));
			// Max would throw on an empty sequence, but the caller returns early when no unlinked
			// transitions exist. Example: priorities 2, 5, 5 keep the two transitions with 5.
			int maxPriority = transitions.Select(x => x.Priority).Max();

			return transitions.Where(x => x.Priority == maxPriority).Select(x => x as CampaignSchemaElement);
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsWithoutIncomings = GetTransitionsWithoutIncomings(sourceCollection);

			if (!elementsWithoutIncomings.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsToProcess = GetTransitionsWithMaxPriority(elementsWithoutIncomings);
			IEnumerable<FlowElement> tasks = CreateFlowElementsToAppend(elementsToProcess, ref resultSchema);
			RemoveSchemaElements(ref sourceCollection, elementsToProcess);

			AppendAndLinkElements(ref resultSchema, tasks);
		}
	}
}
