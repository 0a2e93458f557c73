namespace DorraVex.Core.BusinessRules.Meta.Concrete.Conditions
{
	using DorraVex.Core.BusinessRules.Meta.Abstract.Conditions;

	/// <summary>
	/// Базовое условие бизнес-правила
	/// </summary>
	internal abstract class BaseBusinessRuleCondition : BaseBusinessRuleElement, IBusinessRuleCondition
	{

		#region Constructors: Protected

		/// <summary>
		/// Создает экземпляр объекта
		/// </summary>
		protected BaseBusinessRuleCondition() {}

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected BaseBusinessRuleCondition(BaseBusinessRuleCondition source)
			: base(source) {
		}

		#endregion

	}

}
