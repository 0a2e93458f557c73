/*
 * Builds the folder path of the current configuration assembly. It gets the runtime folder from
 * one injected provider and reads the meta info file found under that folder with the other. It
 * then joins the bin runtime folder with the recorded assembly version number. Both collaborators
 * are checked for null at construction. The file is read again on every call, so a changed version
 * shows up immediately.
 */
namespace DorraVex.Core.ConfigurationAssembly
{
	using System.Globalization;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.Packages;

	#region Class: ConfigurationAssemblyCurrentDirectoryProvider

	/// <summary>
	/// Gives the folder of the current configuration assembly version: the folder named after the version that
	/// the configuration meta information records, in the bin folder of the configuration runtime folder.
	/// </summary>
	internal class ConfigurationAssemblyCurrentDirectoryProvider : IConfigurationAssemblyCurrentDirectoryProvider
	{

		#region Fields: Private

		private readonly IConfigurationRuntimeDirectoryProvider _runtimeDirectoryProvider;
		private readonly IConfigurationMetaInfoFileReader _metaInfoFileReader;

		#endregion

		#region Constructors: Public

		public ConfigurationAssemblyCurrentDirectoryProvider(IConfigurationRuntimeDirectoryProvider runtimeDirectoryProvider,
				IConfigurationMetaInfoFileReader metaInfoFileReader) {
			ValidateUtilities.CheckArgumentNull(runtimeDirectoryProvider, nameof(runtimeDirectoryProvider));
			ValidateUtilities.CheckArgumentNull(metaInfoFileReader, nameof(metaInfoFileReader));
			_runtimeDirectoryProvider = runtimeDirectoryProvider;
			_metaInfoFileReader = metaInfoFileReader;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public string GetConfigurationAssemblyCurrentDirectory() {
			string runtimeDirectory = _runtimeDirectoryProvider.GetConfigurationRuntimeDirectory();
			ConfigurationMetaInfo metaInfo =
				_metaInfoFileReader.Read(ConfigurationContentPathBuilder.GetMetaInfoFilePath(runtimeDirectory));
			// The meta info reader returns null when the file is missing, so the version then
			// falls to 0. For example, a recorded version of 12 gives "<bin>/12", and no file
			// gives "<bin>/0".
			int version = metaInfo?.ConfigurationAssemblyVersion ?? 0;
			// InvariantCulture keeps the folder name independent of the thread's culture.
			return Path.Combine(ConfigurationAssemblyPathBuilder.GetConfigurationBinRuntimeDirectory(runtimeDirectory),
				version.ToString(CultureInfo.InvariantCulture));
		}

		#endregion

	}

	#endregion

}
