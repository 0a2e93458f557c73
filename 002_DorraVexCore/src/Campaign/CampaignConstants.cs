using System;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Constants of the campaign runtime: logger name and the record ids of the campaign log
	/// lookups.
	/// </summary>
	public static class CampaignConstants
	{

		#region Constants: Public

		/// <summary>
		/// Name of the campaign logger.
		/// </summary>
		public const string CampaignLoggerName = "Campaign";

		#endregion

		#region Fields: Public

		/// <summary>
		/// Log type of the campaign run start.
		/// </summary>
		public static readonly Guid CampaignLogTypeCampaignExecutionStarted =
			new Guid("754EB7A1-64AC-4149-BAFE-88895045CC46");

		/// <summary>
		/// Log type of the campaign run end.
		/// </summary>
		public static readonly Guid CampaignLogTypeCampaignExecutionCompleted =
			new Guid("A901C40C-3640-4E33-85B3-E74E051F063D");

		/// <summary>
		/// Log type of the campaign synchronization.
		/// </summary>
		public static readonly Guid CampaignLogTypeCampaignSynchronization =
			new Guid("3C36B782-1DCD-420D-B25F-526ABD9387E7");

		/// <summary>
		/// Log type of the fragment run start.
		/// </summary>
		public static readonly Guid CampaignLogTypeFragmentExecutionStarted =
			new Guid("A0E5791C-B9B6-4102-BEB8-DC9F6BCEC245");

		/// <summary>
		/// Log type of the fragment run end.
		/// </summary>
		public static readonly Guid CampaignLogTypeFragmentExecutionCompleted =
			new Guid("4117A22D-4972-41A2-9914-05907332F92D");

		/// <summary>
		/// Log status of a step that succeeded.
		/// </summary>
		public static readonly Guid CampaignLogStatusSuccess = new Guid("56A445E4-3394-4D22-BC5D-8296AB61925D");

		/// <summary>
		/// Log status of a step that failed.
		/// </summary>
		public static readonly Guid CampaignLogStatusError = new Guid("04E0DC6B-A5E9-453D-8A6B-068505B53BDB");

		#endregion

	}
}
