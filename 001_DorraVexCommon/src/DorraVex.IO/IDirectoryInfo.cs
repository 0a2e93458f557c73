namespace DorraVex.IO
{
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// A directory's properties and content, as in <see cref="System.IO.DirectoryInfo"/>.
	/// </summary>
	public interface IDirectoryInfo
	{

		#region Properties: Public

		/// <summary>
		/// Name of the directory.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Full path of the directory.
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// Attributes of the directory.
		/// </summary>
		FileAttributes Attributes { get; }

		/// <summary>
		/// Whether the directory exists.
		/// </summary>
		bool Exists { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Enumerates the files that match the search pattern.
		/// </summary>
		IEnumerable<IFileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption);

		/// <summary>
		/// Enumerates the subdirectories that match the search pattern.
		/// </summary>
		IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern, SearchOption searchOption);

		#endregion

	}
}
