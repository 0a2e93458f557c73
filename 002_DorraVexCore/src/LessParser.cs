/*
 * Converts LESS source to CSS with the dotless library, adding a right-to-left plugin when the
 * user's culture reads right to left.
 */
namespace DorraVex.Core
{
	using dotless.Core;
	using dotless.Core.configuration;
	using DorraVex.Common;
	using DorraVex.Core.Rtl;
	using System.Globalization;

	internal class LessParser
	{
		private static DotlessConfiguration GetUserCultureDotlessConfiguration() {
			DotlessConfiguration lessConfiguration = DotlessConfiguration.GetDefault();
			if (GeneralResourceStorage.CurrentCulture.TextInfo.IsRightToLeft) {
				lessConfiguration.Plugins.Add(new RtlPluginConfigurator());
			}
			return lessConfiguration;
		}

		public static string GetCss(string less, DotlessConfiguration lessConfiguration) {
			ValidateUtilities.CheckArgumentNull(less, nameof(less));
			ValidateUtilities.CheckArgumentNull(lessConfiguration, nameof(lessConfiguration));
			// The culture is switched to invariant for the parse, and the cloned previous culture
			// is restored in finally, even if parsing throws.
			CultureInfo oldCulture = (CultureInfo)GeneralResourceStorage.CurrentCulture.Clone();
			try {
				GeneralResourceStorage.CurrentCulture = CultureInfo.InvariantCulture;
				string css = Less.Parse(less, lessConfiguration);
				return css;
			}
			finally {
				GeneralResourceStorage.CurrentCulture = oldCulture;
			}
		}

		public static string GetCss(string less) {
			ValidateUtilities.CheckArgumentNull(less, nameof(less));
			// Built before GetCss switches the culture, so the right-to-left check still sees the
			// user's culture.
			DotlessConfiguration lessConfiguration = GetUserCultureDotlessConfiguration();
			return GetCss(less, lessConfiguration);
		}
	}
}
