/*
 * Schema element marking where a campaign starts. It runs as an async task, logs under the
 * execution-started type, and builds a CampaignStartFlowElement for the runtime. Clone and Copy
 * both use the three-argument constructor; Clone passes null for the rebind map and the parent
 * schema.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign.Elements
{

	/// <summary>
	/// Represents the campaign start element.
	/// </summary>
	public class CampaignStartElement : CampaignSchemaElement
	{

		#region Constructors: Public

		/// <summary>
		/// Each default-built instance gets a new Guid, so two start elements never share an Id.
		/// </summary>
		public CampaignStartElement() {
			ElementType = CampaignSchemaElementType.AsyncTask;
			Id = Guid.NewGuid();
		}

		public CampaignStartElement(CampaignStartElement source) : this(source, null, null) {
		}

		public CampaignStartElement(
				CampaignStartElement source, Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) :
				base(source, dictToRebind, parentSchema) {

		}

		#endregion

		#region Properties: Protected

		protected override Guid Action => CampaignConstants.CampaignLogTypeCampaignExecutionStarted;

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new CampaignStartElement(this);
		}

		public override object Copy(Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) {
			return new CampaignStartElement(this, dictToRebind, parentSchema);
		}

		/// <summary>
		/// InitializeCampaignProcessFlowElement runs after UserConnection is assigned, so it sees
		/// the connection.
		/// </summary>
		public override ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			var flowElement = new CampaignStartFlowElement { UserConnection = userConnection };
			InitializeCampaignProcessFlowElement(flowElement);
			return flowElement;
		}

		#endregion

	}

}
