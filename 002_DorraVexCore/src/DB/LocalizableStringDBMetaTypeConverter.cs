/*
 * Converts LocalizableString values to text and back, so a meta property can be stored as a
 * string. Writing keeps only the string's Value, and reading wraps stored text in a new
 * LocalizableString; every other type or value goes to the base TypeConverter.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using DorraVex.Common;

	#region Class: LocalizableStringDBMetaTypeConverter

	/// <summary>
	/// Converts localizable strings to and from their stored meta property form: the value of the current culture.
	/// </summary>
	public class LocalizableStringDBMetaTypeConverter : TypeConverter
	{

		#region Methods: Public

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
				Type destinationType) {
			if (destinationType == typeof(string) && value is LocalizableString localizableString) {
				// Reading this text back through ConvertFrom gives a LocalizableString built from
				// this one value alone.
				return localizableString.Value;
			}
			// A value that is not a LocalizableString, null included, reaches here even when the
			// target is string.
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string text) {
				// An empty string is wrapped like any other; null is not a string, so it goes to
				// the base method.
				return new LocalizableString(text);
			}
			return base.ConvertFrom(context, culture, value);
		}

		#endregion

	}

	#endregion

}
