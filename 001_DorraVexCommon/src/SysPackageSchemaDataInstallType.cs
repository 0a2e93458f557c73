namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// How package schema data is installed.
	/// </summary>
	public enum SysPackageSchemaDataInstallType
	{

		/// <summary>
		/// Insert new records; existing records get only their force-update columns.
		/// </summary>
		InstallWithoutUpdate = 0,

		/// <summary>
		/// Insert new records; existing records get only their force-update columns (stored value 0, which the
		/// package files omit).
		/// </summary>
		Default = InstallWithoutUpdate,

		/// <summary>
		/// Only when the package is new: new records are inserted and existing ones get every column.
		/// </summary>
		FirstInstall = 1,

		/// <summary>
		/// Only existing records are updated, their force-update columns; new records are skipped.
		/// </summary>
		Update = 2

	}

	#endregion

}
