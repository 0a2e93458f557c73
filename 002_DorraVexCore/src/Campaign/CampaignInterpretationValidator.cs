using DorraVex.Core.Process;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Checks a campaign schema for the interpretable mode with the base rules; campaign elements
	/// are validated by the schema itself.
	/// </summary>
	internal sealed class CampaignInterpretationValidator : BaseInterpretationValidator<CampaignSchema>
	{

		#region Constructors: Public

		public CampaignInterpretationValidator(UserConnection userConnection) : base(userConnection) {
		}

		#endregion

	}
}
