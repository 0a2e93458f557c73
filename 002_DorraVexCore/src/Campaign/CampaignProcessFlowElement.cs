using System;
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Base of the campaign flow elements: runs the work of the step and writes its record to the
	/// campaign log.
	/// </summary>
	public class CampaignProcessFlowElement : ProcessActivity
	{

		#region Constants: Protected

		/// <summary>
		/// Name of the status column of the campaign log.
		/// </summary>
		protected const string StatusIdParameterName = "StatusId";

		#endregion

		#region Constants: Private

		private const string CampaignLogTableName = "CampaignLog";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Campaign identifier.
		/// </summary>
		public Guid CampaignId { get; set; }

		/// <summary>
		/// Campaign item that the step belongs to.
		/// </summary>
		public Guid CampaignItemId { get; set; }

		/// <summary>
		/// Scheduled date of the campaign run.
		/// </summary>
		public DateTime? ScheduledDate { get; set; }

		/// <summary>
		/// Session of the fragment run.
		/// </summary>
		public Guid SessionId { get; set; }

		/// <summary>
		/// Log type written when the step runs.
		/// </summary>
		public Guid Action { get; set; }

		/// <summary>
		/// Caption of the campaign schema element.
		/// </summary>
		public LocalizableString Caption { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Adds the record to the campaign log; the scheduled date is stored in universal time, as
		/// the terminate elements look it up.
		/// </summary>
		private void WriteCampaignLog(CampaignLogInfo logInfo) {
			Guid statusId = logInfo.IsSuccess
				? CampaignConstants.CampaignLogStatusSuccess
				: CampaignConstants.CampaignLogStatusError;
			var insert = new Insert(UserConnection).Into(CampaignLogTableName)
				.Set(IdParameterName, Column.Parameter(Guid.NewGuid()))
				.Set(CreatedOnParameterName, Column.Parameter(DateTime.UtcNow))
				.Set(CreatedByIdParameterName, Column.Parameter(UserConnection.CurrentUser.ContactId))
				.Set("CampaignId", Column.Parameter(logInfo.CampaignId))
				.Set("CampaignItemId", Column.Parameter(logInfo.CampaignItemId, "Guid"))
				.Set("SessionId", Column.Parameter(logInfo.SessionId))
				.Set("ScheduledDate", Column.Parameter(logInfo.ScheduledDate?.ToUniversalTime(), DateTimeTypeName))
				.Set("ActionId", Column.Parameter(logInfo.ActionId))
				.Set(StatusIdParameterName, Column.Parameter(statusId))
				.Set("ErrorText", Column.Parameter(logInfo.ErrorText ?? string.Empty))
				.Set("ProcessedCount", Column.Parameter(logInfo.ProcessedCount));
			insert.Execute();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Does the work of the step.
		/// </summary>
		/// <param name="context">Process execution context.</param>
		/// <returns>Number of participants or rows the step processed.</returns>
		protected virtual int SafeExecute(ProcessExecutingContext context) {
			return 0;
		}

		/// <summary>
		/// Runs the step and logs it; a failed step is logged with its error and the exception
		/// goes on to the process.
		/// </summary>
		protected override bool InternalExecute(ProcessExecutingContext context) {
			int processedCount;
			try {
				processedCount = SafeExecute(context);
			} catch (Exception exception) {
				CampaignLogInfo errorLogInfo = CreateCampaignLogInfoConfig();
				errorLogInfo.IsSuccess = false;
				errorLogInfo.ErrorText = exception.Message;
				WriteCampaignLog(errorLogInfo);
				throw;
			}
			CampaignLogInfo logInfo = CreateCampaignLogInfoConfig();
			logInfo.ProcessedCount = processedCount;
			WriteCampaignLog(logInfo);
			return true;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Builds the campaign log record of the step.
		/// </summary>
		internal virtual CampaignLogInfo CreateCampaignLogInfoConfig() {
			return new CampaignLogInfo {
				CampaignId = CampaignId,
				CampaignItemId = CampaignItemId,
				SessionId = SessionId,
				ScheduledDate = ScheduledDate,
				ActionId = Action
			};
		}

		#endregion

	}
}
