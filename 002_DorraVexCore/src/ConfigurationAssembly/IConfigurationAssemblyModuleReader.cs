namespace DorraVex.Core.ConfigurationAssembly
{

	#region Interface: IConfigurationAssemblyModuleReader

	/// <summary>
	/// Reads the modules of the configuration assembly.
	/// </summary>
	public interface IConfigurationAssemblyModuleReader
	{

		/// <summary>
		/// Returns the body of the module of the given name.
		/// </summary>
		/// <param name="moduleName">Module name, without extension.</param>
		byte[] ReadModule(string moduleName);

	}

	#endregion

}
