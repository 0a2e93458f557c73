namespace DorraVex.Common
{

	#region Enum: Public

	/// <summary>
	/// The way a package got into the application.
	/// </summary>
	public enum SysPackageInstallType
	{

		/// <summary>
		/// Not set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Custom package, built from sources.
		/// </summary>
		Custom = 1,

		/// <summary>
		/// Package built from sources.
		/// </summary>
		Source = Custom,

		/// <summary>
		/// Package under development from source control.
		/// </summary>
		Development = 2,

		/// <summary>
		/// Package under development from source control.
		/// </summary>
		SourceControl = Development,

		/// <summary>
		/// Package installed from a repository.
		/// </summary>
		Repository = 3,

		/// <summary>
		/// Package installed from a zip archive.
		/// </summary>
		Zip = 4,

		/// <summary>
		/// Localization package.
		/// </summary>
		Localization = 5

	}

	#endregion

}
