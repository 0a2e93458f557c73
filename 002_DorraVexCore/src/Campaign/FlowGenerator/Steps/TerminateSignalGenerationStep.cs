/*
 * Closes the result schema by adding a terminate event and linking to it from whatever element was
 * last in FlowElements.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System.Linq;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;

	#endregion

	internal class TerminateSignalGenerationStep : CampaignSchemaGeneratorStepBase
	{

		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			// This element is read before the end event is added; reading it afterwards,
			// LastOrDefault would return the end event itself.
			FlowElement gatewayElement = resultSchema.FlowElements.LastOrDefault();
			FlowElement endEventElement = Schema.TerminateEventSchema.CreateFlowElement(resultSchema);
			resultSchema.Add(endEventElement);

			LinkElements(ref resultSchema, new[] { gatewayElement }, endEventElement);
		}
	}
}
