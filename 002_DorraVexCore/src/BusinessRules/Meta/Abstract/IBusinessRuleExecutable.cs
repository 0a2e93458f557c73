namespace DorraVex.Core.BusinessRules.Meta.Abstract
{

	#region Interface: IBusinessRuleExecutable

	/// <summary>
	/// An element of a business rule that is executed when its condition holds.
	/// </summary>
	public interface IBusinessRuleExecutable
	{
	}

	#endregion

}
