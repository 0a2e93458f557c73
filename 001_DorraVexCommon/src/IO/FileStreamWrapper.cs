namespace DorraVex.Common.IO
{
	using System.IO;

	/// <summary>
	/// Opens <see cref="FileStream"/> instances on the file system.
	/// </summary>
	public class FileStreamWrapper : IFileStream
	{

		#region Methods: Public

		/// <inheritdoc />
		public Stream Open(string path, FileMode mode) {
			return new FileStream(path, mode);
		}

		/// <inheritdoc />
		public Stream Open(string path, FileMode mode, FileAccess access) {
			return new FileStream(path, mode, access);
		}

		/// <inheritdoc />
		public Stream Create(string path, FileMode mode, FileAccess access, FileShare share) {
			return new FileStream(path, mode, access, share);
		}

		#endregion

	}
}
