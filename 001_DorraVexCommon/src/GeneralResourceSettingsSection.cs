namespace DorraVex.Common
{
	using System.Configuration;

	/// <summary>
	/// Configuration section with the directories of the resource files.
	/// </summary>
	public class GeneralResourceSettingsSection : ConfigurationSection
	{

		#region Properties: Public

		/// <summary>
		/// Directory of the resource files.
		/// </summary>
		[ConfigurationProperty("resourceDirectory", IsRequired = false)]
		public string ResourceDirectory {
			get { return (string)this["resourceDirectory"]; }
			set { this["resourceDirectory"] = value; }
		}

		/// <summary>
		/// Directory of the resource files of the user interface.
		/// </summary>
		[ConfigurationProperty("uiResourceDirectory", IsRequired = false)]
		public string UIResourceDirectory {
			get { return (string)this["uiResourceDirectory"]; }
			set { this["uiResourceDirectory"] = value; }
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The directories are made absolute at start, after the section is read.
		/// </summary>
		public override bool IsReadOnly() {
			return false;
		}

		#endregion

	}
}
