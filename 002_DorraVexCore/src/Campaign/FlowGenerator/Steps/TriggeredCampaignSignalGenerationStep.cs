/*
 * Moves the start signal with a given UId from the source collection into the result schema as a
 * flow element, then appends and links it. ProcessCurrentStep throws ItemNotFoundException when no
 * element has that UId, and CanProcess reports whether such an element exists.
 */
namespace DorraVex.Core.Campaign.FlowGenerator.Steps
{
	#region Using directives

	using System;
	using System.Linq;
	using DorraVex.Core.Campaign.GeneratorModel;
	using DorraVex.Core.Process;
	using DorraVex.Common;

	#endregion

	internal class TriggeredCampaignSignalGenerationStep : CampaignSchemaGeneratorStepBase
	{

		internal TriggeredCampaignSignalGenerationStep(Guid signalElementUId)
		{
			StartSignalElementUId = signalElementUId;
		}


		public Guid StartSignalElementUId { get; }


		protected override void ProcessCurrentStep(ref FlowElementCollection sourceCollection, ref FlowSchema resultSchema)
		{
			// Only the UId is matched; no element type flag is required here.
			CampaignSchemaElement targetStartSignalEl = sourceCollection.FirstOrDefault(x =>
				x.UId == StartSignalElementUId);

			if(targetStartSignalEl == null)
			{
				throw new ItemNotFoundException(
					string.Format(
						new LocalizableString("DorraVex.Core", "CampaignSchema.Exception.ElementNotFound"),
						StartSignalElementUId)
					);
			}

			FlowElement startSignalEl = targetStartSignalEl.CreateFlowElement(resultSchema);
			RemoveSchemaElements(ref sourceCollection, new[] { targetStartSignalEl });
			AppendAndLinkElements(ref resultSchema, new[] { startSignalEl });
		}

		public override bool CanProcess(FlowElementCollection sourceCollection)
		{
			return sourceCollection.Any(x => x.UId == StartSignalElementUId);
		}
	}
}
