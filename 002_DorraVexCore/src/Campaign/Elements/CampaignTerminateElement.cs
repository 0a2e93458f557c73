/*
 * Schema element that ends a campaign run. It runs as an async task and logs under the
 * execution-completed type. It builds a CampaignTerminateFlowElement. Clone and Copy route through
 * the three-argument constructor.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign.Elements
{
	/// <summary>
	/// Represents the campaign terminate element.
	/// </summary>
	public class CampaignTerminateElement : CampaignSchemaElement
	{

		#region Constructors: Public

		/// <summary>
		/// Every default-built instance receives its own new Guid.
		/// </summary>
		public CampaignTerminateElement() {
			ElementType = CampaignSchemaElementType.AsyncTask;
			Id = Guid.NewGuid();
		}

		public CampaignTerminateElement(CampaignTerminateElement source) : this(source, null, null) {
		}

		public CampaignTerminateElement(
			CampaignTerminateElement source, Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) :
			base(source, dictToRebind, parentSchema) {
		}

		#endregion

		#region Properties: Protected

		protected override Guid Action => CampaignConstants.CampaignLogTypeCampaignExecutionCompleted;

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new CampaignTerminateElement(this);
		}

		public override object Copy(Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) {
			return new CampaignTerminateElement(this, dictToRebind, parentSchema);
		}

		public override ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			// Unlike the other elements, this one also passes ParentSchema on, because the flow
			// element hands that schema to the terminate event handlers.
			var flowElement = new CampaignTerminateFlowElement { UserConnection = userConnection, CampaignSchema = ParentSchema };
			InitializeCampaignProcessFlowElement(flowElement);
			return flowElement;
		}

		#endregion

	}

}
