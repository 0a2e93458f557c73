namespace DorraVex.Core.Rtl
{
	using System;
	using System.Linq;
	using System.Text.RegularExpressions;
	using dotless.Core.Plugins;

	#region Class: RtlPlugin

	/// <summary>
	/// Plugin that mirrors left and right in CSS for right-to-left cultures: property names
	/// (margin-left, border-right-width, left...), keyword values (float: left, text-align: right,
	/// direction: ltr) and four-value shorthands (margin: 1px 2px 3px 4px gives margin: 1px 4px 3px 2px).
	/// </summary>
	public class RtlPlugin : IPlugin
	{

		#region Fields: Private

		private static readonly Regex _blockRegex = new Regex(@"\{(?<body>[^{}]*)\}", RegexOptions.Compiled);
		private static readonly Regex _declarationRegex = new Regex(
			@"(?<name>[-\w]+)(?<separator>\s*:\s*)(?<value>[^;]*)", RegexOptions.Compiled);
		private static readonly Regex _sideRegex = new Regex(@"(?<![-\w])(?<side>left|right|ltr|rtl)(?![-\w])",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly Regex _nameSideRegex = new Regex(@"(?<=^|-)(?<side>left|right)(?=$|-)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly Regex _urlRegex = new Regex(@"url\([^)]*\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly Regex _valuePartRegex = new Regex(@"\S+", RegexOptions.Compiled);

		private static readonly string[] _fourSideProperties = {
			"margin", "padding", "border-width", "border-style", "border-color"
		};

		private static readonly string[] _keywordProperties = {
			"float", "clear", "text-align", "direction", "background", "background-position", "background-position-x",
			"caption-side", "justify-content", "text-align-last"
		};

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets whether every stylesheet is mirrored; when not set the CSS is left as it is.
		/// </summary>
		public bool ForceRtlTransform { get; set; }

		#endregion

		#region Methods: Private

		private static string SwapSide(Match match) {
			string side = match.Groups["side"].Value;
			string mirrored;
			switch (side.ToLowerInvariant()) {
				case "left":
					mirrored = "right";
					break;
				case "right":
					mirrored = "left";
					break;
				case "ltr":
					mirrored = "rtl";
					break;
				default:
					mirrored = "ltr";
					break;
			}
			return char.IsUpper(side[0]) ? char.ToUpperInvariant(mirrored[0]) + mirrored.Substring(1) : mirrored;
		}

		private static string SwapSides(string text) {
			return _sideRegex.Replace(text, SwapSide);
		}

		/// <summary>
		/// Swaps the sides in the value, leaving the text of url(...) parts as it is.
		/// </summary>
		private static string SwapValueSides(string value) {
			int position = 0;
			string result = string.Empty;
			foreach (Match url in _urlRegex.Matches(value)) {
				result += SwapSides(value.Substring(position, url.Index - position)) + url.Value;
				position = url.Index + url.Length;
			}
			return result + SwapSides(value.Substring(position));
		}

		/// <summary>
		/// "a b c d" (top right bottom left) gives "a d c b"; for border-radius (top-left top-right
		/// bottom-right bottom-left) it gives "b a d c".
		/// </summary>
		private static string MirrorFourValues(string value, bool isRadius) {
			string trimmed = value.Trim();
			if (trimmed.Contains("/") || trimmed.Contains("(")) {
				return value;
			}
			string[] parts = _valuePartRegex.Matches(trimmed).Cast<Match>().Select(match => match.Value).ToArray();
			// A trailing !important stays at the end.
			string important = parts.Length > 0 && parts[parts.Length - 1].Equals("!important",
				StringComparison.OrdinalIgnoreCase) ? " " + parts[parts.Length - 1] : string.Empty;
			if (important.Length > 0) {
				parts = parts.Take(parts.Length - 1).ToArray();
			}
			string[] mirrored;
			if (isRadius) {
				if (parts.Length == 4) {
					mirrored = new[] { parts[1], parts[0], parts[3], parts[2] };
				} else if (parts.Length == 3) {
					mirrored = new[] { parts[1], parts[0], parts[1], parts[2] };
				} else if (parts.Length == 2) {
					mirrored = new[] { parts[1], parts[0] };
				} else {
					return value;
				}
			} else if (parts.Length == 4) {
				mirrored = new[] { parts[0], parts[3], parts[2], parts[1] };
			} else {
				return value;
			}
			string leading = value.Substring(0, value.Length - value.TrimStart().Length);
			string trailing = value.Substring(value.TrimEnd().Length);
			return leading + string.Join(" ", mirrored) + important + trailing;
		}

		private static string MirrorDeclaration(Match match) {
			string name = match.Groups["name"].Value;
			string value = match.Groups["value"].Value;
			string lowerName = name.ToLowerInvariant();
			if (_fourSideProperties.Contains(lowerName)) {
				value = MirrorFourValues(value, false);
			} else if (lowerName == "border-radius") {
				value = MirrorFourValues(value, true);
			} else if (_keywordProperties.Contains(lowerName)) {
				value = SwapValueSides(value);
			}
			return _nameSideRegex.Replace(name, SwapSide) + match.Groups["separator"].Value + value;
		}

		private static string MirrorBlock(Match match) {
			return "{" + _declarationRegex.Replace(match.Groups["body"].Value, MirrorDeclaration) + "}";
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the CSS with left and right mirrored in every declaration block.
		/// </summary>
		public string Apply(string css) {
			if (!ForceRtlTransform || string.IsNullOrEmpty(css)) {
				return css;
			}
			return _blockRegex.Replace(css, MirrorBlock);
		}

		#endregion

	}

	#endregion

}
