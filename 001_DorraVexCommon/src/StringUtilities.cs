namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;

	#region Class: StringUtilities

	/// <summary>
	/// Methods that work with strings.
	/// </summary>
	public static class StringUtilities
	{

		#region Constants: Private

		private const string DefaultSeparator = ".";
		private const string DefaultConcatSeparator = ", ";

		#endregion

		#region Fields: Private

		private static readonly Regex _identifierRegex = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$",
			RegexOptions.Compiled);
		private static readonly Regex _dottedIdentifierRegex = new Regex(
			@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$", RegexOptions.Compiled);
		private static readonly Regex _packageResourceNameRegex = new Regex(@"^[A-Za-z_][A-Za-z0-9_.\-]*$",
			RegexOptions.Compiled);
		private static readonly Regex _objectPropertyRegex = new Regex(@"\{([A-Za-z_][A-Za-z0-9_]*)\}",
			RegexOptions.Compiled);

		#endregion

		#region Methods: Private

		private static IEnumerable<string> GetNotEmptyItems(IEnumerable<string> values) {
			return values == null ? Enumerable.Empty<string>() : values.Where(value => !string.IsNullOrEmpty(value));
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Whether the string is null or empty.
		/// </summary>
		public static bool IsNullOrEmpty(this string value) {
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Whether the string is neither null nor empty.
		/// </summary>
		public static bool IsNotNullOrEmpty(this string value) {
			return !string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Whether the string is neither null nor empty.
		/// </summary>
		public static bool IsNotNullAndNotEmpty(this string value) {
			return !string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Whether the string is null or empty.
		/// </summary>
		public static bool IsEmpty(this string value) {
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Whether the string is null, empty or white space.
		/// </summary>
		public static bool IsNullOrWhiteSpace(this string value) {
			return string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Whether the string has a character that is not white space.
		/// </summary>
		public static bool IsNotNullOrWhiteSpace(this string value) {
			return !string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Whether the strings are equal, ignoring case.
		/// </summary>
		public static bool EqualsIgnoreCase(this string value, string otherValue) {
			return string.Equals(value, otherValue, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Whether the string holds the substring, ignoring case.
		/// </summary>
		public static bool ContainsIgnoreCase(this string value, string substring) {
			if (value == null || substring == null) {
				return false;
			}
			return value.IndexOf(substring, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Joins the two strings with the separator, leaving out an empty one.
		/// </summary>
		public static string ConcatIfNotEmpty(string value, string otherValue, string separator = DefaultSeparator) {
			return ConcatIfNotEmpty(new[] { value, otherValue }, separator);
		}

		/// <summary>
		/// Joins the strings that are not empty with the separator.
		/// </summary>
		public static string ConcatIfNotEmpty(this IEnumerable<string> values, string separator) {
			return string.Join(separator, GetNotEmptyItems(values));
		}

		/// <summary>
		/// Joins at most <paramref name="maxCount"/> of the strings that are not empty with the separator.
		/// </summary>
		public static string ConcatIfNotEmpty(this IEnumerable<string> values, string separator, int maxCount) {
			return string.Join(separator, GetNotEmptyItems(values).Take(maxCount));
		}

		/// <summary>
		/// Joins the strings with the separator, each one formatted with <paramref name="itemFormat"/>.
		/// </summary>
		public static string Concat(this IEnumerable<string> values, string separator = DefaultConcatSeparator,
				string itemFormat = null) {
			if (values == null) {
				return string.Empty;
			}
			IEnumerable<string> items = string.IsNullOrEmpty(itemFormat)
				? values
				: values.Select(value => string.Format(itemFormat, value));
			return string.Join(separator, items);
		}

		/// <summary>
		/// Appends the value to the builder unless the builder is empty.
		/// </summary>
		public static StringBuilder AppendIfNotEmpty(this StringBuilder builder, string value) {
			if (builder.Length > 0) {
				builder.Append(value);
			}
			return builder;
		}

		/// <summary>
		/// Returns the string with its first letter in lower case.
		/// </summary>
		public static string ToLowerCamelCase(this string value) {
			if (string.IsNullOrEmpty(value) || char.IsLower(value[0])) {
				return value;
			}
			return char.ToLowerInvariant(value[0]) + value.Substring(1);
		}

		/// <summary>
		/// Returns the string with its first letter in upper case.
		/// </summary>
		public static string ToCamelCase(this string value) {
			if (string.IsNullOrEmpty(value) || char.IsUpper(value[0])) {
				return value;
			}
			return char.ToUpperInvariant(value[0]) + value.Substring(1);
		}

		/// <summary>
		/// Whether the string is a unique identifier.
		/// </summary>
		public static bool IsValidGuid(string value) {
			return Guid.TryParse(value, out _);
		}

		/// <summary>
		/// Whether the string is an identifier: Latin letters, digits and underscores, not starting with a digit.
		/// </summary>
		public static bool IsValidIdentifier(this string value) {
			return value != null && _identifierRegex.IsMatch(value);
		}

		/// <summary>
		/// Whether the string is empty or an identifier.
		/// </summary>
		public static bool IsValidIdentifierOrEmpty(this string value) {
			return string.IsNullOrEmpty(value) || IsValidIdentifier(value);
		}

		/// <summary>
		/// Whether the string can be the name of a column.
		/// </summary>
		public static bool IsValidColumnName(string value) {
			return IsValidIdentifier(value);
		}

		/// <summary>
		/// Whether the string can be the name of an SQL script.
		/// </summary>
		public static bool IsValidSqlScriptName(string value) {
			return IsValidIdentifier(value);
		}

		/// <summary>
		/// Whether the string can be the name of a package: identifiers joined with dots.
		/// </summary>
		public static bool IsValidPackageName(string value) {
			return value != null && _dottedIdentifierRegex.IsMatch(value);
		}

		/// <summary>
		/// Whether the string can be the name of a package resource.
		/// </summary>
		public static bool IsValidPackageResourceName(this string value) {
			return value != null && _packageResourceNameRegex.IsMatch(value);
		}

		/// <summary>
		/// Whether the string can be the name of a namespace in a using directive: identifiers joined with dots.
		/// </summary>
		public static bool IsValidUsingName(this string value) {
			return value != null && _dottedIdentifierRegex.IsMatch(value);
		}

		/// <summary>
		/// Replaces each of the characters in the string with the replacement.
		/// </summary>
		public static string Replace(string value, char[] oldChars, char newChar) {
			if (string.IsNullOrEmpty(value) || oldChars == null || oldChars.Length == 0) {
				return value;
			}
			var builder = new StringBuilder(value);
			for (int i = 0; i < builder.Length; i++) {
				if (Array.IndexOf(oldChars, builder[i]) >= 0) {
					builder[i] = newChar;
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Replaces every occurrence of <paramref name="oldValue"/> with <paramref name="newValue"/>, comparing
		/// as <paramref name="comparisonType"/> tells.
		/// </summary>
		public static string Replace(string value, string oldValue, string newValue,
				StringComparison comparisonType) {
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue)) {
				return value;
			}
			return value.Replace(oldValue, newValue, comparisonType);
		}

		/// <summary>
		/// Replaces the last occurrence of <paramref name="oldValue"/> with <paramref name="newValue"/>.
		/// </summary>
		public static string ReplaceLastInstanceOf(this string value, string oldValue, string newValue) {
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue)) {
				return value;
			}
			int index = value.LastIndexOf(oldValue, StringComparison.Ordinal);
			if (index < 0) {
				return value;
			}
			return value.Substring(0, index) + newValue + value.Substring(index + oldValue.Length);
		}

		/// <summary>
		/// Returns the part of the string between the first occurrence of <paramref name="start"/> and the
		/// next occurrence of <paramref name="end"/>, or an empty string.
		/// </summary>
		public static string Between(string value, string start, string end) {
			if (string.IsNullOrEmpty(value)) {
				return string.Empty;
			}
			int startIndex = value.IndexOf(start, StringComparison.Ordinal);
			if (startIndex < 0) {
				return string.Empty;
			}
			startIndex += start.Length;
			int endIndex = value.IndexOf(end, startIndex, StringComparison.Ordinal);
			if (endIndex < 0) {
				return string.Empty;
			}
			return value.Substring(startIndex, endIndex - startIndex);
		}

		/// <summary>
		/// Returns the part of the string after the first occurrence of <paramref name="separator"/>, or the
		/// whole string.
		/// </summary>
		public static string RightOf(this string value, string separator) {
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(separator)) {
				return value;
			}
			int index = value.IndexOf(separator, StringComparison.Ordinal);
			return index < 0 ? value : value.Substring(index + separator.Length);
		}

		/// <summary>
		/// Returns the part of the string before the first occurrence of <paramref name="separator"/>, or the
		/// whole string.
		/// </summary>
		public static string LeftOf(this string value, string separator) {
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(separator)) {
				return value;
			}
			int index = value.IndexOf(separator, StringComparison.Ordinal);
			return index < 0 ? value : value.Substring(0, index);
		}

		/// <summary>
		/// Returns the part of the string after the last occurrence of <paramref name="separator"/>, or the
		/// whole string.
		/// </summary>
		public static string RightOfRightmostOf(this string value, char separator) {
			if (string.IsNullOrEmpty(value)) {
				return value;
			}
			int index = value.LastIndexOf(separator);
			return index < 0 ? value : value.Substring(index + 1);
		}

		/// <summary>
		/// Returns at most <paramref name="maxLength"/> first characters of the string.
		/// </summary>
		public static string Truncate(this string value, int maxLength) {
			if (value == null || value.Length <= maxLength) {
				return value;
			}
			return value.Substring(0, maxLength);
		}

		/// <summary>
		/// Replaces the format items of the string with the arguments.
		/// </summary>
		public static string Format(string format, params object[] args) {
			return string.Format(format, args);
		}

		/// <summary>
		/// Replaces the format items of the string with the arguments.
		/// </summary>
		public static string Put(this string format, params object[] args) {
			return string.Format(format, args);
		}

		/// <summary>
		/// Replaces the items "{PropertyName}" of the string with the values of the properties of the object.
		/// Items that name no property stay as they are.
		/// </summary>
		public static string FormatByObjProperties(string format, object source) {
			if (string.IsNullOrEmpty(format) || source == null) {
				return format;
			}
			Type sourceType = source.GetType();
			return _objectPropertyRegex.Replace(format, match => {
				var property = sourceType.GetProperty(match.Groups[1].Value);
				if (property == null || property.GetIndexParameters().Length > 0) {
					return match.Value;
				}
				return Convert.ToString(property.GetValue(source), CultureInfo.CurrentCulture);
			});
		}

		/// <summary>
		/// Escapes the string to be put into a JavaScript string literal.
		/// </summary>
		public static string FormatForJavaScript(string value) {
			if (string.IsNullOrEmpty(value)) {
				return value;
			}
			var builder = new StringBuilder(value.Length);
			foreach (char character in value) {
				switch (character) {
					case '\\':
						builder.Append(@"\\");
						break;
					case '"':
						builder.Append("\\\"");
						break;
					case '\n':
						builder.Append(@"\n");
						break;
					case '\r':
						builder.Append(@"\r");
						break;
					case '\t':
						builder.Append(@"\t");
						break;
					default:
						builder.Append(character);
						break;
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Turns the dots of a column path into underscores and removes every other character that is not a
		/// letter, a digit or an underscore.
		/// </summary>
		public static string CleanUpColumnName(this string value) {
			if (string.IsNullOrEmpty(value)) {
				return value;
			}
			return new string(value.Replace('.', '_').Where(character => char.IsLetterOrDigit(character) || character == '_')
				.ToArray());
		}

		/// <summary>
		/// Removes from the string every character that is not a letter or a digit.
		/// </summary>
		public static string RemoveSpecialCharacters(this string value) {
			if (string.IsNullOrEmpty(value)) {
				return value;
			}
			return new string(value.Where(char.IsLetterOrDigit).ToArray());
		}

		/// <summary>
		/// Returns a hash code of the string that does not change between runs, as eight hexadecimal digits.
		/// </summary>
		public static string GetHexHashCode(string value) {
			unchecked {
				uint hash = 2166136261;
				foreach (char character in value ?? string.Empty) {
					hash = (hash ^ character) * 16777619;
				}
				return hash.ToString("X8", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Returns the MD5 hash of the UTF-8 bytes of the string as hexadecimal digits.
		/// </summary>
		public static string GetMD5HashFromString(this string value) {
			return FileUtilities.GetMD5Hash(ToUtf8Bytes(value ?? string.Empty));
		}

		/// <summary>
		/// Returns the string without any of the given characters.
		/// </summary>
		public static string Remove(this string value, char[] chars) {
			return value == null || chars == null || chars.Length == 0 ? value : string.Concat(value.Split(chars));
		}

		/// <summary>
		/// Returns the UTF-8 bytes of the string.
		/// </summary>
		public static byte[] ToUtf8Bytes(string value) {
			return value == null ? null : Encoding.UTF8.GetBytes(value);
		}

		/// <summary>
		/// Returns the text that the bytes hold in the encoding; a byte order mark is taken into account.
		/// </summary>
		public static string ToString(byte[] bytes, Encoding encoding) {
			return BytesToStringUtilities.ToString(bytes, encoding);
		}

		/// <summary>
		/// Returns a stream that holds the bytes of the string in the encoding, UTF-8 when none is given.
		/// </summary>
		public static Stream ToStream(this string value, Encoding encoding = null) {
			byte[] bytes = (encoding ?? new UTF8Encoding(false)).GetBytes(value ?? string.Empty);
			return new MemoryStream(bytes);
		}

		#endregion

	}

	#endregion

}
