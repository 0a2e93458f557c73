namespace DorraVex.Common
{
	using System.Configuration;

	/// <summary>
	/// Group of the configuration sections with the settings of the resources.
	/// </summary>
	public class ResourceConfigurationSectionGroup : ConfigurationSectionGroup
	{

		#region Properties: Public

		/// <summary>
		/// Section with the general settings of the resources.
		/// </summary>
		[ConfigurationProperty("general", IsRequired = true)]
		public GeneralResourceSettingsSection GeneralSettingsSection {
			get {
				return (GeneralResourceSettingsSection)Sections["general"];
			}
		}

		#endregion

	}
}
