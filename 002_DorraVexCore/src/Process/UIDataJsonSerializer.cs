/*
 * Builds JSON object text by hand. Callers append properties one by one to a shared StringBuilder
 * with the AddProperty overloads, then call WrapData once to add the outer braces.
 * StringUtilities.AppendIfNotEmpty supplies the ", " separator between properties. Overloads that
 * receive a null or empty value write nothing, not even the key.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Globalization;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Common.Json;

	public static class UIDataJsonSerializer
	{
		public static string ColorToString(Color color)
		{
			// Names shorter than six characters are left-padded with zeros and then uppercased, so
			// "Red" becomes "000RED".
			return color.Name.PadLeft(6, '0').ToUpper(CultureInfo.CurrentCulture);
		}

		public static Point StringToPoint(string value)
		{
			// Commas become dots before splitting on ';'. So "10,6;20,4" parses to 10.6 and 20.4,
			// and Convert.ToInt32 rounds these to (11, 20).
			string[] item = value.Replace(',', '.').Split(';');
			var x = Convert.ToInt32(double.Parse(item[0], CultureInfo.InvariantCulture));
			var y = Convert.ToInt32(double.Parse(item[1], CultureInfo.InvariantCulture));
			return new Point(x, y);
		}

		public static void AddProperty(StringBuilder sb, string propertyName)
		{
			StringUtilities.AppendIfNotEmpty(sb, ", ");
			sb.Append("\"");
			sb.Append(propertyName);
			sb.Append("\": ");
		}

		public static void AddProperty(StringBuilder sb, string propertyName, Color propertyValue)
		{
			AddProperty(sb, propertyName);
			sb.Append(Json.Serialize(ColorToString(propertyValue)));
		}

		public static void AddProperty(StringBuilder sb, string propertyName, Collection<Point> propertyValue)
		{
			if (propertyValue == null) {
				return;
			}
			AddProperty(sb, propertyName);
			var propertyValueStr = new StringBuilder();
			foreach (Point item in propertyValue) {
				StringUtilities.AppendIfNotEmpty(propertyValueStr, ",");
				propertyValueStr.Append(Json.Serialize(item));
			}
			propertyValueStr.Insert(0, "[");
			propertyValueStr.Append("]");
			// The array text is serialized again as a JSON string, so the property value is a
			// quoted string rather than a nested array.
			sb.Append(Json.Serialize(propertyValueStr.ToString()));
		}

		public static void AddProperty(StringBuilder sb, string propertyName, LocalizableString propertyValue)
		{
			if (LocalizableString.IsNullOrEmpty(propertyValue)) {
				return;
			}
			AddProperty(sb, propertyName);
			sb.Append(Json.Serialize((string)propertyValue));
		}

		public static void AddProperty(StringBuilder sb, string propertyName, Enum propertyValue)
		{
			if (propertyValue == null) {
				return;
			}
			AddProperty(sb, propertyName);
			sb.Append(Json.Serialize(propertyValue.ToString()));
		}

		public static void AddProperty(StringBuilder sb, string propertyName, object propertyValue)
		{
			if (propertyValue == null) {
				return;
			}
			AddProperty(sb, propertyName);
			sb.Append(Json.Serialize(propertyValue));
		}

		public static void WrapData(StringBuilder sb)
		{
			// Must come last, because properties added afterwards would land outside the closing
			// brace.
			sb.Insert(0, "{");
			sb.Append("}");
		}
	}
}
