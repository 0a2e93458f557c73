namespace DorraVex.Core
{

	using System;
	using System.Collections.Generic;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	#region Class DateTimeDataValueType
	/// <summary>
	/// Тип данных "Дата и время".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	[IsBaseDBType]
	public class DateTimeDataValueType : DBDataValueType {

	#region Constructors: Public

		/// <summary>
		/// Создает экземпляр  класса <see cref="DateTimeDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public DateTimeDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = DorraVex.Core.DataValueType.DateTimeDataValueTypeUId;
			Name = DateTimeTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "DateTimeDataValueType.Caption");
			ValueType = typeof(DateTime);
		}

	#endregion

	#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.DATE_TIME";
			}
		}

		public override bool UseConvertForXml {
			get {
				return true;
			}
		}

		/// <summary>
		/// Признак типа данных - "Дата и время".
		/// </summary>
		public override bool IsDateTime {
			get {
				return true;
			}
		}

		/// <summary>
		/// Вид значения объекта типа "Дата И время".
		/// </summary>
		public DateTimeValueKind Kind {
			get;
			set;
		}

		/// <summary>
		/// Максимальное возможное значение.
		/// </summary>
		public DateTime MaxValue {
			get;
			set;
		}

		/// <summary>
		/// Минимальное возможное значение.
		/// </summary>
		public DateTime MinValue {
			get;
			set;
		}

		/// <summary>
		/// Флаг, что значение не может быть меньше минимального или больше максимального.
		/// </summary>
		public bool UseValueBounds {
			get;
			set;
		}

	#endregion

	#region Methods: Protected

		/// <summary>
		/// Создает объект редактора типа данных.
		/// </summary>
		/// <returns>Тип данных колонки.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// The editor gets a "kind" property only for the three known kinds. For any other Kind
			// value the dictionary stays empty.
			Dictionary<string, object> editorProperties = new Dictionary<string, object>();
			switch (Kind) {
				case DateTimeValueKind.DateTime:
					editorProperties.Add("kind", "datetime");
					break;
				case DateTimeValueKind.Date:
					editorProperties.Add("kind", "date");
					break;
				case DateTimeValueKind.Time:
					editorProperties.Add("kind", "time");
					break;
			}
			return new DataValueTypeEditor("DateTimeEdit", "datetimeedit", editorProperties);
		}

		protected override void InitializeDBData(DBEngine dbEngine) {
			dbEngine.InitializeDataValueDbData(this);
		}
		

		/// <summary>
		/// The Z suffix is only literal text. Formatting a DateTime does not convert it to UTC by
		/// itself.
		/// </summary>
		internal const string UtcDateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffZ";
		
		internal const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";

		/// <summary>
		/// Serializes object to string
		/// </summary>
		/// <param name="value">Object to be serialized.</param>
		/// <param name="dateTimeFormat">Serialization format for DateTime objects.</param>
		/// <param name="timeZoneInfo">Time Zone Info</param>
		/// <returns>Serialized string.</returns>
		internal static string Serialize(object value, string dateTimeFormat, TimeZoneInfo timeZoneInfo) {
			// A null value gives an empty string rather than a formatted date.
			if (value == null) {
				return string.Empty;
			}
			var dateTime = DataTypeUtilities.ValueAsType<DateTime>(value);
			// A local time inside a spring-forward gap cannot be converted, so ConvertTimeToUtc
			// would throw. Moving it one hour forward makes it valid, for example a nonexistent
			// 02:30 becomes 03:30.
			if (timeZoneInfo.IsInvalidTime(dateTime)) {
				dateTime = dateTime.AddHours(1);
			}
			// The value is taken to be in the given zone and is always written out as UTC.
			dateTime = TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZoneInfo); 
			return dateTime.ToString(dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Serializes object to string.
		/// </summary>
		/// <param name="value">Object to be serialized.</param>
		/// <param name="dateTimeValueType">Type of DateTime object.</param>
		/// <param name="timeZoneInfo">User time zone.</param>
		/// <returns>Serialized string.</returns>
		[Obsolete("7.12.0 | Use Serialize(object, TimeZoneInfo) instead")]
		public static string Serialize(object value, DateTimeValueKind dateTimeValueType, TimeZoneInfo timeZoneInfo) {
			// The kind argument is ignored. Every kind is serialized with the same format.
			return Serialize(value, DateTimeFormat, timeZoneInfo);
		}

		/// <summary>
		/// Serializes object to string.
		/// </summary>
		/// <param name="value">Object to be serialized.</param>
		/// <param name="timeZoneInfo">User time zone.</param>
		/// <returns>Serialized string.</returns>
		public static string Serialize(object value, TimeZoneInfo timeZoneInfo) {
			return Serialize(value, DateTimeFormat, timeZoneInfo);
		}

		/// <summary>
		/// Метод, вызываемый открывающим кодом классов-наследников
		/// для построения SQL-текста условий сравнения.
		/// </summary>
		/// <param name="sb">Строка, в которую добавляется SQL-текст.</param>
		/// <param name="dbEngine">Движок, который надо использовать для построения SQL-текста.</param>
		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildDateTimeDataValueTypeSqlText(sb, this);
		}
		
		/// <summary>
		/// Проверяет корректность значения.
		/// </summary>
		/// <param name="columnValue">Значение колонки, которое нужно проверить.</param>
		/// <param name="validationMessages">Коллекция ошибок, возникших при валидации.</param>
		public override bool Validate(EntityColumnValue columnValue, EntityValidationMessageCollection validationMessages) {
			// When bounds are off, every value passes, including values outside MinValue and
			// MaxValue.
			if (!UseValueBounds) {
				return true;
			}

			// When bounds are on, the value must be a boxed DateTime. A null value here throws
			// instead of failing validation.
			var columnDateValue = (DateTime)columnValue.Value;

			// Only the first broken bound adds a message. A value below MinValue is never also
			// checked against MaxValue.
			if (columnDateValue < MinValue) {
				var messageText = string.Format(new LocalizableString("DorraVex.Core", "Common.Exception.DataValueTypeValueMustBeGreater"), columnValue.Column.Name, MinValue);
				validationMessages.Add(new EntityValidationMessage() { Column = columnValue.Column, Text = messageText });
				return false;
			}
			if (columnDateValue > MaxValue) {
				var messageText = string.Format(new LocalizableString("DorraVex.Core", "Common.Exception.DataValueTypeValueMustBeLess"), columnValue.Column.Name, MaxValue);
				validationMessages.Add(new EntityValidationMessage() { Column = columnValue.Column, Text = messageText });
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Метод преобразования типизированного значения в тип, подходящий для записи в БД.
		/// </summary>
		/// <param name="userConnection">Модель подключения.</param>
		/// <param name="value">Значение, которое нужно преобразовать.</param>
		public override object GetValueForSave(UserConnection userConnection, object value) {
			// An empty value is stored as DBNull, not as a default date.
			if (DataTypeUtilities.ValueIsNullOrEmpty(value)) {
				return DBNull.Value;
			}
			// Only the full date-and-time kind is shifted to UTC. Date and time kinds are passed
			// through unchanged.
			if (Kind == DateTimeValueKind.DateTime) {
				var  dateTimeUtc = (DateTime)value;
				// A value already marked UTC is stored as it is, to avoid shifting it twice.
				if (dateTimeUtc.Kind == DateTimeKind.Utc) {
					return dateTimeUtc;
				}
				var currentUserTimezone = userConnection.CurrentUser.TimeZone;
				// The ticks are kept but the kind is dropped, so ConvertTimeToUtc reads the value
				// as the user's time zone and does not reject a mismatched Local kind.
				dateTimeUtc = new DateTime(dateTimeUtc.Ticks); // Remove datetime kind
				if (currentUserTimezone.IsInvalidTime(dateTimeUtc)) {
					dateTimeUtc = dateTimeUtc.AddHours(1);
				}
				return TimeZoneInfo.ConvertTimeToUtc(dateTimeUtc, currentUserTimezone);
			}
			return value;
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

			// Only the full date-and-time kind is shifted, mirroring GetValueForSave. Date and time
			// kinds are returned as stored.
			if (Kind == DateTimeValueKind.DateTime && !DataTypeUtilities.ValueIsNullOrEmpty(value)) {
				var dateTime = (DateTime)value;

				// Values not marked Local are taken as UTC from storage and moved into the user's
				// zone. Values marked Local are returned unchanged.
				if (dateTime.Kind != DateTimeKind.Local) {
					var currentUserTimezone = userConnection.CurrentUser.TimeZone;
					return TimeZoneInfo.ConvertTimeFromUtc(dateTime, currentUserTimezone);
				}
			}
			return value;
		}
		
		/// <summary>
		/// Возвращает строку, которая должна отображаться для указанного значения колонки.
		/// </summary>
		/// <param name="column">Колонка объекта.</param>
		/// <param name="value">Значение колонки.</param>
		/// <returns>Строка, которая должна отображаться для указанного значения колонки.</returns>
		public override string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			if (value == null) {
				return string.Empty;
			}
			// A TimeSpan is turned into a DateTime on day one, so time-only values can use the
			// same formatting.
			DateTime dateTime = (value is TimeSpan) ? new DateTime(((TimeSpan)value).Ticks) : (DateTime)value;
			switch (Kind) {
			case DateTimeValueKind.Date:
				return dateTime.ToShortDateString();
			case DateTimeValueKind.DateTime:
				return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
			case DateTimeValueKind.Time:
				return dateTime.ToShortTimeString();
			default:
				// An unknown Kind shows nothing rather than throwing.
				return string.Empty;
			}
		}

		#endregion
		
	}
	#endregion
}
