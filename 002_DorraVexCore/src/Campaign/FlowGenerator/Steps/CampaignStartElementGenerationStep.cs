/*
 * Appends the flow element built from the campaign's start element schema after the result
 * schema's last element, with a new gateway after it; it leaves the source collection untouched
 * and, keeping the default CanProcess, runs whenever ProcessStep tries it.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using DorraVex.Core.Process;

	#endregion

	/// <summary>
	/// Generate start element of campaign
	/// </summary>
	internal class CampaignStartElementGenerationStep : CampaignSchemaGeneratorStepBase
	{

		/// <summary>
		/// <see cref="CampaignSchemaGeneratorStepBase.ProcessCurrentStep(FlowElementCollection, FlowSchema)"/>
		/// </summary>
		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection,
				ref FlowSchema resultSchema) {
			var flowElementToAppend = Schema.StartElementSchema.CreateFlowElement(resultSchema);
			AppendAndLinkElements(ref resultSchema, new FlowElement[] { flowElementToAppend });
		}
	}
}
