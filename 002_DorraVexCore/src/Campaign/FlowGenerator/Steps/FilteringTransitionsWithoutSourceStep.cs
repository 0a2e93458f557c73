/*
 * Removes transitions that have no incoming links, except those whose delay condition marks them
 * as a delayed start; those stay in the source collection.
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

	internal class FilteringTransitionsWithoutSourceStep : CampaignSchemaGeneratorStepBase
	{
		private IEnumerable<CampaignSchemaElement> GetTransitionsToRemove(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Where(x =>
				x.ElementType.HasFlag(CampaignSchemaElementType.Transition) &&
				!x.Incomings.Any() &&
				!(x is IDelayedExecutionCondition timer && (x as IDelayedExecutionCondition).IsDelayedStart));
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			// Null or empty input is left untouched.
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			IEnumerable<CampaignSchemaElement> elementsToRemove = GetTransitionsToRemove(sourceCollection);

			RemoveSchemaElements(ref sourceCollection, elementsToRemove);
		}
	}
}
