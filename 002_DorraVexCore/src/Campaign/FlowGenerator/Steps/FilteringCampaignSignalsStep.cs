/*
 * Removes every start signal element from the source collection except the one whose UId equals
 * TriggeredElementUId, leaving at most that signal for later steps.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System;
	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class FilteringCampaignSignalsStep : CampaignSchemaGeneratorStepBase
	{

		internal FilteringCampaignSignalsStep() : base()
		{
			TriggeredElementUId = Guid.Empty;
		}

		internal FilteringCampaignSignalsStep(Guid triggeredElementUId) : base()
		{
			TriggeredElementUId = triggeredElementUId;
		}

		internal FilteringCampaignSignalsStep(bool canProcessAtLeastOnce) : base(canProcessAtLeastOnce) { }


		private Guid TriggeredElementUId { get; set; }


		private IEnumerable<CampaignSchemaElement> GetElementsToRemove(FlowElementCollection sourceCollection)
		{
			// The filter is a deferred query over sourceCollection; elements without the
			// StartSignal flag are never selected, whatever their UId.
			return sourceCollection.Where(x =>
				x.ElementType.HasFlag(CampaignSchemaElementType.StartSignal) &&
				x.UId != TriggeredElementUId);
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			// A null or empty collection is left unchanged.
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsToRemoves = GetElementsToRemove(sourceCollection);

			RemoveSchemaElements(ref sourceCollection, elementsToRemoves);
		}
	}
}
