namespace DorraVex.IO
{

	/// <summary>
	/// Creates <see cref="IDirectoryInfo"/> instances for paths.
	/// </summary>
	public interface IDirectoryInfoFactory
	{

		#region Methods: Public

		/// <summary>
		/// Returns the directory information for the path.
		/// </summary>
		IDirectoryInfo Create(string path);

		#endregion

	}
}
