namespace DorraVex.Core.BusinessRules.Meta.Concrete.Expressions
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Expressions;

	/// <summary>
	/// Выражение-константа
	/// </summary>
	internal class ConstantBusinessRuleExpression: BaseBusinessRuleExpression, IConstantBusinessRuleExpression
	{

		#region Constants: Private

		private const string DataValueTypeUIdPropertyName = "DataValueTypeUId";
		private const string ValuePropertyName = "Value";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected ConstantBusinessRuleExpression(ConstantBusinessRuleExpression source)
			: base(source) {
			// DataValueTypeUId must be copied along with Value, because DataValueTypeUId decides
			// how Value is typed on read and write.
			DataValueTypeUId = source.DataValueTypeUId;
			Value = source.Value;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public ConstantBusinessRuleExpression() {}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Идентификатор типа значения
		/// </summary>
		public Guid DataValueTypeUId { get; set; }

		/// <summary>
		/// Тип значения
		/// </summary>
		public DataValueType DataValueType {
			// Resolved on each access through the entity schema, so EntitySchema must be set
			// before this is read.
			get { return EntitySchema.DataValueTypeManager.GetInstanceByUId(DataValueTypeUId); }
		}

		/// <summary>
		/// Значение
		/// </summary>
		public object Value { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case DataValueTypeUIdPropertyName:
					DataValueTypeUId = reader.GetGuidValue();
					break;
				case ValuePropertyName:
					// Depends on DataValueTypeUId already being read. If Value comes first, the
					// type lookup runs against whatever identifier is set at that moment.
					Value = reader.GetValue(DataValueType.ValueType);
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
			return new ConstantBusinessRuleExpression(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(DataValueTypeUIdPropertyName, DataValueTypeUId);
			// The value is written through its data value type, so DataValueTypeUId has to resolve
			// when writing as well.
			writer.WriteValue(ValuePropertyName, DataValueType.ValueType, Value);
		}

		#endregion

	}

}
