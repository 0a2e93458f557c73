/*
 * Loads configuration meta information by deserializing a file's JSON text with Json.NET, reading
 * the file through the injected wrapper.
 */
namespace DorraVex.Core.ConfigurationAssembly
{
	using DorraVex.Common;
	using DorraVex.Core.Packages;
	using DorraVex.IO;
	using Newtonsoft.Json;

	#region Class: ConfigurationMetaInfoFileReader

	/// <summary>
	/// Reads the configuration meta information from its JSON file.
	/// </summary>
	internal class ConfigurationMetaInfoFileReader : IConfigurationMetaInfoFileReader
	{

		#region Fields: Private

		private readonly IFile _fileWrapper;

		#endregion

		#region Constructors: Public

		public ConfigurationMetaInfoFileReader(IFile fileWrapper) {
			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			_fileWrapper = fileWrapper;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public ConfigurationMetaInfo Read(string filePath) {
			// A missing file returns null rather than throwing; the current directory provider
			// treats that result as version 0.
			if (!_fileWrapper.Exists(filePath)) {
				return null;
			}
			return JsonConvert.DeserializeObject<ConfigurationMetaInfo>(_fileWrapper.ReadAllText(filePath));
		}

		#endregion

	}

	#endregion

}
