namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// How package schema data is installed.
	/// </summary>
	public enum SysPackageSchemaDataInstallType
	{

		/// <summary>
		/// Insert new records and update existing ones.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Insert new records and update existing ones.
		/// </summary>
		Update = Default,

		/// <summary>
		/// Install only on the first install of the package.
		/// </summary>
		FirstInstall = 1,

		/// <summary>
		/// Insert new records, leave existing ones.
		/// </summary>
		InstallWithoutUpdate = 2

	}

	#endregion

}
