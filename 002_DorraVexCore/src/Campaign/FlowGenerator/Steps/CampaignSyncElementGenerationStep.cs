/*
 * Appends the flow element built from the campaign's sync element schema after the result schema's
 * last element, with a new gateway after it; the source collection is untouched and, with the
 * default CanProcess, the step runs whenever ProcessStep tries it.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using

	using DorraVex.Core.Process;

	#endregion

	/// <summary>
	/// Generate sync element of campaign
	/// </summary>
	internal class CampaignSyncElementGenerationStep : CampaignSchemaGeneratorStepBase
	{
		#region Methods:Protected

		/// <summary>
		/// <see cref="CampaignSchemaGeneratorStepBase.ProcessCurrentStep(FlowElementCollection, FlowSchema)"/>
		/// </summary>
		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection,
				ref FlowSchema resultSchema) {
			var flowElementToAppend = Schema.SyncElementSchema.CreateFlowElement(resultSchema);
			AppendAndLinkElements(ref resultSchema, new FlowElement[] { flowElementToAppend });
		}

		#endregion
	}
}
