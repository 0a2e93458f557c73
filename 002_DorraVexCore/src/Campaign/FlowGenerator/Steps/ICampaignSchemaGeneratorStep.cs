namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Process;

	#endregion

	/// <summary>
	/// Step of the chain that turns campaign schema elements into a flow schema.
	/// </summary>
	internal interface ICampaignSchemaGeneratorStep
	{

		/// <summary>
		/// Whether the step runs once when reached even if it cannot process the elements.
		/// </summary>
		bool CanProcessAtLeastOnce { get; set; }

		/// <summary>
		/// Steps that may follow this step, in order of preference.
		/// </summary>
		List<ICampaignSchemaGeneratorStep> NextSteps { get; set; }

		/// <summary>
		/// Campaign schema being generated.
		/// </summary>
		CampaignSchema Schema { get; set; }

		/// <summary>
		/// Scheduled time of the run.
		/// </summary>
		DateTime ScheduledTime { get; set; }

		/// <summary>
		/// Adds next steps and returns the first of them.
		/// </summary>
		ICampaignSchemaGeneratorStep AddNextSteps(params ICampaignSchemaGeneratorStep[] nextSteps);

		/// <summary>
		/// Links the step to the target step and returns this step.
		/// </summary>
		ICampaignSchemaGeneratorStep AddLinkToStep(ICampaignSchemaGeneratorStep targetElement);

		/// <summary>
		/// Checks whether the step can process the elements.
		/// </summary>
		bool CanProcess(FlowElementCollection sourceCollection);

		/// <summary>
		/// Processes the step and hands the elements on to the next step.
		/// </summary>
		void ProcessStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema);

	}
}
