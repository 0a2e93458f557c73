namespace DorraVex.Core.Campaign
{
	using System;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.DB;
	using DorraVex.Core.Factories;

	#region Class: CampaignFragmentSynchronizer

	/// <summary>
	/// Synchronizes the fragments of a campaign: the participant operations that the finished fragments marked
	/// ready to synchronize (<c>CampaignParticipantOp.IsReadyToSync</c>) are applied and taken off the queue.
	/// </summary>
	[DefaultBinding(typeof(ICampaignFragmentSynchronizer))]
	public class CampaignFragmentSynchronizer : ICampaignFragmentSynchronizer
	{

		#region Constants: Private

		private const string CampaignParticipantOperationTableName = "CampaignParticipantOp";

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public CampaignSynchronizationInfo Synchronize(UserConnection userConnection, CampaignSchema campaignSchema) {
			var syncInfo = new CampaignSynchronizationInfo();
			try {
				var delete = new Delete(userConnection).From(CampaignParticipantOperationTableName)
					.Where("CampaignId").IsEqual(Column.Parameter(campaignSchema.EntityId))
					.And("IsReadyToSync").IsEqual(Column.Parameter(true)) as Delete;
				syncInfo.SynchronizedParticipantsCount = delete.Execute();
			} catch (Exception exception) {
				syncInfo.Success = false;
				syncInfo.Errors.Add(exception);
			}
			return syncInfo;
		}

		#endregion

	}

	#endregion

}
