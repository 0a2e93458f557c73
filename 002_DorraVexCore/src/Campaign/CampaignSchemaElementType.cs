using System;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Kinds of campaign schema elements; an element may combine several of them.
	/// </summary>
	[Flags]
	public enum CampaignSchemaElementType
	{
		/// <summary>
		/// No kind.
		/// </summary>
		None = 0,

		/// <summary>
		/// Step that runs as an asynchronous task of the campaign flow.
		/// </summary>
		AsyncTask = 1,

		/// <summary>
		/// Transition between campaign steps.
		/// </summary>
		Transition = 2,

		/// <summary>
		/// Signal that starts the campaign or one of its fragments.
		/// </summary>
		StartSignal = 4,

		/// <summary>
		/// Step whose work and logs are tied to a session.
		/// </summary>
		Sessioned = 8,

		/// <summary>
		/// Step that adds participants to the audience.
		/// </summary>
		AddAudience = 16,

		/// <summary>
		/// Step that moves participants of the audience.
		/// </summary>
		MoveAudience = 32,

		/// <summary>
		/// Step that finalizes the audience.
		/// </summary>
		FinalizeAudience = 64
	}
}
