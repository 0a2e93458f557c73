namespace DorraVex.IO
{
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Operations on directories, as in <see cref="System.IO.Directory"/>, behind an interface that
	/// tests can replace.
	/// </summary>
	public interface IDirectory
	{

		#region Methods: Public

		/// <summary>
		/// Checks whether the directory exists.
		/// </summary>
		bool Exists(string path);

		/// <summary>
		/// Creates the directory and all its missing parents.
		/// </summary>
		void CreateDirectory(string path);

		/// <summary>
		/// Deletes the directory, with its content when <paramref name="recursive"/> is set.
		/// </summary>
		void Delete(string path, bool recursive);

		/// <summary>
		/// Deletes the directory with its content, read-only files included; a missing directory is
		/// left alone.
		/// </summary>
		void SafeDelete(string path);

		/// <summary>
		/// Deletes the files and subdirectories of the directory and keeps the directory itself.
		/// </summary>
		void Clear(string path);

		/// <summary>
		/// Moves the directory to a new path.
		/// </summary>
		void Move(string sourceDirectoryName, string destinationDirectoryName);

		/// <summary>
		/// Returns the full names of the files in the directory.
		/// </summary>
		string[] GetFiles(string path);

		/// <summary>
		/// Returns the full names of the files in the directory that match the search pattern.
		/// </summary>
		string[] GetFiles(string path, string searchPattern);

		/// <summary>
		/// Returns the full names of the subdirectories of the directory.
		/// </summary>
		string[] GetDirectories(string path);

		/// <summary>
		/// Enumerates the full names of the files that match the search pattern.
		/// </summary>
		IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);

		/// <summary>
		/// Enumerates the full names of the files and subdirectories of the directory.
		/// </summary>
		IEnumerable<string> EnumerateFileSystemEntries(string path);

		#endregion

	}
}
