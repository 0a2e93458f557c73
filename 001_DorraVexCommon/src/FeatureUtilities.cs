namespace DorraVex.Common
{
	using System;
	using System.Configuration;

	#region Class: FeatureUtilities

	/// <summary>
	/// Methods that tell from which version of the application features are on.
	/// </summary>
	public static class FeatureUtilities
	{

		#region Constants: Private

		private const string VersionWithRequiredPrefixSettingName = "VersionWithRequiredPrefix";

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the version from which the names of new schemas must start with the schema name prefix: the
		/// application setting "VersionWithRequiredPrefix" when it holds a version, else the version of the
		/// library, so schemas made by this build need the prefix and older ones do not.
		/// </summary>
		public static Version GetVersionWithRequiredPrefix() {
			string settingValue = ConfigurationManager.AppSettings[VersionWithRequiredPrefixSettingName];
			if (Version.TryParse(settingValue, out Version version)) {
				return version;
			}
			return typeof(FeatureUtilities).Assembly.GetName().Version;
		}

		#endregion

	}

	#endregion

}
