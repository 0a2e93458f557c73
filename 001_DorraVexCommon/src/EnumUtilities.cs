namespace DorraVex.Common
{
	using System;

	#region Class: EnumUtilities

	/// <summary>
	/// Methods that work with enumerations.
	/// </summary>
	public static class EnumUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the caption of the value from the resource "&lt;EnumName&gt;.&lt;ValueName&gt;" of the
		/// resource manager named after the assembly of the enumeration; the name of the value when the
		/// resource has no caption.
		/// </summary>
		public static string ToLocalizedString(this Enum value) {
			ValidateUtilities.CheckArgumentNull(value, "value");
			Type enumType = value.GetType();
			string valueName = value.ToString();
			var caption = new LocalizableString(enumType.Assembly.GetName().Name, enumType.Name + "." + valueName);
			string captionValue = caption.Value;
			return string.IsNullOrEmpty(captionValue) ? valueName : captionValue;
		}

		#endregion

	}

	#endregion

}
