namespace DorraVex.Common.IO
{
	using DorraVex.IO;

	/// <summary>
	/// Creates <see cref="IDirectoryInfo"/> instances for directories of the file system.
	/// </summary>
	public class DirectoryInfoFactory : IDirectoryInfoFactory
	{

		#region Methods: Public

		/// <inheritdoc />
		public IDirectoryInfo Create(string path) {
			return new DirectoryInfoWrapper(path);
		}

		#endregion

	}
}
