/*
 * Compiles one LESS snippet under two cultures and compares the CSS text; the snippet has a
 * variable, division, !important and a nested rule. For example @gap is 8px, so @gap / 2 gives
 * 4px. Under a right-to-left culture, left and right trade places in property names, keyword
 * values and the four-value padding.
 */
namespace DorraVex.Tests.Core
{
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core;
	using Xunit;

	public class LessParserTests
	{

		private const string Less = "@gap: 8px;\n" +
			".panel {\n\tmargin-left: @gap / 2;\n\tpadding: 1px 2px 3px @gap !important;\n\tfloat: left;\n" +
			"\t.title { border-right: 1px solid #fff; }\n}\n";

		private static string GetCss(string cultureName) {
			CultureInfo oldCulture = GeneralResourceStorage.CurrentCulture;
			try {
				GeneralResourceStorage.CurrentCulture = new CultureInfo(cultureName);
				// GetCss sets GeneralResourceStorage.CurrentCulture only for this call and
				// restores it in finally; line endings are turned into \n to match the expected
				// strings.
				return LessParser.GetCss(Less).Replace("\r\n", "\n");
			} finally {
				GeneralResourceStorage.CurrentCulture = oldCulture;
			}
		}

		[Fact]
		public void GetCss_CompilesVariablesAndNesting() {
			Assert.Equal(".panel {\n  margin-left: 4px;\n  padding: 1px 2px 3px 8px !important;\n  float: left;\n}\n" +
				".panel .title {\n  border-right: 1px solid #fff;\n}\n", GetCss("en-US"));
		}

		[Fact]
		public void GetCss_MirrorsLeftAndRightForRightToLeftCulture() {
			// The padding 1px 2px 3px 8px becomes 1px 8px 3px 2px: top and bottom stay, right and
			// left swap.
			Assert.Equal(".panel {\n  margin-right: 4px;\n  padding: 1px 8px 3px 2px !important;\n  float: right;\n}\n" +
				".panel .title {\n  border-left: 1px solid #fff;\n}\n", GetCss("ar-SA"));
		}

	}
}
