/*
 * Schema element that ends a campaign fragment. It is flagged as both an async task and a
 * sessioned element, and logs under the fragment-completed type. It creates a
 * FragmentTerminateFlowElement. Cloning and copying both go through the three-argument
 * constructor.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign.Elements
{

	/// <summary>
	/// Represents the fragment's terminate element.
	/// </summary>
	public class FragmentTerminateElement : CampaignSchemaElement
	{

		#region Constructors: Public

		public FragmentTerminateElement() {
			// Both flags are combined with a bitwise OR, marking the element as asynchronous and
			// session-bound.
			ElementType = CampaignSchemaElementType.AsyncTask | CampaignSchemaElementType.Sessioned;
			Id = Guid.NewGuid();
		}

		public FragmentTerminateElement(FragmentTerminateElement source) : this(source, null, null) {
		}

		public FragmentTerminateElement(
			FragmentTerminateElement source, Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) :
			base(source, dictToRebind, parentSchema) {
		}

		#endregion

		#region Properties: Protected

		protected override Guid Action => CampaignConstants.CampaignLogTypeFragmentExecutionCompleted;

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new FragmentTerminateElement(this);
		}

		public override object Copy(Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) {
			return new FragmentTerminateElement(this, dictToRebind, parentSchema);
		}

		public override ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			var flowElement = new FragmentTerminateFlowElement { UserConnection = userConnection };
			InitializeCampaignProcessFlowElement(flowElement);
			return flowElement;
		}

		#endregion

	}
}
