/*
 * Inserts three participant operation rows for a random campaign id, two of them ready to sync. It
 * then runs the fragment synchronizer, resolved from the class factory, on a new campaign schema
 * with that id. The result must report success with 2 participants, and only the one row that was
 * not ready may remain for the campaign.
 */
namespace DorraVex.Tests.Campaign
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Campaign;
	using DorraVex.Core.Campaign.Interfaces;
	using DorraVex.Core.DB;
	using DorraVex.Core.Factories;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The synchronization step of a campaign of its own takes off the participant operations that its finished
	/// fragments marked ready, and leaves the others.
	/// </summary>
	[Collection("AppConnection")]
	public class CampaignFragmentSynchronizerTests
	{

		private readonly UserConnection _userConnection;

		public CampaignFragmentSynchronizerTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Each row gets new Id and SessionId values. Only CampaignId and IsReadyToSync vary with
		/// the arguments.
		/// </summary>
		private void AddOperation(Guid campaignId, bool isReadyToSync) {
			new Insert(_userConnection).Into("CampaignParticipantOp")
				.Set("Id", Column.Parameter(Guid.NewGuid())).Set("CampaignId", Column.Parameter(campaignId))
				.Set("SessionId", Column.Parameter(Guid.NewGuid())).Set("IsReadyToSync", Column.Parameter(isReadyToSync))
				.Execute();
		}

		[Fact]
		public void Synchronize_ReadyOperationsOfTheCampaign_AreTakenOff() {
			var campaignSchema = (CampaignSchema)((ISchemaManager)_userConnection.GetSchemaManager("CampaignSchemaManager"))
				.CreateSchema("UsrCampaignSyncTest", null, _userConnection, true).Instance;
			// A random EntityId keeps rows from other runs out of the final count, which filters
			// on CampaignId.
			campaignSchema.EntityId = Guid.NewGuid();
			AddOperation(campaignSchema.EntityId, true);
			AddOperation(campaignSchema.EntityId, true);
			AddOperation(campaignSchema.EntityId, false);
			CampaignSynchronizationInfo syncInfo = ClassFactory.Get<ICampaignFragmentSynchronizer>()
				.Synchronize(_userConnection, campaignSchema);
			Assert.Equal((true, 2), (syncInfo.Success, syncInfo.SynchronizedParticipantsCount));
			Assert.Equal(1, new Select(_userConnection).Column(Func.Count("Id")).From("CampaignParticipantOp")
				.Where("CampaignId").IsEqual(Column.Parameter(campaignSchema.EntityId)).ExecuteScalar<int>());
		}

	}
}
