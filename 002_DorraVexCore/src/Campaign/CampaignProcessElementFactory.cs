using System;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Creates the flow elements of a campaign process from its schema elements.
	/// </summary>
	internal class CampaignProcessElementFactory : BaseProcessElementFactory
	{

		#region Constructors: Public

		public CampaignProcessElementFactory(ProcessComponentSet process) : base(process) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Campaign elements create their own flow elements; the start and terminate events of the
		/// campaign schema are plain process events.
		/// </summary>
		public override ProcessFlowElement CreateProcessElement(BaseProcessSchemaElement schemaElement) {
			switch (schemaElement) {
				case CampaignSchemaElement campaignSchemaElement:
					return campaignSchemaElement.CreateProcessFlowElement(UserConnection);
				case ProcessSchemaStartEvent startEvent:
					var startElement = new ProcessFlowElement();
					InitializeFlowNodeProperties(startElement, startEvent);
					return startElement;
				case ProcessSchemaTerminateEvent terminateEvent:
					ProcessTerminateEvent terminateElement = CreateTerminateEventInstance();
					InitializeFlowNodeProperties(terminateElement, terminateEvent);
					return terminateElement;
				default:
					throw new NotSupportedException(schemaElement?.TypeName);
			}
		}

		#endregion

	}
}
