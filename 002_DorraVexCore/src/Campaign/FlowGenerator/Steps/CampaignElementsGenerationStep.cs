/*
 * Each pass takes the async-task elements that have no incoming links, appends them in parallel
 * after the result schema's last element behind a new gateway, and removes them from the source.
 * Removing them also strips them from the other elements' Incomings, so their successors become
 * candidates for the next pass.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using DorraVex.Core.Process;
	using System.Collections.Generic;
	using System.Linq;

	#endregion

	/// <summary>
	/// Generate and mix schema elements to result schema in new gateway
	/// </summary>
	internal class CampaignElementsGenerationStep : CampaignSchemaGeneratorStepBase
	{

		internal CampaignElementsGenerationStep() {
		}
		internal CampaignElementsGenerationStep(bool canProcessAtLeastOnce)
			: base(canProcessAtLeastOnce) {
		}

		#region Methods:Private

		private IEnumerable<CampaignSchemaElement> GetElementsToProcess(FlowElementCollection sourceCollection) {
			return sourceCollection
				.Where(x => x.ElementType.HasFlag(CampaignSchemaElementType.AsyncTask))
				.Where(x => !x.Incomings.Any());
		}

		#endregion

		/// <summary>
		/// <see cref="CampaignSchemaGeneratorStepBase.ProcessCurrentStep(FlowElementCollection, FlowSchema)"/>
		/// </summary>
		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection,
				ref FlowSchema resultSchema) {
			if (sourceCollection == null || !sourceCollection.Any()) {
				return;
			}
			var elementsToProcess = GetElementsToProcess(sourceCollection);
			// The lazy query must be enumerated here, before removal; after RemoveSchemaElements
			// the same query would yield the successors instead. Example: with A linked to B, this
			// pass appends A, and B qualifies on the next pass.
			var flowElementsToAppend = CreateFlowElementsToAppend(elementsToProcess, ref resultSchema);
			RemoveSchemaElements(ref sourceCollection, elementsToProcess);
			// With no candidates, which can happen when the once-flag forced this step, the list
			// is empty and nothing is appended.
			AppendAndLinkElements(ref resultSchema, flowElementsToAppend);
		}

		/// <summary>
		/// <see cref="ICampaignSchemaGeneratorStep.CanProcess(FlowElementCollection)"/>
		/// </summary>
		public override bool CanProcess(FlowElementCollection sourceCollection) {
			if (sourceCollection == null || !sourceCollection.Any()) {
				return false;
			}
			return GetElementsToProcess(sourceCollection).Any();
		}
	}
}
