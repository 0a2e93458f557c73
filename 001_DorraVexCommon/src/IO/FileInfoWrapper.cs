namespace DorraVex.Common.IO
{
	using System;
	using System.IO;
	using DorraVex.IO;

	/// <summary>
	/// Gives the properties of a file of the file system through <see cref="FileInfo"/>.
	/// </summary>
	public class FileInfoWrapper : IFileInfo
	{

		#region Fields: Private

		private readonly FileInfo _fileInfo;

		#endregion

		#region Constructors: Public

		public FileInfoWrapper(FileInfo fileInfo) {
			_fileInfo = fileInfo;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public string Name => _fileInfo.Name;

		/// <inheritdoc />
		public string FullName => _fileInfo.FullName;

		/// <inheritdoc />
		public FileAttributes Attributes => _fileInfo.Attributes;

		/// <inheritdoc />
		public DateTime LastWriteTimeUtc => _fileInfo.LastWriteTimeUtc;

		#endregion

	}
}
