namespace DorraVex.Core.Entities
{
	#region Imports

	using System;
	using System.Data;
	using System.Linq;
	using System.Globalization;
	using DorraVex.Common;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	#endregion
	
	/// <summary>
	/// Представляет значение для заданного столбца сущности.
	/// </summary>
	[DebuggerDisplay("Name={Name};Value={Value};IsVirtual={IsVirtual}")]
	public class EntityColumnValue : ICloneable
	{
		#region Constructors: Internal

		internal EntityColumnValue(EntityColumnValue source, bool copyValues) {
			CopyValues(source, copyValues);
		}

		#endregion

		#region Constructors: Public
		
		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityColumnValue"/>.
		/// </summary>
		/// <param name="userConnection">Подключение к приложению.</param>
		public EntityColumnValue(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		/// <summary>
		/// Инициализация экземпляра класса <see cref="EntityColumnValue"/>.
		/// </summary>
		/// <param name="source">Исходный экземпляр значения заданного столбца сущности.</param>
		public EntityColumnValue(EntityColumnValue source) {
			// Column is still null in this constructor because CopyValues has not yet assigned it.
			// The source column therefore decides whether values are copied.
			bool copyValues = source.Column?.IsValueCloneable ?? true;
			CopyValues(source, copyValues);
		}
		
		#endregion

		#region Properties: Internal

		private bool _isIsLocalizableColumnValueInitialized = false;
		private bool _isLocalizableColumnValue;

		internal bool IsLocalizableColumnValue {
			get {
				if (_isIsLocalizableColumnValueInitialized) {
					return _isLocalizableColumnValue;
				}
				// The flag is computed once and cached. Setting Value resets the cache, but
				// changing Column or LocalizableValue does not, so a cached result can become
				// stale.
				_isLocalizableColumnValue = Column != null && Column.IsLocalizable && LocalizableValue != null;
				_isIsLocalizableColumnValueInitialized = true;
				return _isLocalizableColumnValue;
			}
		}

		internal LocalizableString LocalizableValue { get; set; }
		
		#endregion

		#region Properties: Public
		
		/// <summary>
		/// Подключение к БД.
		/// </summary>
		public UserConnection UserConnection { get; set; }
		
		/// <summary>
		/// Столбец схемы.
		/// </summary>
		public EntitySchemaColumn Column { get; set; }
		
		/// <summary>
		/// Имя столбца.
		/// </summary>
		public string Name { get; set; }
		
		private bool _isVirtual;
		
		/// <summary>
		/// Признак является ли столбец виртуальным.
		/// </summary>
		public bool IsVirtual {
			get {
				return _isVirtual;
			}
			set {
				_isVirtual = value;
			}
		}

		private object _value;

		/// <summary>
		/// Значение столбца.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
			Justification = "Соответствует спецификации")]
		public object Value {
			get {
				// Reading an unloaded value throws rather than returning null, so null stays
				// distinct from "not loaded". Check IsLoaded first.
				if (!IsLoaded) {
					throw new InvalidObjectStateException(
						(string)new LocalizableString("DorraVex.Core",
							"EntityColumnValue.Exception.NotLoadedColumnValue"), Name);
				}
				return _value;
			}
			set {
				_value = value;
				IsChanged = true;
				// Assigning through Value marks the column as both loaded and changed. Loaders
				// that must not mark a change write to _value directly.
				_isLoaded = true;
				_isIsLocalizableColumnValueInitialized = false;
			}
		}
		
		private byte[] _streamBytes;
		
		/// <summary>
		/// Значение двоичного столбца в виде массива байт.
		/// </summary>
		public byte[] StreamBytes {
			get {
				return _streamBytes;
			}
			internal set {
				_streamBytes = value;
				IsChanged = true;
				_isLoaded = true;
			}
		}
		
		/// <summary>
		/// Старое значение столбца.
		/// </summary>
		/// <remarks>Заполняется после чтения значений.</remarks>
		public object OldValue { get; set; }
		
