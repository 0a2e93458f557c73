namespace DorraVex.Common
{
	using System;
	using System.Globalization;
	using System.IO;
	using DorraVex.Common.Data;

	#region Class: DataReader

	/// <summary>
	/// Читает структурированные данные (метаданные) по именованным значениям, объектам и коллекциям.
	/// </summary>
	/// <remarks>
	/// The reader stands on one named value at a time. <see cref="Read"/> moves to the next value of the
	/// same object, <see cref="ReadInto"/> enters the current object or collection and
	/// <see cref="ReadOut"/> returns to the value that was entered. At the end of an object the current
	/// name is empty.
	/// </remarks>
	public abstract class DataReader : IDataReader
	{

		#region Properties: Public

		/// <summary>
		/// Имя текущего значения; пустое (null или пустая строка) в конце объекта.
		/// </summary>
		public abstract string CurrentName { get; }

		/// <summary>
		/// Текущее значение в том виде, в котором оно прочитано из источника.
		/// </summary>
		public abstract object CurrentValue { get; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
		}

		/// <summary>
		/// Converts a text read from the source to the value type.
		/// </summary>
		protected virtual object ConvertValue(object value, Type valueType) {
			Type type = Nullable.GetUnderlyingType(valueType) ?? valueType;
			if (value == null || value is DBNull) {
				return type.IsValueType && type == valueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsInstanceOfType(value)) {
				return value;
			}
			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			if (type == typeof(string)) {
				return text;
			}
			if (type == typeof(byte[])) {
				return Convert.FromBase64String(text ?? string.Empty);
			}
			if (typeof(Stream).IsAssignableFrom(type)) {
				return new MemoryStream(Convert.FromBase64String(text ?? string.Empty));
			}
			if (string.IsNullOrEmpty(text)) {
				return type.IsValueType && type == valueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(Guid)) {
				return new Guid(text);
			}
			if (type.IsEnum) {
				return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number)
					? Enum.ToObject(type, number)
					: Enum.Parse(type, text, true);
			}
			if (type == typeof(DateTime)) {
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (type == typeof(TimeSpan)) {
				return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			}
			if (type == typeof(LocalizableString)) {
				return new LocalizableString(text);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Переходит к следующему значению текущего объекта.
		/// </summary>
		/// <returns>Имя значения; пустое в конце объекта.</returns>
		public abstract string Read();

		/// <summary>
		/// Входит в текущий объект или коллекцию.
		/// </summary>
		/// <returns>Имя первого значения объекта.</returns>
		public abstract string ReadInto();

		/// <summary>
		/// Выходит из объекта или коллекции, в которую вошел <see cref="ReadInto"/>.
		/// </summary>
		/// <returns>Имя значения, в которое был выполнен вход.</returns>
		public abstract string ReadOut();

		/// <summary>
		/// Переходит к следующему элементу текущей коллекции.
		/// </summary>
		/// <returns><c>true</c>, если элемент есть.</returns>
		public virtual bool ReadNextCollectionItem() {
			return false;
		}

		/// <summary>
		/// Признак наличия значения.
		/// </summary>
		public virtual bool HasValue() {
			object value = CurrentValue;
			return value != null && !(value is DBNull);
		}

		/// <summary>
		/// Возвращает текущее значение как строку.
		/// </summary>
		public virtual string GetStringValue() {
			return (string)ConvertValue(CurrentValue, typeof(string));
		}

		/// <summary>
		/// Возвращает текущее значение как уникальный идентификатор.
		/// </summary>
		public virtual Guid GetGuidValue() {
			return (Guid)ConvertValue(CurrentValue, typeof(Guid));
		}

		/// <summary>
		/// Возвращает текущее значение как целое число.
		/// </summary>
		public virtual int GetIntValue() {
			return (int)ConvertValue(CurrentValue, typeof(int));
		}

		/// <summary>
		/// Возвращает текущее значение как число с плавающей точкой.
		/// </summary>
		public virtual double GetDoubleValue() {
			return (double)ConvertValue(CurrentValue, typeof(double));
		}

		/// <summary>
		/// Возвращает текущее значение как дату и время.
		/// </summary>
		public virtual DateTime GetDateTimeValue() {
			return (DateTime)ConvertValue(CurrentValue, typeof(DateTime));
		}

		/// <summary>
		/// Возвращает текущее значение как логическое значение.
		/// </summary>
		public virtual bool GetBoolValue() {
			return (bool)ConvertValue(CurrentValue, typeof(bool));
		}

		/// <summary>
		/// Возвращает текущее значение как значение перечисления.
		/// </summary>
		public virtual TEnum GetEnumValue<TEnum>() {
			return (TEnum)ConvertValue(CurrentValue, typeof(TEnum));
		}

		/// <summary>
		/// Возвращает текущее значение как локализуемую строку.
		/// </summary>
		public virtual LocalizableString GetLocalizableStringValue() {
			return new LocalizableString(GetStringValue());
		}

		/// <summary>
		/// Возвращает текущее значение заданного типа.
		/// </summary>
		public virtual object GetValue(Type valueType) {
			if (valueType == typeof(LocalizableString)) {
				return GetLocalizableStringValue();
			}
			if (typeof(ISerializableObject).IsAssignableFrom(valueType)) {
				return GetSerializableObjectValue();
			}
			return ConvertValue(CurrentValue, valueType);
		}

		/// <summary>
		/// Возвращает текущее значение заданного типа.
		/// </summary>
		public virtual TValue GetValue<TValue>() {
			return (TValue)GetValue(typeof(TValue));
		}

		/// <summary>
		/// Возвращает текущее значение, прочитанное конвертером.
		/// </summary>
		public virtual object GetValue(DataConverter converter) {
			return converter.ReadValue(this);
		}

		/// <summary>
		/// Возвращает сериализуемый объект, записанный <see cref="DataWriter.WriteSerializableObjectValue(string, object, object)"/>.
		/// </summary>
		public virtual object GetSerializableObjectValue() {
			return CurrentValue;
		}

		/// <summary>
		/// Возвращает сериализуемый объект заданного типа.
		/// </summary>
		public virtual T GetSerializableObjectValue<T>() {
			object value = GetSerializableObjectValue();
			return value is T typedValue ? typedValue : (T)ConvertValue(value, typeof(T));
		}

		/// <summary>
		/// Возвращает сериализуемый объект, записанный <see cref="DataWriter.WriteSerializableObjectValue(string, object, object)"/>.
		/// </summary>
		public object ReadSerializableObjectValue() {
			return GetSerializableObjectValue();
		}

		/// <summary>
		/// Закрывает источник данных.
		/// </summary>
		public virtual void Close() {
			Dispose(true);
		}

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

	}

	#endregion

}
