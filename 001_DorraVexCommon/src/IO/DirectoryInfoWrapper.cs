/*
 * Adapts a DirectoryInfo to IDirectoryInfo. Properties read straight through to it, and each
 * enumeration wraps every file or subdirectory it finds in a new wrapper, so callers stay on the
 * interfaces.
 */
namespace DorraVex.Common.IO
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.IO;

	/// <summary>
	/// Gives the properties and content of a directory of the file system through
	/// <see cref="DirectoryInfo"/>.
	/// </summary>
	public class DirectoryInfoWrapper : IDirectoryInfo
	{

		#region Fields: Private

		private readonly DirectoryInfo _directoryInfo;

		#endregion

		#region Constructors: Public

		public DirectoryInfoWrapper(string path) : this(new DirectoryInfo(path)) {
		}

		/// <summary>
		/// The given DirectoryInfo is kept without a check; a null one fails only when a member is
		/// used.
		/// </summary>
		public DirectoryInfoWrapper(DirectoryInfo directoryInfo) {
			_directoryInfo = directoryInfo;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public string Name => _directoryInfo.Name;

		/// <inheritdoc />
		public string FullName => _directoryInfo.FullName;

		/// <inheritdoc />
		public FileAttributes Attributes => _directoryInfo.Attributes;

		/// <inheritdoc />
		public bool Exists => _directoryInfo.Exists;

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public IEnumerable<IFileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption) {
			// The query is lazy: the file system is read, and each FileInfoWrapper made, only as
			// the caller iterates.
			return _directoryInfo.EnumerateFiles(searchPattern, searchOption)
				.Select(fileInfo => (IFileInfo)new FileInfoWrapper(fileInfo));
		}

		/// <inheritdoc />
		public IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern, SearchOption searchOption) {
			// Subdirectories come back as new wrappers, so the same interface can walk further
			// down the tree.
			return _directoryInfo.EnumerateDirectories(searchPattern, searchOption)
				.Select(directoryInfo => (IDirectoryInfo)new DirectoryInfoWrapper(directoryInfo));
		}

		#endregion

	}
}
