namespace DorraVex.Core.BusinessRules.Meta.Concrete.Conditions
{
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Conditions;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Expressions;

	/// <summary>
	/// Условие сравнения
	/// </summary>
	internal class ComparisonBusinessRuleCondition :
				BaseBusinessRuleCondition,
				IComparisonBusinessRuleCondition<BaseBusinessRuleExpression>
	{

		#region Constants: Private

		/// <summary>
		/// These keys are the serialized names. Each expression is nested inside its own object.
		/// </summary>
		private const string ComparisonTypePropertyName = "ComparisonType";
		private const string LeftExpressionPropertyName = "LeftExpression";
		private const string RightExpressionPropertyName = "RightExpression";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected ComparisonBusinessRuleCondition(ComparisonBusinessRuleCondition source)
			: base(source) {
			// Both expressions are deep-cloned, so a null expression on the source throws here.
			LeftExpression = source.LeftExpression.Clone() as BaseBusinessRuleExpression;
			ComparisonType = source.ComparisonType;
			RightExpression = source.RightExpression.Clone() as BaseBusinessRuleExpression;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public ComparisonBusinessRuleCondition() {
			// Equal is the default because the writer omits Equal and the reader keeps this value
			// when the key is missing.
			ComparisonType = BusinessRuleComparisonType.Equal;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Левое выражение при сравнении значений
		/// </summary>
		public BaseBusinessRuleExpression LeftExpression { get; set; }

		/// <summary>
		/// Тип сравнения
		/// </summary>
		public BusinessRuleComparisonType ComparisonType { get; set; }

		/// <summary>
		/// Правое выражение при сравнении значений
		/// </summary>
		public BaseBusinessRuleExpression RightExpression { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ComparisonTypePropertyName:
					ComparisonType = reader.GetEnumValue<BusinessRuleComparisonType>();
					break;
				case LeftExpressionPropertyName:
					reader.ReadInto();
					// Each expression is stored wrapped, which lets the concrete expression type
					// be restored. The enter and leave calls around it must stay balanced.
					LeftExpression = ReadWrappedValue<BaseBusinessRuleExpression>(reader);
					reader.ReadOut();
					break;
				case RightExpressionPropertyName:
					reader.ReadInto();
					RightExpression = ReadWrappedValue<BaseBusinessRuleExpression>(reader);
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
			return new ComparisonBusinessRuleCondition(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The left expression is written before the right one. Reading is keyed by name, so
			// order only matters to the layout of the output.
			writer.WriteValue(ComparisonTypePropertyName, ComparisonType, BusinessRuleComparisonType.Equal);
			writer.WriteStartObject(LeftExpressionPropertyName);
			WriteWrappedValue<BaseBusinessRuleExpression>(writer, LeftExpression);
			writer.WriteFinishObject();
			writer.WriteStartObject(RightExpressionPropertyName);
			WriteWrappedValue<BaseBusinessRuleExpression>(writer, RightExpression);
			writer.WriteFinishObject();
		}

		#endregion

	}

}
