namespace DorraVex.Core.ConfigurationAssembly
{

	#region Interface: IConfigurationAssemblyCurrentDirectoryProvider

	/// <summary>
	/// Gives the folder of the current configuration assembly.
	/// </summary>
	public interface IConfigurationAssemblyCurrentDirectoryProvider
	{

		/// <summary>
		/// Returns the folder of the current configuration assembly.
		/// </summary>
		string GetConfigurationAssemblyCurrentDirectory();

	}

	#endregion

}
