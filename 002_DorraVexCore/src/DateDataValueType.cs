namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Тип данных "Дата".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class DateDataValueType : DateTimeDataValueType {

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="DateDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public DateDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DorraVex.Core.DataValueType.DateDataValueTypeUId;
			Name = "Date";
			Caption.SetResourceInfo("DorraVex.Core", "DateDataValueType.Caption");
			// Setting Kind makes the inherited editor and display logic work in date-only mode.
			Kind = DateTimeValueKind.Date;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.DATE";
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
		/// Возвращает строку, которая должна отображаться для указанного значения колонки.
		/// </summary>
		/// <param name="column">Колонка объекта.</param>
		/// <param name="value">Значение колонки.</param>
		/// <returns>Строка, которая должна отображаться для указанного значения колонки.</returns>
		public override string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			// Only the date part is shown, no matter what time the value carries.
			return value != null ? ((DateTime)value).ToShortDateString() : string.Empty;
		}

		/// <summary>
		/// Метод преобразования типизированного значения в тип, подходящий для записи в БД.
		/// </summary>
		/// <param name="userConnection">Модель подключения.</param>
		/// <param name="value">Значение, которое нужно преобразовать.</param>
		public override object GetValueForSave(UserConnection userConnection, object value) {
			// The save path drops the time and skips the base class's time-zone conversion, so a
			// date saved at 23:30 keeps its calendar day. For example, 2020-05-01 23:30 is stored
			// as 2020-05-01.
			if (DataTypeUtilities.ValueIsNullOrEmpty(value)) {
				return DBNull.Value;
			}
			return ((DateTime)value).Date;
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

			if (!DataTypeUtilities.ValueIsNullOrEmpty(value)) {
				var dateTime = (DateTime)value;

				// No timezone conversion for date, just remove time part
				if (dateTime.Kind != DateTimeKind.Local) {
					// For dates there is no time-zone shift, which the UTC conversion in the base
					// class would otherwise do and could move the day. Rebuilding from year, month
					// and day also resets the kind to Unspecified.
					return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
				}
				return dateTime.Date;
			}
			return value;
		}

		/// <summary>
		/// Возвращает строку, которая должна отображаться для указанного значения объекта.
		/// </summary>
		/// <param name="value">Значение объекта.</param>
		/// <returns>Строка, которая должна отображаться для указанного значения объекта.</returns>
		public override string GetDisplayValue(object value) {
			// A non-DateTime value other than null throws here.
			return value != null ? ((DateTime)value).ToShortDateString() : string.Empty;
			}
		
		#endregion
		
	}

}
