/*
 * Strips local file paths from a message and keeps only the last path segment. A match starts at a
 * drive letter with a colon or at a backslash and runs through backslash-separated segments, so
 * "Failed: C:\Work\Pkg\Schema.cs" becomes "Failed: Schema.cs".
 */
namespace DorraVex.Core
{
	using System.Text.RegularExpressions;
	using DorraVex.Common;

	internal class SecurePathUtilities : ISecurePathUtilities
	{
		private readonly Regex _localPathRegex =
			new Regex(@"([A-Za-z]:|\\)(\\([^\v><:""\/\\|?*\0]*))+", RegexOptions.Compiled);

		public string RemoveLocalPath(string message)
		{
			ValidateUtilities.CheckArgumentNullOrEmpty(message, nameof(message));
			
			// evaluator method replacing path occurrences with entry filename
			return _localPathRegex.Replace(message, match => match.Groups[match.Groups.Count - 1].Value);
		}
	}
}
