/*
 * Drops every element whose schedule condition rejects ScheduledTime, taken as a TimeSpan of the
 * same ticks. Elements that do not implement IScheduledExecutionCondition are kept.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System;
	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Process;

	#endregion

	internal class FilteringElementsByTimeStep : CampaignSchemaGeneratorStepBase
	{

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			// Null or empty input returns early and leaves the collection as it is.
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<IScheduledExecutionCondition> scheduledExecutedElements = sourceCollection.OfType<IScheduledExecutionCondition>();

			IEnumerable<CampaignSchemaElement> elementsToRemove = scheduledExecutedElements
					.Where(x => !x.CanProcessAt(TimeSpan.FromTicks(ScheduledTime.Ticks)))
					.Select(x => x as CampaignSchemaElement);

			RemoveSchemaElements(ref sourceCollection, elementsToRemove);
		}
	}
}
