namespace DorraVex.Core.Campaign.Enums
{
	/// <summary>
	/// How a campaign run builds its flow schema.
	/// </summary>
	public enum CampaignSchemaExecutionStrategy
	{
		/// <summary>
		/// Scheduled run of the whole campaign at its fire period.
		/// </summary>
		DefaultPeriod = 0,

		/// <summary>
		/// Run of the whole campaign at once.
		/// </summary>
		Immediate = 1,

		/// <summary>
		/// Run of the fragment started by one signal element.
		/// </summary>
		Triggered = 2
	}
}
