/*
 * Turns every element flagged FinalizeAudience into a flow element in the result schema. Those
 * elements are taken out of the source collection, and the new flow elements are appended and
 * linked, all in one pass without priority selection.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class FinalizeAudienceElementsGenerationStep : CampaignSchemaGeneratorStepBase
	{

		internal FinalizeAudienceElementsGenerationStep() : base() { }

		internal FinalizeAudienceElementsGenerationStep(bool canProcessAtLeastOnce) : base(canProcessAtLeastOnce) { }


		private IEnumerable<CampaignSchemaElement> GetElementsToProcess(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Where(x => x.ElementType.HasFlag(CampaignSchemaElementType.FinalizeAudience));
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsToProcess = GetElementsToProcess(sourceCollection);

			// elementsToProcess is a deferred query over sourceCollection that is re-run on each
			// enumeration, so what it yields reflects the collection at the moment each call reads
			// it.
			IEnumerable<FlowElement> moveAudienceSchemaTasks = CreateFlowElementsToAppend(elementsToProcess, ref resultSchema);

			RemoveSchemaElements(ref sourceCollection, elementsToProcess);

			AppendAndLinkElements(ref resultSchema, moveAudienceSchemaTasks);
		}
	}
}
