namespace DorraVex.Core.ConfigurationAssembly
{

	#region Interface: IConfigurationAssemblyReader

	/// <summary>
	/// Reads the configuration assembly.
	/// </summary>
	public interface IConfigurationAssemblyReader
	{

		/// <summary>
		/// Returns the body of the configuration assembly, or null when there is none.
		/// </summary>
		byte[] ReadAssembly();

		/// <summary>
		/// Returns the path of the configuration assembly file.
		/// </summary>
		string GetConfigurationAssemblyPath();

		/// <summary>
		/// Returns whether the configuration assembly exists.
		/// </summary>
		bool AssemblyExists();

	}

	#endregion

}
