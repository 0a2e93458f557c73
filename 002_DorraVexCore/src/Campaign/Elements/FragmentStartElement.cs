/*
 * Schema element marking where a campaign fragment starts. Its ElementType combines the AsyncTask
 * and Sessioned flags, and it logs under the fragment-started type. It produces a
 * FragmentStartFlowElement. Clone uses the copy constructor with null rebind data, while Copy
 * forwards the rebind map and the parent schema.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign.Elements
{

	/// <summary>
	/// Represents the fragment's start element.
	/// </summary>
	public class FragmentStartElement : CampaignSchemaElement
	{

		#region Constructors: Public

		public FragmentStartElement() {
			// The two flags are OR-ed together, so both AsyncTask and Sessioned checks succeed for
			// this element.
			ElementType = CampaignSchemaElementType.AsyncTask | CampaignSchemaElementType.Sessioned;
			Id = Guid.NewGuid();
		}

		public FragmentStartElement(FragmentStartElement source) : this(source, null, null) {
		}

		public FragmentStartElement(
			FragmentStartElement source, Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) :
			base(source, dictToRebind, parentSchema) {
		}

		#endregion

		#region Properties: Protected

		protected override Guid Action => CampaignConstants.CampaignLogTypeFragmentExecutionStarted;

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new FragmentStartElement(this);
		}

		public override object Copy(Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) {
			return new FragmentStartElement(this, dictToRebind, parentSchema);
		}

		public override ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			var flowElement = new FragmentStartFlowElement { UserConnection = userConnection };
			InitializeCampaignProcessFlowElement(flowElement);
			return flowElement;
		}

		#endregion

	}

}
