/*
 * Pulls embedded content values out of metadata text and strips them back out with line-based
 * regular expressions keyed on the HD2 and HD10 markers. A marker match runs from an optional
 * leading comma to the end of its line. The last double-quoted literal in that span is decoded as
 * a JSON string to give the content, and removing the span gives the rest of the metadata.
 */
namespace DorraVex.Core.Metadata
{
	using System;
	using System.IO;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using Newtonsoft.Json;

	/// <summary>
	/// Represents utilities for working with metadata.
	/// </summary>
	internal class MetadataContentManager : IMetadataContentManager
	{
		/// <summary>
		/// Example: for the lines A, then "HD2": "b", then C, the match runs from the comma after A
		/// to the end of the second line; GetBody yields b and GetMetadataWithoutBody leaves A,
		/// followed by C.
		/// </summary>
		private readonly Regex _regexFullBody = new Regex(@",?\s?[\+=~\-\s]+[\w""\.]+HD2.*");
		private readonly Regex _regexFullLess = new Regex(@",?\s?[\+=~\-\s]+[\w""\.]+HD10.*");
		/// <summary>
		/// Scans right to left, so the last complete quoted literal on the matched line is taken;
		/// escaped quotes inside it do not end it.
		/// </summary>
		private readonly Regex _regexQuotedContent = new Regex(@"""[^""\\]*(?:\\.[^""\\]*)*""", RegexOptions.RightToLeft);
		private readonly Regex _regexEndsWithComma = new Regex(@",\s*$");
		private readonly Regex _regexEndsWithCR = new Regex(@"\s*$");
		private readonly Regex _regexNewLine = new Regex(@"(\r\n|\r|\n)");
		private const string NullValue = "null";

		private string GetQuotedContent(string fullBodyString) {
			Match matchQuotedContent = _regexQuotedContent.Match(fullBodyString);
			if (!matchQuotedContent.Success) {
				return string.Empty;
			}
			return matchQuotedContent.Value;
		}

		private string GetClearContent(string content) {
			using (var sr = new StringReader(GetQuotedContent(content))) {
				using (var reader = new JsonTextReader(sr)) {
					// Reading it as a JSON token turns escape sequences into the characters they
					// stand for.
					reader.Read();
					return (string)reader.Value;
				}
			}
		}

		private string GetReplaceValue(string content) {
			string replaceValue = string.Empty;
			Match endsWithCommaMatch = _regexEndsWithComma.Match(content);
			// A span ending in a comma is replaced by that comma so the neighbouring entries stay
			// separated; otherwise only its trailing whitespace is kept, which may be empty.
			if (endsWithCommaMatch.Success) {
				replaceValue = endsWithCommaMatch.Value;
			}
			else {
				Match endsWithCRMatch = _regexEndsWithCR.Match(content);
				if (endsWithCRMatch.Success) {
					replaceValue = endsWithCRMatch.Value;
				}
			}
			return replaceValue;	
		}
		
		private string GetContent(Match match) {
			if (match.Success) {
				string clearContent = GetClearContent(match.Value);
				// A literal that decodes to the text null, in any letter case, is reported as no
				// content.
				if (!IsContentNullOrEmpty(clearContent)) {
					return clearContent;
				}
			}
			return string.Empty;
		}

		private string GetMetadataWithoutContent(string metadata, Match match) {
			if (match.Success) {
				string content = match.Value;
				string replaceValue = GetReplaceValue(content);
				return metadata.Replace(content, replaceValue);
			}
			return metadata;
		}

		private bool IsContentNullOrEmpty(string content) {
			return content.IsNullOrEmpty() || content.EqualsIgnoreCase(NullValue);
		}

		/// <summary>
		/// Gets body from metadata.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		public string GetBody(string metadata) {
			ValidateUtilities.CheckArgumentNullOrEmpty(metadata, "metadata");
			Match matchFullBody = _regexFullBody.Match(metadata);
			return GetContent(matchFullBody);
		}

		/// <summary>
		/// Returns metadata without body.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		public string GetMetadataWithoutBody(string metadata) {
			ValidateUtilities.CheckArgumentNullOrEmpty(metadata, "metadata");
			Match matchFullBody = _regexFullBody.Match(metadata);
			return GetMetadataWithoutContent(metadata, matchFullBody);
		}

		/// <inheritdoc/>
		public string GetLess(string metadata) {
			ValidateUtilities.CheckArgumentNullOrEmpty(metadata, "metadata");
			Match matchFullLess = _regexFullLess.Match(metadata);
			return GetContent(matchFullLess);
		}

		/// <summary>
		/// Returns metadata without less.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		public string GetMetadataWithoutLess(string metadata) {
			ValidateUtilities.CheckArgumentNullOrEmpty(metadata, "metadata");
			Match matchFullLess = _regexFullLess.Match(metadata);
			return GetMetadataWithoutContent(metadata, matchFullLess);
		}

		/// <summary>
		/// Returns true if given content are equal.
		/// </summary>
		/// <param name="valueOne">String type.</param>
		/// <param name="valueTwo">String type.</param>
		public bool GetAreContentsEqual(string valueOne, string valueTwo) {
			// Only CR and LF are removed, so "a\r\nb" equals "ab" while spaces still count; two
			// values that are each empty or the text null also count as equal.
			string firstValue = _regexNewLine.Replace(valueOne, string.Empty);
			string secondValue = _regexNewLine.Replace(valueTwo, string.Empty);
			return firstValue.Equals(secondValue) || (IsContentNullOrEmpty(firstValue) && IsContentNullOrEmpty(secondValue));
		}
	}
}
