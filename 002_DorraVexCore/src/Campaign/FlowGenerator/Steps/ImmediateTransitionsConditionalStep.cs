/*
 * Reports through CanProcess whether the source collection still holds a transition with no
 * incoming links. ProcessCurrentStep leaves both the source collection and the result schema
 * unchanged.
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

	internal class ImmediateTransitionsConditionalStep : CampaignSchemaGeneratorStepBase
	{

		private IEnumerable<CampaignSchemaElement> GetTransitionsToProcess(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Where(x =>
				x.ElementType.HasFlag(CampaignSchemaElementType.Transition) &&
				!x.Incomings.Any());
		}

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
		}

		/// <summary>
		/// A null or empty collection gives false rather than an exception.
		/// </summary>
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
