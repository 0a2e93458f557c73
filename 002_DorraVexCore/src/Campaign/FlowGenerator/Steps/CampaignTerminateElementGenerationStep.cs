/*
 * Appends the flow element built from the campaign's terminate element schema after the result
 * schema's last element, followed by a new gateway; the source is untouched and the default
 * CanProcess lets it run whenever tried.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using DorraVex.Core.Process;

	#endregion

	internal class CampaignTerminateElementGenerationStep : CampaignSchemaGeneratorStepBase
	{
		#region Methods:Protected

		/// <summary>
		/// <see cref="CampaignSchemaGeneratorStepBase.ProcessCurrentStep(FlowElementCollection, FlowSchema)"/>
		/// </summary>
		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection,
				ref FlowSchema resultSchema) {
			var flowElementToAppend = Schema.TerminateElementSchema.CreateFlowElement(resultSchema); ;
			AppendAndLinkElements(ref resultSchema, new FlowElement[] { flowElementToAppend });
		}

		#endregion
	}
}
