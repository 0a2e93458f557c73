using System;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Process of a campaign run; when its data is cleared, the campaign data of the run is cleared
	/// too.
	/// </summary>
	public class CampaignComponentSet : ProcessComponentSet
	{

		#region Constructors: Internal

		internal CampaignComponentSet(UserConnection userConnection, CampaignSchema schema,
				IProcessComponentSetStateService stateService)
			: base(userConnection, schema, stateService) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Clears the campaign data of the run, such as its generated flow schema.
		/// </summary>
		public Action ClearCampaignData { get; set; }

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Each campaign run generates its own flow schema, so it is dropped with the process data.
		/// </summary>
		internal override void ClearProcessData() {
			base.ClearProcessData();
			ClearCampaignData?.Invoke();
		}

		#endregion

	}
}
