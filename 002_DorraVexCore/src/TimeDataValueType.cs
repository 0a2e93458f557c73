namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	/// <summary>
	/// Тип данных "Время".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class TimeDataValueType : DateTimeDataValueType {

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="TimeDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public TimeDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{04CC757B-8F06-482c-8A1A-0C0E171D2410}");
			Name = "Time";
			Caption.SetResourceInfo("DorraVex.Core", "TimeDataValueType.Caption");
			// Time kind makes the inherited editor show time only.
			Kind = DateTimeValueKind.Time;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.TIME";
			}
		}

		#endregion
		
		#region Methods: Protected

		protected override void InitializeDBData(DBEngine dbEngine) {
			dbEngine.InitializeDataValueDbData(this);
		}
		#endregion
		
		#region Methods: Public
		/// <summary>
		/// Метод преобразования типизированного значения в тип, подходящий для записи в БД.
		/// </summary>
		/// <param name="userConnection">Модель подключения.</param>
		/// <param name="value">Значение, которое нужно преобразовать.</param>
		public override object GetValueForSave(UserConnection userConnection, object value) {
			if (DataTypeUtilities.ValueIsNullOrEmpty(value)) {
				return DBNull.Value;
			}
			// A DateTime is cut down to its TimeOfDay, so the date part is never stored. For
			// example, 2020-05-01 14:30 is stored as 14:30:00.
			if (value is DateTime) {
				value = ((DateTime)value).TimeOfDay;
			}
			return userConnection.DBTypeConverter.ValueToDBValue(value);
		}

		/// <summary>
		/// Метод преобразования значения, полученного из БД в тип, подходящий для записи в объект значения данного типа.
		/// </summary>
		/// <param name="userConnection">Модель подключения.</param>
		/// <param name="value">Значение, которое нужно преобразовать.</param>
		public override object GetValueForLoad(UserConnection userConnection, object value) {
			if (DBNull.Value.Equals(value)) {
				return null;
			}
			// Non-null values are returned exactly as the provider gives them, with no time-zone
			// conversion.
			return value;
		}

		/// <summary>
		/// Возвращает строку, которая должна отображаться для указанного значения объекта.
		/// </summary>
		/// <param name="value">Значение объекта.</param>
		/// <returns>Строка, которая должна отображаться для указанного значения объекта.</returns>
		public override string GetDisplayValue(object value) {
			// A value must be a DateTime or null here. A TimeSpan throws.
			return value != null ? ((DateTime)value).ToShortTimeString() : string.Empty;
		}
		
		#endregion
		
	}

}
