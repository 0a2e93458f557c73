/*
 * Runtime step that synchronizes campaign participants through the ICampaignFragmentSynchronizer
 * resolved from ClassFactory, and returns how many were synchronized. An unsuccessful result
 * becomes one exception whose message holds every error. SafeExecute logs that exception and
 * rethrows it. Its log entries carry no campaign item id.
 */
using System;
using System.Linq;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.Campaign.Interfaces;
using DorraVex.Core.Factories;
using DorraVex.Core.Process;
using global::Common.Logging;

namespace DorraVex.Core.Campaign.Elements
{

	/// <summary>
	/// Represents the campaign synchronization flow element.
	/// </summary>
	public class CampaignSyncFlowElement : CampaignProcessFlowElement
	{
		private ILog _logger;
		/// <summary>
		/// The logger is created on first use and cached in _logger.
		/// </summary>
		private ILog Logger => _logger ?? (_logger = LogManager.GetLogger(CampaignConstants.CampaignLoggerName));

		private int Synchronize(CampaignSchema campaignSchema) {
			var syncInfo = ClassFactory.Get<ICampaignFragmentSynchronizer>().Synchronize(UserConnection, campaignSchema);
			if (!syncInfo.Success) {
				ThrowSyncException(syncInfo.Errors);
			}
			return syncInfo.SynchronizedParticipantsCount;
		}

		/// <summary>
		/// Each error is prefixed with a newline. For example, two errors E1 and E2 become newline,
		/// E1, newline, E2, and that text is formatted into the localized message.
		/// </summary>
		private void ThrowSyncException(System.Collections.Generic.IEnumerable<Exception> errors) {
			var sb = new StringBuilder();
			foreach (var exc in errors) {
				sb.Append(Environment.NewLine);
				sb.Append(exc);
			}
			throw new Exception(string.Format(new LocalizableString(GetType().Assembly.GetName().Name,
				"CampaignElements.SyncElement.CampaignSyncErrorMessage"), sb));
		}

		protected override int SafeExecute(ProcessExecutingContext context) {
			// The process schema is cast with as, so a non-campaign schema reaches Synchronize as
			// null.
			var campaignSchema = context.Process.Schema as CampaignSchema;
			var participantsCount = 0;
			try {
				participantsCount = Synchronize(campaignSchema);
			} catch (Exception ex) {
				Logger.Error("CampaignSyncFlowElement failed to execute.", ex);
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
			return participantsCount;
		}

		internal override CampaignLogInfo CreateCampaignLogInfoConfig() {
			var logInfo = base.CreateCampaignLogInfoConfig();
			logInfo.CampaignItemId = null;
			return logInfo;
		}

	}

}
