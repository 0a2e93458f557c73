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
		/// Keys of the serialized form. Each item of Items is stored wrapped, as an object of the
		/// collection.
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
			switch (reader.CurrentName) {
				case LogicalOperationPropertyName:
					LogicalOperation = reader.GetEnumValue<BusinessRuleLogicalOperation>();
					break;
				case ItemsPropertyName:
					Items = new List<BaseBusinessRuleCondition>();
					while (reader.ReadNextCollectionItem()) {
						reader.ReadInto();
						Items.Add(ReadWrappedValue<BaseBusinessRuleCondition>(reader));
						reader.ReadOut();
					}
					break;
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
			// Only a non-default operation appears in the output.
			writer.WriteValue(LogicalOperationPropertyName, LogicalOperation, BusinessRuleLogicalOperation.And);
			if (Items != null) {
				writer.WriteStartCollection(ItemsPropertyName);
				foreach (BaseBusinessRuleCondition item in Items) {
					writer.WriteStartObject();
					WriteWrappedValue<BaseBusinessRuleCondition>(writer, item);
					writer.WriteFinishObject();
				}
				writer.WriteFinishCollection();
			}
		}

		#endregion

	}

}
