/*
 * Lists the files under a package's Files directory as paths relative to that directory. The
 * constructor resolves the packages root to its full name through the directory factory.
 * GetFileContentStructure walks the tree with an explicit stack, skips hidden files and hidden
 * directories, collects full file paths, then strips the directory prefix and any leading slash.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorraVex.Common;
using DorraVex.IO;

namespace DorraVex.Core.Packages
{
	internal class FileContentProvider : IFileContentProvider
	{
		private const FileAttributes FileHiddenMask = FileAttributes.Hidden;
		/// <summary>
		/// A directory counts as hidden only when both the Directory and Hidden bits are set. For
		/// an entry that is a directory, this comes down to the Hidden bit.
		/// </summary>
		private const FileAttributes DirectoryHiddenMask = FileAttributes.Directory | FileAttributes.Hidden;

		private readonly string _packagesDirectory;
		private readonly IDirectoryInfoFactory _directoryInfoFactory;

		public FileContentProvider(string packagesDirectory, IDirectoryInfoFactory directoryInfoFactory) {
			ValidateUtilities.CheckArgumentNullOrWhiteSpace(packagesDirectory, "packagesDirectory");
			ValidateUtilities.CheckArgumentNull(directoryInfoFactory, "directoryInfoFactory");
			// Storing the full name keeps the directory string built in GetFileContentStructure in
			// the same form as the FullName of enumerated files. The prefix removal depends on
			// that match.
			_packagesDirectory = GetLongPath(packagesDirectory, directoryInfoFactory);
			_directoryInfoFactory = directoryInfoFactory;
		}

		private static string GetLongPath(string path, IDirectoryInfoFactory directoryInfoFactory) {
			return directoryInfoFactory.Create(path).FullName;
		}

		private bool GetIsDirectoryHidden(IDirectoryInfo directoryInfo) {
			return (directoryInfo.Attributes & DirectoryHiddenMask) == DirectoryHiddenMask;
		}

		private bool GetIsFileHidden(IFileInfo fileInfo) {
			return (fileInfo.Attributes & FileHiddenMask) == FileHiddenMask;
		}

		private IEnumerable<IDirectoryInfo> GetTopDirectories(IDirectoryInfo directoryInfo) {
			return directoryInfo.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);
		}

		private IEnumerable<IDirectoryInfo> GetValidTopDirectories(IDirectoryInfo directoryInfo) {
			return GetTopDirectories(directoryInfo)
				.Where(dirInfo => !GetIsDirectoryHidden(dirInfo));
		}

		private IEnumerable<string> GetValidFilePathsInDirectory(IDirectoryInfo directoryInfo) {
			return directoryInfo.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly)
				.Where(fileInfo => !GetIsFileHidden(fileInfo))
				.Select(fileInfo => fileInfo.FullName);
		}

		private IEnumerable<string> GetValidFilePaths(IDirectoryInfo directoryInfo) {
			var result = new System.Collections.ObjectModel.Collection<string>();
			// An explicit stack replaces recursion. Directories pushed last are visited first, so
			// the output is depth-first and not sorted.
			var directoriesForCheck = new Stack<IDirectoryInfo>();
			directoriesForCheck.Push(directoryInfo);
			while (directoriesForCheck.Count > 0) {
				IDirectoryInfo curDirectoryInfo = directoriesForCheck.Pop();
				result.AddRange(GetValidFilePathsInDirectory(curDirectoryInfo));
				foreach (IDirectoryInfo validDirectoryInfo in GetValidTopDirectories(curDirectoryInfo)) {
					directoriesForCheck.Push(validDirectoryInfo);
				}
			}
			return result;
		}

		public IEnumerable<string> GetFileContentStructure(string packageName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(packageName, nameof(packageName));
			string fileContentDirectory = Path.Combine(_packagesDirectory, packageName, FileContentStorage.FileContentDirectoryName);
			var fileContentDirectoryInfo = _directoryInfoFactory.Create(fileContentDirectory);
			// A missing Files directory yields an empty sequence rather than an error.
			if (!fileContentDirectoryInfo.Exists) {
				return Enumerable.Empty<string>();
			}
			var filePaths = GetValidFilePaths(fileContentDirectoryInfo);
			// The directory string is replaced wherever it occurs, then leading slashes are
			// trimmed. Example: with root C:\P and package Pkg, 'C:\P\Pkg\Files\a\b.txt' becomes
			// '\a\b.txt' and then 'a\b.txt'.
			return filePaths
				.Select(filePath => filePath.Replace(fileContentDirectory, string.Empty))
				.Select(fileRelativePart => fileRelativePart.TrimStart('\\', '/'));
		}
	}
}