		private bool _isLoaded;
		
		/// <summary>
		/// Признак загрузки значения столбца.
		/// </summary>
		/// <remarks>
		/// Если <see cref="Name"/> виртуальный и <see cref="Column"/> равен
		/// <see langword="null"/>, то значение возвращается всегда равно
		/// <see langword="true"/>.
		/// </remarks>
		public bool IsLoaded {
			get {
				// A virtual value with no schema column always counts as loaded, so its Value can
				// be read before anything is assigned.
				return _isLoaded || (_isVirtual && Column == null);
			}
			set {
				_isLoaded = value;
			}
		}
		
		/// <summary>
		/// Признак изменения значения столбца.
		/// </summary>
		public bool IsChanged { get; set; }
		
		#endregion
		
		#region Methods: Private
		
		private void CopyValues(EntityColumnValue source, bool copyValues) {
			UserConnection = source.UserConnection;
			Column = source.Column;
			Name = source.Name;
			IsVirtual = source.IsVirtual;
			// The default is applied first. When values are not copied, or the source is not
			// loaded, the default remains as the current value.
			if (Column != null && Column.HasDefValue) {
				SetDefValue();
			}
			if (!copyValues) {
				return;
			}
			if (source.IsLoaded) {
				IsChanged = true;
				// Value is assigned through the setter, which marks the column changed. IsChanged
				// is then already true for the copy.
				Value = source.Value;
				OldValue = source.OldValue;
				if (source.StreamBytes != null) {
					_streamBytes = source.StreamBytes;
				}
			}
			// IsLoaded is set last, so an unloaded source leaves the copy unloaded even after the
			// default was assigned by the Value setter.
			IsLoaded = source.IsLoaded;
		}

		#endregion
		
		#region Methods: Internal
		
		/// <summary>
		/// Устанавливает значение по умолчанию.
		/// </summary>
		internal void SetDefValue() {
			if (Column == null) {
				Value = null;
				return;
			}
			if (Column.HasDefValue) {
				Column.DefValue.SystemUserConnection = UserConnection;
				// A lookup column's display slot holds the default's display text, while the id
				// slot holds the raw default.
				if (Column.IsLookupType && !Column.ColumnValueName.Equals(Name)) {
					if (GlobalAppSettings.EnableColumnDefValueUserConnectionRaceConditionFix) {
						Value = Column.DefValue.GetDisplayValue(UserConnection);
					} else {
						Value = Column.DefValue.GetDisplayValue();
					}
				} else {
					Value = Column.DefValue.Value;
				}
			} else {
				Value = Column.DataValueType.DefValue;
			}
		}
		
		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Загружает значение столбца из указанного экземпляра класса <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="dataReader">Экземпляра класса, предоставляющего для чтения данные о
		/// значении столбца сущности.</param>
		/// <param name="fieldIndex">Индекс столбца, значение которого необходимо загрузить.</param>
		/// <param name="packageSize">Размер пакета.</param>
		public void LoadValue(IDataReader dataReader, int fieldIndex, int packageSize) {
			// A DBNull field is loaded as null bytes rather than left unloaded. packageSize is not
			// used.
			if (dataReader.IsDBNull(fieldIndex)) {
				_streamBytes = null;
				IsChanged = false;
				_isLoaded = true;
				return;
			}
			// A non-binary field value becomes null because of the "as byte[]" cast, but the
			// column is still marked as loaded.
			_streamBytes = dataReader.GetValue(fieldIndex) as byte[];
			IsChanged = false;
			_isLoaded = true;
		}

