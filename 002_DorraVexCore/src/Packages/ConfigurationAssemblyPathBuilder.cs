namespace DorraVex.Core.Packages
{
	using System.IO;

	#region Class: ConfigurationAssemblyPathBuilder

	/// <summary>
	/// Paths of the configuration assembly folders.
	/// </summary>
	internal static class ConfigurationAssemblyPathBuilder
	{

		#region Constants: Private

		private const string BinDirectoryName = "bin";

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the folder of the numbered configuration assembly versions in the configuration
		/// runtime folder <paramref name="configurationRuntimeDirectory"/>.
		/// </summary>
		public static string GetConfigurationBinRuntimeDirectory(string configurationRuntimeDirectory) {
			return Path.Combine(configurationRuntimeDirectory, BinDirectoryName);
		}

		#endregion

	}

	#endregion

}
