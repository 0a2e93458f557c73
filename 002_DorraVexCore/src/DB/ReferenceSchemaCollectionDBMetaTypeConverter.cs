namespace DorraVex.Core.DB
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using DorraVex.Core.Entities;

	#region Class: ReferenceSchemaCollectionDBMetaTypeConverter

	/// <summary>
	/// Converts the reference schemas of a column to their stored meta property form: the unique identifiers joined by commas.
	/// </summary>
	public class ReferenceSchemaCollectionDBMetaTypeConverter : TypeConverter
	{

		#region Methods: Public

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
				Type destinationType) {
			if (destinationType == typeof(string) && value is EntitySchemaColumnReferenceSchemaCollection referenceSchemas) {
				return string.Join(",", referenceSchemas.Select(schema => schema.UId.ToString()));
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion

	}

	#endregion

}
