/*
 * Runtime step that closes a fragment session. It marks every CampaignParticipantOp row of the
 * current session as ready to sync and returns how many rows were updated. Its log entry is
 * successful only when CampaignLog has no error-status rows for this campaign and session. It
 * reuses the terminate element's localized error message.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.Campaign.Interfaces;
using DorraVex.Core.DB;
using DorraVex.Core.Process;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Campaign.Elements
{
	/// <summary>
	/// Represents the fragment's terminate flow element.
	/// </summary>
	public class FragmentTerminateFlowElement : CampaignProcessFlowElement
	{
		private const string CampaignParticipantOperationTableName = "CampaignParticipantOp";

		#region Methods: Private

		/// <summary>
		/// Updates rows by SessionId with row-lock hints and returns the affected count; for
		/// example, three participant rows in the session give 3.
		/// </summary>
		private int SetReadyToSyncForCurrentSession() {
			var update = new Update(UserConnection, CampaignParticipantOperationTableName)
				.Set("IsReadyToSync", Column.Parameter(true))
				.Where("SessionId").IsEqual(Column.Parameter(SessionId)) as Update;
			update.WithHints(Hints.RowLock);
			return update.Execute();
		}

		/// <summary>
		/// Matches log rows by SessionId rather than by scheduled date, so only this session's
		/// errors count.
		/// </summary>
		private bool IsSuccessCampaignItems() {
			var select = new Select(UserConnection)
				.Column(Func.Count(IdParameterName))
				.From("CampaignLog")
				.Where("CampaignLog", StatusIdParameterName).IsEqual(Column.Parameter(CampaignConstants.CampaignLogStatusError))
				.And("CampaignLog", "CampaignId").IsEqual(Column.Parameter(CampaignId))
				.And("CampaignLog", "SessionId").IsEqual(Column.Parameter(SessionId)) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			return select.ExecuteScalar<int>() == 0;
		}

		#endregion

		#region Methods: Protected

		protected override int SafeExecute(ProcessExecutingContext context) {
			return SetReadyToSyncForCurrentSession();
		}

		#endregion

		#region Methods: Internal

		internal override CampaignLogInfo CreateCampaignLogInfoConfig() {
			// The error count is taken before the base log info is created; zero error rows leaves
			// IsSuccess true and ErrorText unset.
			var isSuccess = IsSuccessCampaignItems();
			var logInfo = base.CreateCampaignLogInfoConfig();
			logInfo.CampaignItemId = null;
			logInfo.IsSuccess = isSuccess;
			if (!isSuccess) {
				logInfo.ErrorText = new LocalizableString(GetType().Assembly.GetName().Name,
					"CampaignElements.TerminateElement.CampaignStatusErrorMessage");
			}
			return logInfo;
		}

		#endregion

	}
}
