namespace DorraVex.Core.BusinessRules.Meta.Abstract.Actions
{
	using DorraVex.Common;

	#region Interface: IBusinessRuleAction : IBusinessRuleExecutable

	/// <summary>
	/// An action of a business rule.
	/// </summary>
	public interface IBusinessRuleAction : IBusinessRuleExecutable
	{

		/// <summary>
		/// Whether the action is enabled.
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Description of the action.
		/// </summary>
		LocalizableString Description { get; set; }

	}

	#endregion

}
