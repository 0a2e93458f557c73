/*
 * Schema element for the step that synchronizes campaign participants. It runs as an async task,
 * logs under the synchronization type, and produces a CampaignSyncFlowElement that does the work.
 * Clone goes through the copy constructor with a null rebind map and a null parent schema. Copy
 * passes both on to the base.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign.Elements
{

	/// <summary>
	/// Represents the campaign synchronization element.
	/// </summary>
	public class CampaignSyncElement : CampaignSchemaElement
	{

		#region Constructors: Public

		/// <summary>
		/// A new Guid is generated for every default-built instance.
		/// </summary>
		public CampaignSyncElement() {
			ElementType = CampaignSchemaElementType.AsyncTask;
			Id = Guid.NewGuid();
		}

		public CampaignSyncElement(CampaignSyncElement source) : this(source, null, null) {
		}

		public CampaignSyncElement(
				CampaignSyncElement source, Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) :
				base(source, dictToRebind, parentSchema) {

		}

		#endregion

		#region Properties: Protected

		protected override Guid Action => CampaignConstants.CampaignLogTypeCampaignSynchronization;

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new CampaignSyncElement(this);
		}

		public override object Copy(Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) {
			return new CampaignSyncElement(this, dictToRebind, parentSchema);
		}

		/// <summary>
		/// The flow element is given the connection first and then initialized from this element's
		/// settings.
		/// </summary>
		public override ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			var flowElement = new CampaignSyncFlowElement { UserConnection = userConnection };
			InitializeCampaignProcessFlowElement(flowElement);
			return flowElement;
		}

		#endregion

	}

}
