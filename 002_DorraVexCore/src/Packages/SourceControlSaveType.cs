namespace DorraVex.Core.Packages
{

	#region Enum: Public

	/// <summary>
	/// How a package is saved to the source control.
	/// </summary>
	public enum SourceControlSaveType
	{

		/// <summary>
		/// By the source control's own client.
		/// </summary>
		Native = 0,

		/// <summary>
		/// By a commit of the package.
		/// </summary>
		Commit = 1

	}

	#endregion

}
