namespace DorraVex.Common
{
	using System;
	using System.Globalization;

	#region Class: DataTypeUtilities

	/// <summary>
	/// Methods that convert values between data types.
	/// </summary>
	public static class DataTypeUtilities
	{

		#region Methods: Private

		private static object ConvertFromString(string value, Type type) {
			if (value.Length == 0 && type != typeof(string)) {
				return ReflectionUtilities.GetDefValue(type);
			}
			if (type == typeof(Guid)) {
				return Guid.Parse(value);
			}
			if (type == typeof(TimeSpan)) {
				return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
			}
			if (type == typeof(DateTime)) {
				return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (type == typeof(bool)) {
				if (value == "1") {
					return true;
				}
				if (value == "0") {
					return false;
				}
				return bool.Parse(value);
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Whether the value is null or <see cref="DBNull"/>.
		/// </summary>
		public static bool GetIsNullOrDBNullValue(object value) {
			return value == null || value is DBNull;
		}

		/// <summary>
		/// Whether the value is null, <see cref="DBNull"/>, an empty string or an empty identifier.
		/// </summary>
		public static bool ValueIsNullOrEmpty(this object value) {
			switch (value) {
				case null:
				case DBNull _:
					return true;
				case string stringValue:
					return stringValue.Length == 0;
				case Guid guidValue:
					return guidValue == Guid.Empty;
				default:
					return false;
			}
		}

		/// <summary>
		/// Converts the value to type <typeparamref name="T"/>. Null and <see cref="DBNull"/> give the default
		/// value of the type.
		/// </summary>
		public static T ValueAsType<T>(this object value) {
			object result = ValueAsType(value, typeof(T));
			return result == null ? default(T) : (T)result;
		}

		/// <summary>
		/// Converts the value to the type. Null and <see cref="DBNull"/> give the default value of the type.
		/// </summary>
		public static object ValueAsType(object value, Type type) {
			ValidateUtilities.CheckArgumentNull(type, "type");
			if (GetIsNullOrDBNullValue(value)) {
				return ReflectionUtilities.GetDefValue(type);
			}
			if (type.IsInstanceOfType(value)) {
				return value;
			}
			Type underlyingType = Nullable.GetUnderlyingType(type) ?? type;
			if (underlyingType == typeof(object)) {
				return value;
			}
			if (underlyingType == typeof(string)) {
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			if (underlyingType.IsEnum) {
				if (value is string enumName) {
					return Enum.Parse(underlyingType, enumName, true);
				}
				return Enum.ToObject(underlyingType,
					Convert.ChangeType(value, Enum.GetUnderlyingType(underlyingType), CultureInfo.InvariantCulture));
			}
			if (value is string stringValue) {
				return ConvertFromString(stringValue, underlyingType);
			}
			if (underlyingType == typeof(Guid) && value is byte[] bytes) {
				return new Guid(bytes);
			}
			return Convert.ChangeType(value, underlyingType, CultureInfo.InvariantCulture);
		}

		#endregion

	}

	#endregion

}
