/*
 * Each pass picks the add-audience elements that share the highest remaining priority and turns
 * them into flow elements. It places them in parallel after the result schema's last element,
 * joins them with a new gateway and removes them from the source collection. CanProcess reports
 * whether any add-audience element is left, so a chain that links this step back to itself places
 * priorities from highest to lowest.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Process;
	using System.Collections.Generic;
	using System.Linq;

	#endregion

	/// <summary>
	/// Generate add audience elements with the highest priority
	/// </summary>
	internal class AddAudienceElementsGenerationStep : CampaignSchemaGeneratorStepBase
	{

		internal AddAudienceElementsGenerationStep() {
		}
		internal AddAudienceElementsGenerationStep(bool canProcessAtLeastOnce)
			: base(canProcessAtLeastOnce) {
		}

		#region Methods:Private

		private IEnumerable<CampaignSchemaElement> GetElementsToProcess(FlowElementCollection sourceCollection) {
			// HasFlag matches any element whose type includes the AddAudience bit, also when other
			// bits are set.
			return sourceCollection.Where(x => x.ElementType.HasFlag(CampaignSchemaElementType.AddAudience));
		}

		private IEnumerable<CampaignSchemaElement> GetElementsWithMaxPriority(
			IEnumerable<CampaignSchemaElement> elementsToProcess) {
			var priorityElements = elementsToProcess.Select(x => x as IElementPriority);
			// Example: priorities 3, 5 and 5 give a maximum of 5 and two selected elements. Max
			// throws on an empty sequence, so it is reached only after ProcessCurrentStep has
			// found at least one candidate.
			var maxPriority = priorityElements.Select(x => x.Priority).Max();
			// ToList fixes the selection before RemoveSchemaElements changes the collection that
			// the lazy candidate query reads.
			return priorityElements.Where(x => x.Priority == maxPriority).Select(x => x as CampaignSchemaElement)
				.ToList();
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
			if (!elementsToProcess.Any()) {
				return;
			}
			var elementsWithMaxPriority = GetElementsWithMaxPriority(elementsToProcess);
			var flowElementsToAppend = CreateFlowElementsToAppend(elementsWithMaxPriority, ref resultSchema);
			RemoveSchemaElements(ref sourceCollection, elementsWithMaxPriority);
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
