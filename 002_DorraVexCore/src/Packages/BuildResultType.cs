namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Represents result of build.
	/// </summary>
	public enum BuildResultType
	{
		/// <summary>
		/// The build produced output.
		/// </summary>
		Success,
		Error,
		/// <summary>
		/// Nothing changed, so the build was not run again.
		/// </summary>
		NoChanges
	}
}
