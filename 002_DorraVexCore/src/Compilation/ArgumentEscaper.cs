namespace DorraVex.Core.Compilation
{
	using System.Linq;
	using System.Text;

	#region Class: ArgumentEscaper

	/// <summary>
	/// Escapes command line arguments so that a started process reads each of them as one argument.
	/// </summary>
	internal static class ArgumentEscaper
	{

		#region Methods: Private

		private static bool GetIsQuotingNeeded(string argument) {
			return argument.Length == 0 || argument.Any(character => char.IsWhiteSpace(character) || character == '"');
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the argument as it is when it has no spaces or quotes, otherwise in quotes, with its quotes
		/// and the backslashes that precede a quote escaped by backslashes.
		/// </summary>
		/// <param name="argument">Argument.</param>
		/// <returns>Escaped argument.</returns>
		public static string EscapeSingleArg(string argument) {
			argument = argument ?? string.Empty;
			if (!GetIsQuotingNeeded(argument)) {
				return argument;
			}
			var builder = new StringBuilder();
			builder.Append('"');
			for (int i = 0; i < argument.Length; i++) {
				int backslashCount = 0;
				while (i < argument.Length && argument[i] == '\\') {
					backslashCount++;
					i++;
				}
				if (i == argument.Length) {
					// Backslashes before the closing quote are doubled so that they do not escape it.
					builder.Append('\\', backslashCount * 2);
				} else if (argument[i] == '"') {
					builder.Append('\\', backslashCount * 2 + 1);
					builder.Append('"');
				} else {
					builder.Append('\\', backslashCount);
					builder.Append(argument[i]);
				}
			}
			builder.Append('"');
			return builder.ToString();
		}

		#endregion

	}

	#endregion

}
