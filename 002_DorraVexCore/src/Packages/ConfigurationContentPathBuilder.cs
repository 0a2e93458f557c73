namespace DorraVex.Core.Packages
{
	using System.IO;

	#region Class: ConfigurationContentPathBuilder

	/// <summary>
	/// Paths of the configuration content files.
	/// </summary>
	internal static class ConfigurationContentPathBuilder
	{

		#region Constants: Private

		private const string MetaInfoFileName = "ConfigurationMetaInfo.json";

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the path of the configuration meta info file in the configuration runtime folder
		/// <paramref name="configurationRuntimeDirectory"/>.
		/// </summary>
		public static string GetMetaInfoFilePath(string configurationRuntimeDirectory) {
			return Path.Combine(configurationRuntimeDirectory, MetaInfoFileName);
		}

		#endregion

	}

	#endregion

}
