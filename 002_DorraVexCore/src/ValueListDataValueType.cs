namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Тип данных "Перечисление".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class ValueListDataValueType : IntegerDataValueType
	{
	#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="ValueListDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public ValueListDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{190EB54A-5B4C-4A2A-8DDA-8D0558CDA835}");
			Name = "ValueList";
			Caption.SetResourceInfo("DorraVex.Core", "ValueListDataValueType.Caption");
		}

	#endregion

		#region Methods: Protected

		/// <summary>
		/// Метод, созающий объект редактора типа данных.
		/// </summary>
		/// <returns>Экземпляр класса<see cref="DataValueTypeEditor"/>.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// The editor is a combo box filled from the column's value list.
			return new DataValueTypeEditor("ComboBoxEdit", "combo");
		}

		#endregion
		
	#region Methods: Public
		/// <summary>
		/// Возвращает строку, которая должна отображаться для указанного значения колонки.
		/// </summary>
		/// <param name="column">Колонка объекта.</param>
		/// <param name="value">Значение колонки.</param>
		/// <returns>Строка, которая должна отображаться для указанного значения колонки.</returns>
		public override string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			// The caption of the first item whose integer value matches is shown. With no value
			// list, or no match, the raw number is shown as text.
			if (value != null) {
				ValueListSchema valueListSchema = column.ReferenceValueListSchema;
				if (valueListSchema != null) {
					foreach (ValueListSchemaItem valueListItem in valueListSchema.Items) {
						// The value must be a boxed int, so any other numeric type throws here.
						if (valueListItem.Value == (int)value) {
							return valueListItem.Caption;
						}
					}
				}
			}
			return value == null ? string.Empty : value.ToString();
		}
		#endregion

	}
}
