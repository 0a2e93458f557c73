/*
 * Saves configuration meta information as JSON through the injected file wrapper. It is the
 * counterpart of the meta info reader, which parses the same format back.
 */
namespace DorraVex.Core.ConfigurationAssembly
{
	using DorraVex.Common;
	using DorraVex.Core.Packages;
	using DorraVex.IO;
	using Newtonsoft.Json;

	#region Class: ConfigurationMetaInfoFileWriter

	/// <summary>
	/// Writes the configuration meta information to its JSON file.
	/// </summary>
	internal class ConfigurationMetaInfoFileWriter : IConfigurationMetaInfoFileWriter
	{

		#region Fields: Private

		private readonly IFile _fileWrapper;

		#endregion

		#region Constructors: Public

		public ConfigurationMetaInfoFileWriter(IFile fileWrapper) {
			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			_fileWrapper = fileWrapper;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Write(ConfigurationMetaInfo metaInfo, string filePath) {
			// Null meta info is rejected before anything is written, so the file never holds a
			// bare JSON null.
			ValidateUtilities.CheckArgumentNull(metaInfo, nameof(metaInfo));
			// Indented formatting only changes the layout of the text; the reader parses it the
			// same way.
			_fileWrapper.WriteAllText(filePath, JsonConvert.SerializeObject(metaInfo, Formatting.Indented));
		}

		#endregion

	}

	#endregion

}
