namespace DorraVex.Core.BusinessRules.Meta.Concrete.Expressions
{
	using DorraVex.Core.BusinessRules.Meta.Abstract.Expressions;

	/// <summary>
	/// Базовое выражение
	/// </summary>
	internal abstract class BaseBusinessRuleExpression : BaseBusinessRuleElement, IBusinessRuleExpression
	{

		#region Constructors: Protected

		/// <summary>
		/// Создает экземпляр объекта
		/// </summary>
		protected BaseBusinessRuleExpression() {}

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected BaseBusinessRuleExpression(BaseBusinessRuleExpression source)
			: base(source) {
		}

		#endregion

	}

}
