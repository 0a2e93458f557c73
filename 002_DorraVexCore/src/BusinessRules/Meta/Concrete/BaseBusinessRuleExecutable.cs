/*
 * Abstract rule element marked as IBusinessRuleExecutable; it adds no state, and both constructors
 * only pass through to BaseBusinessRuleElement.
 */
using DorraVex.Core.BusinessRules.Meta.Abstract;
using DorraVex.Core.Entities;

namespace DorraVex.Core.BusinessRules.Meta.Concrete
{
	#region Class: BaseBusinessRuleExecutable

	abstract class BaseBusinessRuleExecutable : BaseBusinessRuleElement, IBusinessRuleExecutable
	{

		protected BaseBusinessRuleExecutable(): base() {}
		protected BaseBusinessRuleExecutable(BaseBusinessRuleExecutable source) : base(source) {}

	}

	#endregion

}
