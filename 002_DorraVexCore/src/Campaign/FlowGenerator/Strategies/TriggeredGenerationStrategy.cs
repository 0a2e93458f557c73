/*
 * Builds a shorter chain for a triggered fragment, keyed by the start element's Guid, which both
 * the crop step and the triggered signal step receive. The chain has no time, audience or
 * delayed-transition steps, and fragment start and terminate steps replace the campaign ones.
 * Campaign elements alternate with immediate transitions until the transitions step finds neither
 * the campaign elements step nor the conditional step able to run, and then it moves on to the
 * fragment terminate step.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Strategies
{
	#region Using

	using DorraVex.Core.Campaign.FlowGenerator.Steps;
	using DorraVex.Core.Campaign.Interfaces;
	using System;

	#endregion

	/// <summary>
	/// Campaign schema generation strategy for triggered execution
	/// This strategy apply to generate and execute triggered campaign fragment within single process
	/// </summary>
	internal class TriggeredGenerationStrategy : CampaignSchemaGenerationStrategyBase
	{

		internal TriggeredGenerationStrategy(CampaignSchema schema, Guid startElementUId, DateTime scheduledTime)
			: base(schema, scheduledTime) {
			// Kept for BuildChain, which passes it to two steps.
			StartElementUId = startElementUId;
		}

		/// <summary>
		/// current signal element filter
		/// </summary>
		protected Guid StartElementUId { get; set; }

		/// <summary>
		/// <see cref="CampaignSchemaGenerationStrategyBase.BuildChain"/>
		/// </summary>
		protected override ICampaignSchemaGeneratorStep BuildChain() {
			bool canProcess = true; //For step which can process at least once
													//start steps
			var cropSignalFlowFilteringStep = new CropSignalFlowFilteringStep(StartElementUId)
				{ Schema = Schema, ScheduledTime = ScheduledTime };
			var startSignalGenerationStep = new StartSignalGenerationStep();
			var campaignStartElementGenerationStep = new FragmentStartElementGenerationStep();
			var triggeredCampaignSignalGenerationStep = new TriggeredCampaignSignalGenerationStep(StartElementUId);
			// The only step built with the once-flag, so it runs the first time it is reached
			// after the triggered signal step.
			var campaignElementsGenerationStep = new CampaignElementsGenerationStep(canProcess);
			var immediateTransitionsGenerationStep = new ImmediateTransitionsGenerationStep();
			// Attached only through AddLinkToStep, so no Schema or ScheduledTime is copied into
			// it.
			var immediateTransitionsConditionalStep = new ImmediateTransitionsConditionalStep();
			var campaignTerminateElementGenerationStep = new FragmentTerminateElementGenerationStep();
			var terminateSignalGenerationStep = new TerminateSignalGenerationStep();

			cropSignalFlowFilteringStep
				.AddNextSteps(startSignalGenerationStep)
				.AddNextSteps(campaignStartElementGenerationStep)
				.AddNextSteps(triggeredCampaignSignalGenerationStep)
				.AddNextSteps(campaignElementsGenerationStep)
				.AddNextSteps(immediateTransitionsGenerationStep)
				.AddLinkToStep(campaignElementsGenerationStep)
				.AddLinkToStep(immediateTransitionsConditionalStep.AddLinkToStep(immediateTransitionsGenerationStep))
				.AddNextSteps(campaignTerminateElementGenerationStep)
				.AddNextSteps(terminateSignalGenerationStep);
			return cropSignalFlowFilteringStep;
		}
	}
}
