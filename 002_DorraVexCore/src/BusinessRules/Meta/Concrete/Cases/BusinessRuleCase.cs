namespace DorraVex.Core.BusinessRules.Meta.Concrete.Cases
{
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Cases;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Conditions;

	/// <summary>
	/// Вариант
	/// </summary>
	internal class BusinessRuleCase : BaseBusinessRuleElement,
		IBusinessRuleCase<BaseBusinessRuleCondition, BaseBusinessRuleExecutable>
	{

		#region Constants: Private

		/// <summary>
		/// Condition and Executable are each stored as a wrapped nested object.
		/// </summary>
		private const string ConditionPropertyName = "Condition";
		private const string ExecutablePropertyName = "Executable";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected BusinessRuleCase(BusinessRuleCase source) : base(source) {
			// Like the other element types, this copy gets its own copies of Condition and Executable,
			// so changes to one do not show in the other.
			Condition = source.Condition == null ? null : (BaseBusinessRuleCondition)source.Condition.Clone();
			Executable = source.Executable == null ? null : (BaseBusinessRuleExecutable)source.Executable.Clone();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public BusinessRuleCase() {}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Условие
		/// </summary>
		public BaseBusinessRuleCondition Condition { get; set; }

		/// <summary>
		/// Исполняемый объект
		/// </summary>
		public BaseBusinessRuleExecutable Executable { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ConditionPropertyName:
					reader.ReadInto();
					// The wrapper restores the concrete condition type. ReadInto and ReadOut must
					// bracket the call.
					Condition = ReadWrappedValue<BaseBusinessRuleCondition>(reader);
					reader.ReadOut();
					break;
				case ExecutablePropertyName:
					reader.ReadInto();
					Executable = ReadWrappedValue<BaseBusinessRuleExecutable>(reader);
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
			return new BusinessRuleCase(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Every case writes both objects, including when Condition or Executable is null.
			writer.WriteStartObject(ConditionPropertyName);
			WriteWrappedValue<BaseBusinessRuleCondition>(writer, Condition);
			writer.WriteFinishObject();
			writer.WriteStartObject(ExecutablePropertyName);
			WriteWrappedValue<BaseBusinessRuleExecutable>(writer, Executable);
			writer.WriteFinishObject();
		}

		#endregion

	}

}
