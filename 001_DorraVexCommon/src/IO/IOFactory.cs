namespace DorraVex.Common.IO
{
	using DorraVex.IO;

	/// <summary>
	/// Gives the file system wrappers.
	/// </summary>
	public class IOFactory
	{

		#region Properties: Public

		/// <summary>
		/// The shared instance.
		/// </summary>
		public static IOFactory Instance { get; } = new IOFactory();

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the file operations.
		/// </summary>
		public virtual IFile GetFileWrapper() {
			return new FileWrapper();
		}

		/// <summary>
		/// Returns the directory operations.
		/// </summary>
		public virtual IDirectory GetDirectoryWrapper() {
			return new DirectoryWrapper();
		}

		/// <summary>
		/// Returns the file stream opener.
		/// </summary>
		public virtual IFileStream GetFileStreamWrapper() {
			return new FileStreamWrapper();
		}

		/// <summary>
		/// Returns the information of the directory at the path.
		/// </summary>
		public virtual IDirectoryInfo GetDirectoryInfoWrapper(string path) {
			return new DirectoryInfoWrapper(path);
		}

		#endregion

	}
}
