namespace DorraVex.Core.Packages
{

	#region Class: ConfigurationMetaInfo

	/// <summary>
	/// Meta information of the configuration, kept in the configuration runtime folder.
	/// </summary>
	public class ConfigurationMetaInfo
	{

		#region Properties: Public

		/// <summary>
		/// Version of the current configuration assembly, which names its folder.
		/// </summary>
		public int ConfigurationAssemblyVersion { get; set; }

		#endregion

	}

	#endregion

}
