/*
 * Moves move-audience elements into the result schema, one priority level per run. Elements with
 * the highest IElementPriority value become flow elements, are removed from the source collection
 * and are appended. CanProcess is true while any move-audience element remains, whatever its
 * priority.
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

	internal class MoveAudienceElementsGenerationStep : CampaignSchemaGeneratorStepBase
	{

		internal MoveAudienceElementsGenerationStep() : base() { }

		internal MoveAudienceElementsGenerationStep(bool canProcessAtLeastOnce) : base(canProcessAtLeastOnce) { }


		private IEnumerable<CampaignSchemaElement> GetElementsToProcess(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Where(x => x.ElementType.HasFlag(CampaignSchemaElementType.MoveAudience));
		}

		private IEnumerable<CampaignSchemaElement> GetElementsWithMaxPriority(IEnumerable<CampaignSchemaElement> elementsToProcess)
		{
			IEnumerable<IElementPriority> elementPriorities = elementsToProcess.Select(x => (x as IElementPriority));
			// Example: priorities 0, 4, 4 give a max of 4 and keep both elements with 4. Max is
			// reached only after the caller checks that the set is not empty.
			int maxPriority = elementPriorities.Select(x => x.Priority).Max();

			return elementPriorities.Where(x => x.Priority == maxPriority).Select(x => x as CampaignSchemaElement);
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsToProcess = GetElementsToProcess(sourceCollection);

			if (!elementsToProcess.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsWithMaxPriority = GetElementsWithMaxPriority(elementsToProcess);
			IEnumerable<FlowElement> moveAudienceSchemaTasks = CreateFlowElementsToAppend(elementsWithMaxPriority, ref resultSchema);

			RemoveSchemaElements(ref sourceCollection, elementsWithMaxPriority);

			// Each task is appended and linked in its own call, rather than all together as in the
			// other steps, so each one gets a separate AppendAndLinkElements pass.
			foreach (FlowElement moveAudienceTask in moveAudienceSchemaTasks)
			{
				AppendAndLinkElements(ref resultSchema, new[] { moveAudienceTask });
			}
		}

		public override bool CanProcess(FlowElementCollection sourceCollection)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return false;
			}

			return GetElementsToProcess(sourceCollection).Any();
		}
	}
}
