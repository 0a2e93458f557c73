namespace DorraVex.Core.Packages
{

	#region Interface: IConfigurationMetaInfoFileReader

	/// <summary>
	/// Reads the configuration meta information file.
	/// </summary>
	internal interface IConfigurationMetaInfoFileReader
	{

		/// <summary>
		/// Reads the file, or returns null when there is none.
		/// </summary>
		/// <param name="filePath">File path.</param>
		ConfigurationMetaInfo Read(string filePath);

	}

	#endregion

}
