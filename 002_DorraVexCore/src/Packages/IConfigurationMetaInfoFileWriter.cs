namespace DorraVex.Core.Packages
{

	#region Interface: IConfigurationMetaInfoFileWriter

	/// <summary>
	/// Writes the configuration meta information file.
	/// </summary>
	internal interface IConfigurationMetaInfoFileWriter
	{

		/// <summary>
		/// Writes the meta information to the file.
		/// </summary>
		/// <param name="metaInfo">Meta information.</param>
		/// <param name="filePath">File path.</param>
		void Write(ConfigurationMetaInfo metaInfo, string filePath);

	}

	#endregion

}
