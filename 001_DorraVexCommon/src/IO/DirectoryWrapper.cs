/*
 * Passes the directory operations of IDirectory straight to the .NET Directory, File and
 * DirectoryInfo methods. Only SafeDelete and Clear add steps of their own.
 */
namespace DorraVex.Common.IO
{
	using System.Collections.Generic;
	using System.IO;
	using DorraVex.IO;

	/// <summary>
	/// Works on directories of the file system through <see cref="Directory"/>.
	/// </summary>
	public class DirectoryWrapper : IDirectory
	{

		#region Methods: Private

		/// <summary>
		/// Covers every file in the tree, subfolders included, and sets each to Normal, which
		/// clears read-only.
		/// </summary>
		private static void ResetFileAttributes(string path) {
			foreach (string filePath in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)) {
				File.SetAttributes(filePath, FileAttributes.Normal);
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool Exists(string path) {
			return Directory.Exists(path);
		}

		/// <inheritdoc />
		public void CreateDirectory(string path) {
			Directory.CreateDirectory(path);
		}

		/// <inheritdoc />
		public void Delete(string path, bool recursive) {
			Directory.Delete(path, recursive);
		}

		/// <inheritdoc />
		public void SafeDelete(string path) {
			// A missing directory returns quietly here, while Delete would throw for it.
			if (!Directory.Exists(path)) {
				return;
			}
			// Read-only files would make Directory.Delete throw, so every file gets plain
			// attributes first.
			ResetFileAttributes(path);
			Directory.Delete(path, true);
		}

		/// <inheritdoc />
		public void Clear(string path) {
			// Empties the directory but keeps it: top-level files are deleted first, then each
			// subdirectory with all of its content.
			var directoryInfo = new DirectoryInfo(path);
			foreach (FileInfo fileInfo in directoryInfo.EnumerateFiles()) {
				fileInfo.Delete();
			}
			foreach (DirectoryInfo subdirectoryInfo in directoryInfo.EnumerateDirectories()) {
				subdirectoryInfo.Delete(true);
			}
		}

		/// <inheritdoc />
		public void Move(string sourceDirectoryName, string destinationDirectoryName) {
			Directory.Move(sourceDirectoryName, destinationDirectoryName);
		}

		/// <inheritdoc />
		public string[] GetFiles(string path) {
			return Directory.GetFiles(path);
		}

		/// <inheritdoc />
		public string[] GetFiles(string path, string searchPattern) {
			return Directory.GetFiles(path, searchPattern);
		}

		/// <inheritdoc />
		public string[] GetDirectories(string path) {
			return Directory.GetDirectories(path);
		}

		/// <inheritdoc />
		public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) {
			// Lazy, unlike GetFiles, which reads the whole list before returning.
			return Directory.EnumerateFiles(path, searchPattern, searchOption);
		}

		/// <inheritdoc />
		public IEnumerable<string> EnumerateFileSystemEntries(string path) {
			return Directory.EnumerateFileSystemEntries(path);
		}

		#endregion

	}
}
