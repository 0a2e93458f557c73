namespace DorraVex.Core.BusinessRules.Meta.Concrete.Conditions
{
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Conditions;

	/// <summary>
	/// Группа условий
	/// </summary>
	internal class BusinessRuleConditionGroup :
		BaseBusinessRuleCondition,
		IBusinessRuleConditionGroup<List<BaseBusinessRuleCondition>>
	{

		#region Constants: Private

		/// <summary>
		/// LogicalOperation is the only key read or written here.
		/// </summary>
		private const string LogicalOperationPropertyName = "LogicalOperation";
		private const string ItemsPropertyName = "Items";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected BusinessRuleConditionGroup(BusinessRuleConditionGroup source)
			: base(source) {
			// The operation is copied and each item of the group is cloned.
			LogicalOperation = source.LogicalOperation;
			Items = source.Items == null ? null : source.Items.ConvertAll(item => (BaseBusinessRuleCondition)item.Clone());
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public BusinessRuleConditionGroup() {
			// And is the default. The writer omits And, and the reader leaves this value in place
			// when the key is absent, so the two stay consistent.
			LogicalOperation = BusinessRuleLogicalOperation.And;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Операция группы
		/// </summary>
		public BusinessRuleLogicalOperation LogicalOperation { get; set; }

		/// <summary>
		/// Условия группы
		/// </summary>
		public List<BaseBusinessRuleCondition> Items { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Items is never read from metadata here.
			if (reader.CurrentName == LogicalOperationPropertyName) {
				LogicalOperation = reader.GetEnumValue<BusinessRuleLogicalOperation>();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает копию объекта и его основных компонентов и возвращает новый объект ("deep copy")
		/// </summary>
		/// <returns>Новый объект</returns>
		public override object Clone() {
			return new BusinessRuleConditionGroup(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Items is never written. Only a non-default operation appears in the output.
			writer.WriteValue(LogicalOperationPropertyName, LogicalOperation, BusinessRuleLogicalOperation.And);
		}

		#endregion

	}

}