		/// <summary>
		/// Загружает значение столбца из указанного объекта.
		/// </summary>
		/// <param name="value">Объект со значением столбца сущности.</param>
		public void LoadValue(object value) {
			if (Column == null) {
				_value = value;
			} else {
				if (Column.DataValueType.IsBinary) {
					_streamBytes = Column.DataValueType.GetValueForLoad(UserConnection, value) as byte[];
				} else {
					_value = (Column.IsLookupType && Name == Column.DisplayColumnValueName)
						? Column.DataValueType.GetDisplayValueForLoad(UserConnection, value)
						: Column.DataValueType.GetValueForLoad(UserConnection, value);
				}
				// For enum columns the loaded value is treated as an index into the enum's value
				// list. For example, 2 selects the third declared member, not the member whose
				// value is 2.
				if (Column.DataValueType.ValueType == typeof(Enum)) {
					_value = Enum.GetValues(Column.ReferenceEnumType).GetValue((int)_value) as Enum;
				}
			}
			// A load sets the baseline, so OldValue equals the loaded value and nothing counts as
			// changed.
			OldValue = _value;
			IsChanged = false;
			_isLoaded = true;
		}
		
		/// <summary>
		/// Сбрасывает значение столбца, назначая текущему значению старое.
		/// </summary>
		public void ResetValue() {
			// This restores the last loaded or accepted value without clearing IsLoaded. Stream
			// bytes are not reverted.
			_value = OldValue;
			IsChanged = false;
		}
		
		/// <summary>
		/// Сбрасывает старое значение столбца, назначая старому значению текущее.
		/// </summary>
		public void ResetOldValue() {
			OldValue = _value;
			IsChanged = false;
		}

		/// <summary>
		/// Сбрасывает значение столбца.
		/// </summary>
		public void ClearValue() {
			_value = null;
			_streamBytes = null;
			OldValue = null;
			IsChanged = false;
			IsLoaded = false;
		}
		
		/// <summary>
		/// Осуществляет проверку текущего столбца сущности в соответствии с его типом.
		/// </summary>
		/// <param name="validationMessages">Коллекция, хранящая сообщения о результатах проверки.</param>
		/// <returns>Признак того, прошла ли проверка. Если в ходе ее проведения были
		/// обнаружены ошибки, возвращается <see langword="False"/>.</returns>
		public bool Validate(EntityValidationMessageCollection validationMessages) {
			// Required columns that are not read-only fail when unloaded or empty. Type validation
			// is skipped after this failure.
			if (Column.RequirementType != EntitySchemaColumnRequirementType.None && !Column.IsDBReadOnly) {
				if (!IsLoaded || DataTypeUtilities.ValueIsNullOrEmpty(Value)) {
					string message = string.Format(CultureInfo.CurrentCulture,
						(string)new LocalizableString("DorraVex.Core",
							"EntityColumnValue.Exception.FieldValueIsRequired"), Column.Name);
					validationMessages.Add(new EntityValidationMessage {Column = Column, Text = message});
					return false;
				}
			}
			// Unloaded optional columns pass without type checks.
			if (!IsLoaded) {
				return true;
			}
			return Column.DataValueType.Validate(this, validationMessages);
		}
		
		/// <summary>
		/// Создает и возвращает копию экземпляра класса <see cref="EntityColumnValue"/>.
		/// </summary>
		/// <returns>Копия экземпляра класса <see cref="EntityColumnValue"/>.</returns>
		public object Clone() {
			return new EntityColumnValue(this);
		}

		/// <summary>
		/// Проверяет совпадает ли значение экземпляра со значением column-value.
		/// </summary>
		/// <returns><see langword="True"/> - если значение одного экземпляра равно значению второго. <see langword="False"/>
		/// – если не равно.</returns>
		public bool IsValueEquals(object value) {
			// An unloaded column never equals anything, not even null.
			return IsLoaded && Equals(Value, value);
		}

		/// <summary>
		/// Проверяет совпадает ли собственное значение колонки с переданным значением.
		/// </summary>
		/// <param name="value">Потоковое значение колонки</param>
		public bool IsStreamBytesEquals(byte[] value) {
			if (IsLoaded) {
				// Two null byte arrays are equal only when the column is loaded.
				if (StreamBytes == null && value == null) {
					return true;
				}
				if (StreamBytes != null && value != null) {
					return StreamBytes.SequenceEqual(value);
				}
			}
			return false;
		}

		#endregion
	}
}
