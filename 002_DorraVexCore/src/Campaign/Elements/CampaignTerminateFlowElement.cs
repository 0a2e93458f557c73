/*
 * Runtime step that ends a campaign run. Executing it invokes every IOnCampaignExecutionTerminate
 * handler for the campaign schema, in their configured order. The log entry written for it is
 * marked successful only when CampaignLog holds no error-status rows for this campaign at the same
 * scheduled date. Otherwise the entry gets a localized status error text.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.Campaign.EventHandler;
using DorraVex.Core.DB;
using DorraVex.Core.Process;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Campaign.Elements
{
	/// <summary>
	/// Represents the campaign terminate flow element.
	/// </summary>
	public class CampaignTerminateFlowElement : CampaignProcessFlowElement
	{

		public CampaignSchema CampaignSchema { get; set; }

		#region Methods: Private

		/// <summary>
		/// Counts error-status CampaignLog rows for this campaign and scheduled date, read with
		/// no-lock hints; a count of zero means success.
		/// </summary>
		private bool IsSuccessCampaignItems() {
			// Convert the scheduled date to universal time before filtering.
			var scheduledDate = ScheduledDate?.ToUniversalTime();
			var select = new Select(UserConnection)
				.Column(Func.Count(IdParameterName))
				.From("CampaignLog")
				.Where("CampaignLog", StatusIdParameterName).IsEqual(Column.Parameter(CampaignConstants.CampaignLogStatusError))
				.And("CampaignLog", "CampaignId").IsEqual(Column.Parameter(CampaignId))
				.And("CampaignLog", "ScheduledDate").IsEqual(Column.Parameter(scheduledDate, DateTimeTypeName)) as Select;
			HintsHelper.SpecifyNoLockHints(select, true);
			return select.ExecuteScalar<int>() == 0;
		}

		private void CallEventHandlersOnTerminate() {
			var eventExecutor = new CampaignEventExecutor(UserConnection);
			eventExecutor.HandleEvent(CampaignSchema, typeof(IOnCampaignExecutionTerminate));
		}

		#endregion

		#region Methods: Protected

		protected override int SafeExecute(ProcessExecutingContext context) {
			// Returns 0 after the handlers run; an exception thrown by a handler propagates out of
			// SafeExecute.
			CallEventHandlersOnTerminate();
			return 0;
		}

		#endregion

		#region Methods: Internal

		internal override CampaignLogInfo CreateCampaignLogInfoConfig() {
			// The error count is queried before the base log info is built; a failed run keeps
			// IsSuccess false and receives the localized error text.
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
