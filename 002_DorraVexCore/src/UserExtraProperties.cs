namespace DorraVex.Core
{
	using System;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// Represent user property object.
	/// </summary>
	public class UserProperty : ExtraProperty
	{
		#region Constructor: Public

		public UserProperty(string name, Type type) : base(name, type) { }

		#endregion

		#region Fields: Private

		private object _nullValue;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Value that means "unset": setting the property to it resets it to null.
		/// </summary>
		public object NullValue {
			get => _nullValue;
			internal set {
				if (_nullValue == value) {
					return;
				}
				// A value of a different type is converted to the property type so that later
				// string comparisons match.
				if (value != null && value.GetType() != Type) {
					_nullValue = System.ComponentModel.TypeDescriptor.GetConverter(Type).ConvertFrom(value);
				} else {
					_nullValue = value;
				}
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Update property value.
		/// </summary>
		/// <param name="newValue">Value to assign to user property.</param>
		/// <param name="wasReset">Flag to indicate that user property value was resetted.</param>
		/// <returns>Flag to indicate whether value was updated.</returns>
		internal bool TrySetValue(string newValue, out bool wasReset) {
			wasReset = false;
			// Writing the null-value's string resets the property to null and sets wasReset.
			if (NullValue?.ToString() == newValue) {
				newValue = null;
				wasReset = true;
			}
			// Comparison is by string form, so equal text counts as unchanged even if the types
			// differ.
			bool isChanged = Value?.ToString() != newValue;
			if (isChanged) {
				Value = newValue;
			}
			return isChanged;
		}
		#endregion

	}

	/// <summary>
	/// Represent user property collection object.
	/// </summary>
	public class UserPropertyCollection : BaseExtraPropertyCollection<UserProperty>
	{

		#region Constructor: Public

		public UserPropertyCollection() : base() { }

		#endregion
	}

	/// <summary>
	/// Represent user property resolver object.
	/// </summary>
	public class UserPropertyResolver : BasePropertyResolver<UserProperty>
	{
		#region Methods: Protected

		protected override UserProperty CreateProperty(string name, Type propertyType) =>
			new UserProperty(name, propertyType);

		/// <summary>
		/// A null-value is applied only when the attribute declares one.
		/// </summary>
		protected override UserProperty CreateProperty(ExtraPropertyInfo info) {
			UserProperty result = CreateProperty(info.PropertyInfo.Name, info.PropertyInfo.PropertyType);
			result.PropertyInfo = info.PropertyInfo;
			if (info.MetaTypeAttribute.UserPropertyNullValue != null) {
				result.NullValue = info.MetaTypeAttribute.UserPropertyNullValue;
			}
			return result;
		}

		protected override bool CheckPropertyAttribute(MetaTypePropertyAttribute propertyAttribute) =>
			propertyAttribute.IsUserProperty;

		/// <summary>
		/// Non-public instance properties are included as well.
		/// </summary>
		protected override ExtraPropertyInfo[] GetProperties(Type sourceType) =>
			sourceType.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Select(s => new ExtraPropertyInfo(s)).ToArray();
		#endregion
	}
}
