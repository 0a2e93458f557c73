/*
 * Seeds the result schema by adding a start event built from the schema's start event definition.
 * A gateway is then appended, and the start event is linked to that gateway.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class StartSignalGenerationStep : CampaignSchemaGeneratorStepBase
	{

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			FlowElement startEventElement = Schema.StartEventSchema.CreateFlowElement(resultSchema);
			resultSchema.Add(startEventElement);

			FlowElement gatewayElement = AppendGateway(ref resultSchema);

			LinkElements(ref resultSchema, startEventElement, new[] { gatewayElement });
		}
	}
}
