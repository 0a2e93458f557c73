namespace DorraVex.Core.BusinessRules.Meta.Concrete.Actions
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Actions;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Expressions;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Действие заполнения
	/// </summary>
	internal class DefaultValueBusinessRuleAction:
		BaseBusinessRuleAction,
		IDefaultValueBusinessRuleAction<BaseBusinessRuleExpression>
	{

		#region Constants: Private

		private const string ColumnUIdPropertyName = "ColumnUId";
		private const string ValuePropertyName = "Value";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected DefaultValueBusinessRuleAction(DefaultValueBusinessRuleAction source)
			: base(source) {
			// Value is deep-cloned, so a null Value on the source throws.
			ColumnUId = source.ColumnUId;
			Value = source.Value.Clone() as BaseBusinessRuleExpression;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public DefaultValueBusinessRuleAction() {}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Колонка, в которую заполняется значение
		/// </summary>
		public Guid ColumnUId { get; set; }

		/// <summary>
		/// Колонка, в которую заполняется значение
		/// </summary>
		public EntitySchemaColumn Column {
			// Looked up in the entity schema on each access. It needs EntitySchema to be set, and
			// the result depends on how GetByUId handles an unknown identifier.
			get { return EntitySchema.Columns.GetByUId(ColumnUId); }
		}

		/// <summary>
		/// Заполняемое значение
		/// </summary>
		public BaseBusinessRuleExpression Value { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ColumnUIdPropertyName:
					ColumnUId = reader.GetGuidValue();
					break;
				case ValuePropertyName:
					reader.ReadInto();
					// The wrapped form keeps the concrete expression type of the value.
					Value = ReadWrappedValue<BaseBusinessRuleExpression>(reader);
					reader.ReadOut();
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
			return new DefaultValueBusinessRuleAction(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// ColumnUId is always written, even when it is Guid.Empty.
			writer.WriteValue(ColumnUIdPropertyName, ColumnUId);
			writer.WriteStartObject(ValuePropertyName);
			WriteWrappedValue<BaseBusinessRuleExpression>(writer, Value);
			writer.WriteFinishObject();
		}

		#endregion

	}
}
