namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// When a package SQL script is installed.
	/// </summary>
	public enum SysPackageSqlScriptInstallType
	{

		/// <summary>
		/// Before the package (stored value 0).
		/// </summary>
		Before = 0,

		/// <summary>
		/// Before the package, on the first install.
		/// </summary>
		OnFirstInstall = Before,

		/// <summary>
		/// Value that the package files omit.
		/// </summary>
		Admin = Before,

		/// <summary>
		/// After the package (stored value 1).
		/// </summary>
		Default = 1,

		/// <summary>
		/// After the package, on any install.
		/// </summary>
		OnAnyInstall = Default,

		/// <summary>
		/// On uninstall.
		/// </summary>
		Uninstall = 2

	}

	#endregion

}
