namespace DorraVex.Core.Process
{
	using System.Text.RegularExpressions;
	using System.IO;
	using System;
	using DorraVex.Common;
	using System.Text;

	#region Class: ConvertUtilities

	/// <summary>
	/// Class of methods for data conversion.
	/// </summary>
	public static class ConvertUtilities
	{

		#region Fields: Private
		/// <summary>
		/// Anchored only at the end, so any prefix is skipped; each channel takes one or two hex
		/// digits, e.g. "0xFF8000" gives R=255, G=128, B=0.
		/// </summary>
		private static readonly Regex _regexHexNumber =
			new Regex(@"(?:0[xX])?(?<R>[A-Fa-f\d]{1,2})(?<G>[A-Fa-f\d]{1,2})" +
				@"(?<B>[A-Fa-f\d]{1,2})$");
		/// <summary>
		/// Exactly two signed integers separated by ";" with optional spaces after it, e.g. "120;
		/// -40".
		/// </summary>
		private static readonly Regex _regexNumberPair =
			new Regex(@"^(?<First>-?\d+);\s*(?<Second>-?\d+)$");
		private const string NumberDelimiter = ";";
		#endregion

		#region Methods: Public

		/// <summary>
		/// Converts string to color value.
		/// </summary>
		/// <param name="hexNumberString">Color string value in format: [A][R][G][B].</param>
		/// <returns>Instance of the Color type.</returns>
		public static System.Drawing.Color StringToColor(string hexNumberString) {
			if (string.IsNullOrEmpty(hexNumberString)) {
				throw new ArgumentNullOrEmptyException("hexNumberString");
			}
			System.Text.RegularExpressions.Match match = _regexHexNumber.Match(hexNumberString);
			System.Text.RegularExpressions.GroupCollection groups = match.Groups;
			// If the string does not match, the group values are empty and byte.Parse throws
			// FormatException.
			byte redValue = byte.Parse(groups["R"].Value, System.Globalization.NumberStyles.HexNumber);
			byte greenValue = byte.Parse(groups["G"].Value, System.Globalization.NumberStyles.HexNumber);
			byte blueValue = byte.Parse(groups["B"].Value, System.Globalization.NumberStyles.HexNumber);
			// Alpha is always 255; any alpha digits in the input are not kept.
			return System.Drawing.Color.FromArgb(255, redValue, greenValue, blueValue);
		}

		/// <summary>
		/// Converts string to instance of the Size type.
		/// </summary>
		/// <param name="value">Width and height string value.</param>
		/// <returns>Instance of the Size type.</returns>
		public static System.Drawing.Size StringToSize(string value) {
			if (string.IsNullOrEmpty(value)) {
				throw new ArgumentNullOrEmptyException("value");
			}
			System.Text.RegularExpressions.Match match = _regexNumberPair.Match(value);
			System.Text.RegularExpressions.GroupCollection groups = match.Groups;
			// A value that does not match the pattern makes int.Parse throw FormatException;
			// digits beyond int range throw OverflowException.
			int width = int.Parse(groups["First"].Value, System.Globalization.NumberStyles.Integer);
			int height = int.Parse(groups["Second"].Value, System.Globalization.NumberStyles.Integer);
			return new System.Drawing.Size(width, height);
		}

		/// <summary>
		/// Converts size values of the Size type to a string.
		/// </summary>
		/// <param name="width">Size width.</param>
		/// <param name="height">Size height.</param>
		/// <returns>String value.</returns>
		public static string SizeToString(double width, double height) {
			// Convert.ToInt32 rounds half to even, so 10.5 becomes "10" and 11.5 becomes "12"; the
			// result is "width;height" with no space.
			return Convert.ToInt32(width) + NumberDelimiter + Convert.ToInt32(height);
		}

		/// <summary>
		/// Converts size values of the Size type to a string.
		/// </summary>
		/// <param name="value">Size values.</param>
		/// <returns>String value.</returns>
		public static string SizeToString(System.Drawing.Size value) {
			return SizeToString(value.Width, value.Height);
		}

		/// <summary>
		/// Converts string to instance of the Point class.
		/// </summary>
		/// <param name="value">Arbitrary position in the x - y plane string value.</param>
		/// <returns>Instance of the Point class.</returns>
		public static System.Drawing.Point StringToPoint(string value) {
			if (string.IsNullOrEmpty(value)) {
				throw new ArgumentNullOrEmptyException("value");
			}
			System.Text.RegularExpressions.Match match = _regexNumberPair.Match(value);
			System.Text.RegularExpressions.GroupCollection groups = match.Groups;
			int x = int.Parse(groups["First"].Value, System.Globalization.NumberStyles.Integer);
			int y = int.Parse(groups["Second"].Value, System.Globalization.NumberStyles.Integer);
			return new System.Drawing.Point(x, y);
		}

		/// <summary>
		/// Converts Point values to a string.
		/// </summary>
		/// <param name="value">Arbitrary position in the x - y plane.</param>
		/// <returns>String value.</returns>
		public static string PointToString(System.Drawing.Point value) {
			return Convert.ToInt32(value.X) + NumberDelimiter + Convert.ToInt32(value.Y);
		}

		/// <summary>
		/// Converts the byte array to a string value.
		/// </summary>
		/// <param name="data">Byte array.</param>
		/// <returns>String value.</returns>
		public static string ByteArrayToString(byte[] data) {
			if (data != null) {
				// Bytes are read as UTF-16 little-endian, matching StringToByteArray.
				return Encoding.Unicode.GetString(data, 0, data.Length);
			}
			return string.Empty;
		}

		/// <summary>
		/// Converts a stream to a string value.
		/// </summary>
		/// <param name="stream">Stream.</param>
		/// <returns>String value.</returns>
		public static string StreamToString(Stream stream) {
			// Requires a seekable stream because Length is used; null or empty yields an empty
			// string.
			if (stream == null || stream.Length == 0) {
				return string.Empty;
			}
			var data = new byte[stream.Length];
			// Reads from the current position and relies on a single Read call returning every
			// byte.
			stream.Read(data, 0, (int)stream.Length);
			return ByteArrayToString(data);
		}

		/// <summary>
		/// Converts a string value to a byte array.
		/// </summary>
		/// <param name="str">String value.</param>
		/// <returns>Byte array.</returns>
		public static byte[] StringToByteArray(string str) {
			if (!string.IsNullOrEmpty(str)) {
				return Encoding.Unicode.GetBytes(str);
			}
			// Null and empty strings both give an empty array, so the round trip turns null into
			// an empty string.
			return new byte[0];
		}

		/// <summary>
		/// Converts a string value to a stream.
		/// </summary>
		/// <param name="str">String value.</param>
		/// <returns>Stream.</returns>
		public static Stream StringToStream(string str) {
			var mem = new MemoryStream();
			byte[] bytes = StringToByteArray(str);
			mem.Write(bytes, 0, bytes.Length);
			// Rewound so the caller reads from the start without seeking.
			mem.Seek(0, SeekOrigin.Begin);
			return mem;
		}

		#endregion
	}

	#endregion

}
