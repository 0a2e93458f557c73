/*
 * Passes the file operations of IFile straight to the static .NET File methods, so code written
 * against IFile can be given another implementation.
 */
namespace DorraVex.Common.IO
{
	using System;
	using System.IO;
	using DorraVex.IO;

	/// <summary>
	/// Works on files of the file system through <see cref="File"/>.
	/// </summary>
	public class FileWrapper : IFile
	{

		#region Methods: Public

		/// <inheritdoc />
		public bool Exists(string path) {
			return File.Exists(path);
		}

		/// <inheritdoc />
		public void Copy(string sourceFileName, string destinationFileName) {
			// Without overwrite, File.Copy throws when the destination already exists.
			File.Copy(sourceFileName, destinationFileName);
		}

		/// <inheritdoc />
		public void Copy(string sourceFileName, string destinationFileName, bool overwrite) {
			File.Copy(sourceFileName, destinationFileName, overwrite);
		}

		/// <inheritdoc />
		public void Delete(string path) {
			File.Delete(path);
		}

		/// <inheritdoc />
		public void Move(string sourceFileName, string destinationFileName) {
			File.Move(sourceFileName, destinationFileName);
		}

		/// <inheritdoc />
		public byte[] ReadAllBytes(string path) {
			return File.ReadAllBytes(path);
		}

		/// <inheritdoc />
		public string ReadAllText(string path) {
			// File reads the text as UTF-8 unless a byte-order mark names another encoding.
			return File.ReadAllText(path);
		}

		/// <inheritdoc />
		public void WriteAllText(string path, string contents) {
			// File writes UTF-8 without a byte-order mark and replaces any existing file.
			File.WriteAllText(path, contents);
		}

		/// <inheritdoc />
		public void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc) {
			File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
		}

		#endregion

	}
}
