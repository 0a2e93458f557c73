/*
 * Builds the step chain for scheduled generation, which starts at signal filtering instead of time
 * filtering and has no step for elements without incomings. It adds add-audience passes before the
 * move-audience passes. Each add-audience pass takes the highest remaining priority, so priority
 * groups are placed from highest to lowest, each behind its own gateway.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Strategies
{
	#region Using

	using DorraVex.Core.Campaign.FlowGenerator.Steps;
	using DorraVex.Core.Campaign.Interfaces;
	using System;

	#endregion

	/// <summary>
	/// Campaign schema generation strategy for scheduled execution
	/// This strategy apply to generate and execute scheduled campaign within single process
	/// </summary>
	internal class ScheduledGenerationStrategy : CampaignSchemaGenerationStrategyBase
	{

		internal ScheduledGenerationStrategy(CampaignSchema schema, DateTime scheduledTime)
			: base(schema, scheduledTime) {
		}

		/// <summary>
		/// <see cref="CampaignSchemaGenerationStrategyBase.BuildChain"/>
		/// </summary>
		protected override ICampaignSchemaGeneratorStep BuildChain() {
			// Once-flag for the looping steps; the root is built with a literal true instead.
			bool canProcess = true; //For step which can process at least once
													//start steps
			var filteringCampaignSignalsStep = new FilteringCampaignSignalsStep(true)
				{ Schema = Schema, ScheduledTime = ScheduledTime };
			// Receives Schema and ScheduledTime through AddNextSteps from the step before it.
			var filteringElementsByTimeStep = new FilteringElementsByTimeStep();
			var addFilteringTransitionsWithoutSourceStepAudienceElementsGenerationStep = new FilteringTransitionsWithoutSourceStep();
			var immediateTransitionsConditionalStep = new ImmediateTransitionsConditionalStep();
			var immediateTransitionsGenerationStep = new ImmediateTransitionsGenerationStep();
			var delayedTransitionsGenerationStep = new DelayedTransitionsGenerationStep(canProcess);
			var moveAudienceElementsGenerationStep = new MoveAudienceElementsGenerationStep(canProcess);
			var finalizeAudienceElementsGenerationStep = new FinalizeAudienceElementsGenerationStep();
			var campaignTerminateElementGenerationStep = new CampaignTerminateElementGenerationStep();
			var terminateSignalGenerationStep = new TerminateSignalGenerationStep();
			// Example: add-audience priorities 1, 3 and 3 give a first pass with both priority-3
			// elements in parallel, then a second pass with the priority-1 element.
			var addAudienceElementsGenerationStep = new AddAudienceElementsGenerationStep(canProcess);
			var campaignElementsGenerationStep = new CampaignElementsGenerationStep(canProcess);
			var startSignalGenerationStep = new StartSignalGenerationStep();
			var campaignStartElementGenerationStep = new CampaignStartElementGenerationStep();
			var campaignSyncElementGenerationStep = new CampaignSyncElementGenerationStep();
			//Generation steps
			filteringCampaignSignalsStep
				.AddNextSteps(addFilteringTransitionsWithoutSourceStepAudienceElementsGenerationStep)
				.AddNextSteps(filteringElementsByTimeStep)
				.AddNextSteps(startSignalGenerationStep)
				.AddNextSteps(campaignStartElementGenerationStep)
				.AddNextSteps(campaignSyncElementGenerationStep)
				.AddNextSteps(addAudienceElementsGenerationStep, moveAudienceElementsGenerationStep)
				.AddLinkToStep(addAudienceElementsGenerationStep)
				.AddNextSteps(moveAudienceElementsGenerationStep, delayedTransitionsGenerationStep)
				.AddLinkToStep(moveAudienceElementsGenerationStep)
				.AddNextSteps(delayedTransitionsGenerationStep, campaignElementsGenerationStep)
				.AddLinkToStep(delayedTransitionsGenerationStep)
				.AddNextSteps(campaignElementsGenerationStep)
				.AddNextSteps(immediateTransitionsGenerationStep)
				.AddLinkToStep(campaignElementsGenerationStep)
				.AddLinkToStep(immediateTransitionsConditionalStep.AddLinkToStep(immediateTransitionsGenerationStep))
				.AddNextSteps(finalizeAudienceElementsGenerationStep)
				.AddNextSteps(campaignTerminateElementGenerationStep)
				.AddNextSteps(terminateSignalGenerationStep);
			// After the sync step, the add-audience step runs first and repeats while add-audience
			// elements remain, then hands over to the move-audience and delayed-transition loops;
			// the rest matches the immediate strategy.
			return filteringCampaignSignalsStep;
		}
	}
}
