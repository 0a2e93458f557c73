namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	#region Class: CompositeObject

	/// <summary>
	/// Объект из именованных значений, например запись коллекции параметра процесса.
	/// </summary>
	[Serializable]
	public class CompositeObject : Dictionary<string, object>, ICompositeObject, ISerializableObject
	{

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект.
		/// </summary>
		public CompositeObject() {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Values read back from data may come as text or as another number type, so they are
		/// converted to the requested type here.
		/// </summary>
		private static object ConvertValue(object value, Type type) {
			if (value == null || type == null || type.IsInstanceOfType(value)) {
				return value;
			}
			Type targetType = Nullable.GetUnderlyingType(type) ?? type;
			string text = value as string;
			if (targetType == typeof(Guid) && text != null) {
				return new Guid(text);
			}
			if (targetType == typeof(DateTime) && text != null) {
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (targetType.IsEnum) {
				return text != null ? Enum.Parse(targetType, text, true) : Enum.ToObject(targetType, value);
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType)) {
				return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
			}
			return value;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool TryGetValue(string key, Type type, out object value) {
			if (!base.TryGetValue(key, out object rawValue)) {
				value = null;
				return false;
			}
			value = ConvertValue(rawValue, type);
			return true;
		}

		/// <inheritdoc />
		public bool TryGetValue<T>(string key, out T value) {
			if (TryGetValue(key, typeof(T), out object rawValue) && (rawValue is T || rawValue == null)) {
				value = (T)rawValue;
				return true;
			}
			value = default(T);
			return false;
		}

		/// <summary>
		/// Записывает значения объекта.
		/// </summary>
		public virtual void Serialize(DataWriter dataWriter) {
			foreach (KeyValuePair<string, object> pair in this) {
				dataWriter.WriteSerializableObjectValue(pair.Key, pair.Value, null);
			}
		}

		/// <summary>
		/// Читает значения объекта до конца объекта.
		/// </summary>
		public virtual void Deserialize(DataReader dataReader) {
			for (string name = dataReader.CurrentName; !string.IsNullOrEmpty(name); name = dataReader.Read()) {
				this[name] = dataReader.GetSerializableObjectValue();
			}
		}

		#endregion

	}

	#endregion

}
