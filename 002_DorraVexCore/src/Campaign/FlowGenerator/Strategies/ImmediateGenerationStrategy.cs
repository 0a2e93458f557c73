/*
 * Builds the step chain for immediate generation: time and signal filtering, then start signal,
 * start and sync elements, then looping passes for move-audience elements, delayed transitions,
 * and campaign elements alternating with immediate transitions. The chain ends with finalize,
 * terminate element and terminate signal. Only the root gets Schema and ScheduledTime directly;
 * AddNextSteps copies them down the chain.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Strategies
{
	#region Using

	using System;
	using DorraVex.Core.Campaign.FlowGenerator.Steps;
	using DorraVex.Core.Campaign.Interfaces;

	#endregion

	/// <summary>
	/// Campaign schema generation strategy for immediate execution
	/// This strategy apply to generate and execute immediate campaign within single process
	/// </summary>
	internal class ImmediateGenerationStrategy : CampaignSchemaGenerationStrategyBase
	{

		internal ImmediateGenerationStrategy(CampaignSchema schema, DateTime scheduledTime)
			: base(schema, scheduledTime) {
		}

		/// <summary>
		/// <see cref="CampaignSchemaGenerationStrategyBase.BuildChain"/>
		/// </summary>
		protected override ICampaignSchemaGeneratorStep BuildChain() {
			// Passed to steps that must run the first time they are reached even if CanProcess is
			// false; fresh instances here mean each built chain starts with these flags set.
			bool canProcess = true; //For step which can process at least once
													//start steps
			var filteringElementsByTimeStep = new FilteringElementsByTimeStep
				{ Schema = Schema, ScheduledTime = ScheduledTime };
			var filteringCampaignSignalsStep = new FilteringCampaignSignalsStep(canProcess);
			// Also the loop target of the transitions-without-source step, which tries it again
			// before moving on to the start signal.
			var filteringElementsWithoutIncommingsStep = new FilteringElementsWithoutIncommingsStep(canProcess);
			var filteringTransitionsWithoutSourceStep = new FilteringTransitionsWithoutSourceStep();
			// Joined only through AddLinkToStep, so it receives no Schema or ScheduledTime copy.
			var immediateTransitionsConditionalStep = new ImmediateTransitionsConditionalStep();
			// Listed after both the sync step and the move-audience step; whichever path reaches
			// it first uses up its once-flag.
			var delayedTransitionsGenerationStep = new DelayedTransitionsGenerationStep(canProcess);
			var immediateTransitionsGenerationStep = new ImmediateTransitionsGenerationStep();
			var moveAudienceElementsGenerationStep = new MoveAudienceElementsGenerationStep(canProcess);
			var finalizeAudienceElementsGenerationStep = new FinalizeAudienceElementsGenerationStep();
			var campaignTerminateElementGenerationStep = new CampaignTerminateElementGenerationStep();
			var terminateSignalGenerationStep = new TerminateSignalGenerationStep();
			var campaignElementsGenerationStep = new CampaignElementsGenerationStep(canProcess);
			var startSignalGenerationStep = new StartSignalGenerationStep();
			var campaignStartElementGenerationStep = new CampaignStartElementGenerationStep();
			var campaignSyncElementGenerationStep = new CampaignSyncElementGenerationStep();
			//Generation steps
			filteringElementsByTimeStep
				.AddNextSteps(filteringCampaignSignalsStep)
				.AddNextSteps(filteringElementsWithoutIncommingsStep)
				.AddNextSteps(filteringTransitionsWithoutSourceStep)
				.AddLinkToStep(filteringElementsWithoutIncommingsStep)
				.AddNextSteps(startSignalGenerationStep)
				.AddNextSteps(campaignStartElementGenerationStep)
				.AddNextSteps(campaignSyncElementGenerationStep)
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
			// After the sync step, move-audience repeats while it can, then delayed transitions
			// repeat. Campaign elements and immediate transitions then alternate, and the
			// transitions step tries campaign elements, then the conditional step, then finalize.
			return filteringElementsByTimeStep;
		}
	}
}
