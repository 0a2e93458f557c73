/*
 * Creates a flow element from the schema's fragment start element definition and appends and links
 * it into the result schema; the source collection is neither read nor changed.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class FragmentStartElementGenerationStep : CampaignSchemaGeneratorStepBase
	{

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			FlowElement element = Schema.FragmentStartElementSchema.CreateFlowElement(resultSchema);

			AppendAndLinkElements(ref resultSchema, new[] { element });
		}
	}
}
