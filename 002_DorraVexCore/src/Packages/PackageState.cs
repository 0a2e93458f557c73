namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Represents state of package.
	/// </summary>
	public enum PackageState
	{
		/// <summary>
		/// Package is absent on disk and in workspace.xml.
		/// </summary>
		Absent,

		/// <summary>
		/// Package is not installed (absent).
		/// </summary>
		NotInstalled = Absent,

		/// <summary>
		/// Package is absent on disk but present in workspace.xml.
		/// </summary>
		Virtual,

		/// <summary>
		/// Package is present on disk but no configured.
		/// </summary>
		Present,

		/// <summary>
		/// Package is present on disk and configured.
		/// </summary>
		Configured
	}
}
