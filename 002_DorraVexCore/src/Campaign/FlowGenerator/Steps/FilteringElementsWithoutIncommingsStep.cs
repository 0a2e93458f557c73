/*
 * Removes async task and add-audience elements that have no incoming links and cannot run at
 * ScheduledTime. CanProcess applies the same filter, so it is true only while such an element
 * remains.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System;
	using System.Linq;
	using System.Collections.Generic;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class FilteringElementsWithoutIncommingsStep : CampaignSchemaGeneratorStepBase
	{
		internal FilteringElementsWithoutIncommingsStep() : base() { }

		internal FilteringElementsWithoutIncommingsStep(bool canProcessAtLeastOnce) : base(canProcessAtLeastOnce) { }


		private bool IsElementTypeMatches(CampaignSchemaElement element) {
			return element.ElementType.HasFlag(CampaignSchemaElementType.AsyncTask) ||
				element.ElementType.HasFlag(CampaignSchemaElementType.AddAudience);
		}

		/// <summary>
		/// True for elements with no schedule condition as well as for scheduled ones that reject
		/// the given time; only scheduled elements that accept it are kept.
		/// </summary>
		private bool CanNotProcessAt(CampaignSchemaElement element, TimeSpan time) {
			return !(element is IScheduledExecutionCondition sExecutionCondition ) ||
				!(element as IScheduledExecutionCondition).CanProcessAt(time);
		}

		private IEnumerable<CampaignSchemaElement> GetElementsToRemove(FlowElementCollection source) {
			// Example: an unlinked async task with no schedule is removed, while the same task
			// with one incoming link stays.
			return source.Where(x =>
					IsElementTypeMatches(x) &&
					!x.Incomings.Any() &&
					CanNotProcessAt(x, TimeSpan.FromTicks(ScheduledTime.Ticks)));
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return;
			}

			RemoveSchemaElements(ref sourceCollection, GetElementsToRemove(sourceCollection));
		}

		public override bool CanProcess(FlowElementCollection sourceCollection)
		{
			if (sourceCollection == null || !sourceCollection.Any())
			{
				return false;
			}

			return GetElementsToRemove(sourceCollection).Any();
		}
	}
}
