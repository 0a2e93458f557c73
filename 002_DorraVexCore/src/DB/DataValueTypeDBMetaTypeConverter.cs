/*
 * Turns a DataValueType into its Name when a meta property is written as text, and turns such a
 * name back into a type object through the data value type manager of the user connection given at
 * construction. Other values and target types go to the base TypeConverter.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.ComponentModel;
	using System.Globalization;

	#region Class: DataValueTypeDBMetaTypeConverter

	/// <summary>
	/// Converts data value types to and from their stored meta property form: the data value type name.
	/// </summary>
	public class DataValueTypeDBMetaTypeConverter : TypeConverter
	{

		#region Fields: Private

		/// <summary>
		/// Source of DataValueTypeManager for name lookups. Only ConvertFrom reads it, so the
		/// string-to-type direction needs a connection and the type-to-string direction does not.
		/// </summary>
		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public DataValueTypeDBMetaTypeConverter(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
				Type destinationType) {
			if (destinationType == typeof(string) && value is DataValueType dataValueType) {
				return dataValueType.Name;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string text) {
				return _userConnection.DataValueTypeManager.GetInstanceByName(text);
			}
			return base.ConvertFrom(context, culture, value);
		}

		#endregion

	}

	#endregion

}
