namespace DorraVex.Core.Compilation
{

	#region Interface: IProjectBuilder

	/// <summary>
	/// Builds a project file.
	/// </summary>
	public interface IProjectBuilder
	{

		/// <summary>
		/// Builds the project and returns its errors and messages.
		/// </summary>
		/// <param name="projectFilePath">Path of the project file.</param>
		/// <param name="tempPath">Folder for the temporary files of the build, if any.</param>
		/// <param name="parameters">Build parameters.</param>
		/// <returns>Result of the build.</returns>
		BuildResult Build(string projectFilePath, string tempPath, BuildCommandParameters parameters);

	}

	#endregion

}
