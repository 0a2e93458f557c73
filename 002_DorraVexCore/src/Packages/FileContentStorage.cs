/*
 * Loads and saves a package's Files folder on disk. Load runs only if the folder exists. It hashes
 * each file the content provider lists with MD5, combines those hashes into one checksum, and
 * attaches a FileContentDescriptor with the folder path and the package assembly locations. Save
 * acts only on a changed FileContent: a deleted descriptor removes the folder, and a descriptor
 * whose Path already is the target folder causes no copying. Otherwise the target is cleared and
 * each listed file is copied from the descriptor's Path. Static helpers build the Files, Bin and
 * optional netstandard paths.
 */
using System.Collections.Generic;
using System.IO;
using DorraVex.Common;
using DorraVex.Common.Hash;
using DorraVex.IO;

namespace DorraVex.Core.Packages
{
	internal class FileContentStorage : IFileContentStorage
	{
		internal const string FileContentDirectoryName = "Files";
		internal const string BinDirectoryName = "Bin";
		internal const string NetstandardBinDirectoryName = "netstandard";

		private readonly string _packagesDirectory;
		private readonly IHashProvider _hashProvider;
		private readonly IHashCombiner _hashCombiner;
		private readonly IDirectory _directoryWrapper;
		private readonly IFile _fileWrapper;

		public FileContentStorage(string packagesDirectory, IHashProvider hashProvider, IHashCombiner hashCombiner, IDirectory directoryWrapper, IFile fileWrapper) {
			ValidateUtilities.CheckArgumentNullOrWhiteSpace(packagesDirectory, "packagesDirectory");
			ValidateUtilities.CheckArgumentNull(hashProvider, nameof(hashProvider));
			ValidateUtilities.CheckArgumentNull(directoryWrapper, nameof(directoryWrapper));
			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			_packagesDirectory = packagesDirectory;
			_hashProvider = hashProvider;
			_hashCombiner = hashCombiner;
			_directoryWrapper = directoryWrapper;
			_fileWrapper = fileWrapper;
		}

		private static string GetAssemblyName(string packageName) {
			return packageName + ".dll";
		}

		private static string GetBinDirectoryPath(string packagesDirectory, string packageName) {
			string result = Path.Combine(GetFileContentDirectory(packagesDirectory, packageName), BinDirectoryName);
			// The global setting moves assemblies one level deeper. Example: root C:\P and package
			// Pkg give C:\P\Pkg\Files\Bin\netstandard instead of C:\P\Pkg\Files\Bin.
			if (GlobalAppSettings.UseSeparateDirectoryToLoadPackageAssemblies) {
				return Path.Combine(result, NetstandardBinDirectoryName);
			}
			return result;
		}

		private IList<string> GetAssemblyLocations(string packageName) {
			// Without the package-named dll in the bin directory, no locations are reported at
			// all.
			if (!BinAssemblyExists(packageName)) {
				return new List<string>();
			}
			// The assembly file path comes first, then its directory.
			return new List<string> {
				GetBinAssemblyFilePath(packageName),
				GetBinDirectoryPath(packageName)
			};
		}

		private string GetBinDirectoryPath(string packageName) {
			return GetBinDirectoryPath(_packagesDirectory, packageName);
		}

		private string GetBinAssemblyFilePath(string packageName) {
			return GetBinAssemblyFilePath(_packagesDirectory, packageName);
		}

		private bool BinAssemblyExists(string packageName) {
			string binAssemblyPath = GetBinAssemblyFilePath(packageName);
			return _fileWrapper.Exists(binAssemblyPath);
		}

		private string GetFileContentDirectory(string packageName) {
			return GetFileContentDirectory(_packagesDirectory, packageName);
		}

		/// <summary>
		/// Lazy iterator: files are hashed in the provider's listing order, only as the combiner
		/// enumerates them.
		/// </summary>
		private IEnumerable<string> GetFileContentHashes(Package package, IFileContentProvider fileContentProvider) {
			string fileContentDirectory = GetFileContentDirectory(package.Name);
			IEnumerable<string> fileContentStructure = fileContentProvider.GetFileContentStructure(package.Name);
			foreach (string fileRelativePath in fileContentStructure) {
				string filePath = Path.Combine(fileContentDirectory, fileRelativePath);
				// Each relative path is resolved against this storage's own Files folder for the
				// package.
				yield return _hashProvider.GetMD5HashByFile(filePath);
			}
		}

		internal static string GetFileContentDirectory(string packagesDirectory, string packageName) {
			return Path.Combine(packagesDirectory, packageName, FileContentDirectoryName);
		}

		/// <summary>
		/// Example: C:\P and Pkg give C:\P\Pkg\Files\Bin\Pkg.dll, or
		/// C:\P\Pkg\Files\Bin\netstandard\Pkg.dll when the separate-directory setting is on.
		/// </summary>
		internal static string GetBinAssemblyFilePath(string packagesDirectory, string packageName) {
			return Path.Combine(GetBinDirectoryPath(packagesDirectory, packageName), GetAssemblyName(packageName));
		}

		public void Load(Package package, IFileContentProvider packageContentProvider) {
			string fileContentDirectory = GetFileContentDirectory(package.Name);
			// With no Files folder, no FileContentDescriptor is added to the package.
			if (!_directoryWrapper.Exists(fileContentDirectory)) {
				return;
			}
			IEnumerable<string> fileContentHashes = GetFileContentHashes(package, packageContentProvider);
			var fileContentDescriptor = new FileContentDescriptor {
				Path = fileContentDirectory,
				Checksum = _hashCombiner.Combine(fileContentHashes),
				AssemblyLocations = GetAssemblyLocations(package.Name)
			};
			package.AddFileContentDescriptor(fileContentDescriptor);
		}

		public bool Save(Package package, IFileContentProvider packageContentProvider) {
			string packageFileContentDirectory = GetFileContentDirectory(package.Name);
			FileContentDescriptor fileContentDescriptor = package.FileContent;
			// False means nothing was written: either there is no file content or the descriptor
			// is unchanged.
			if (fileContentDescriptor == null || !fileContentDescriptor.IsChanged) {
				return false;
			}
			if (fileContentDescriptor.IsDeleted) {
				_directoryWrapper.SafeDelete(packageFileContentDirectory);
				return true;
			}
			string sourceFileContentDirectory = package.FileContent.Path;
			// Load sets Path to this same folder, so such a descriptor needs no copy but still
			// counts as saved.
			if (sourceFileContentDirectory == packageFileContentDirectory) {
				return true;
			}
			if (_directoryWrapper.Exists(packageFileContentDirectory)) {
				// Clearing first ensures files missing from the new listing do not remain in the
				// target.
				_directoryWrapper.Clear(packageFileContentDirectory);
			}
			// Relative paths come from the provider for this package name. Each one is resolved
			// against both the source Path and the target folder.
			IEnumerable<string> fileContentStructure = packageContentProvider.GetFileContentStructure(package.Name);
			foreach (string fileRelativePath in fileContentStructure) {
				string sourceFilePath = Path.Combine(sourceFileContentDirectory, fileRelativePath);
				string destinationFilePath = Path.Combine(packageFileContentDirectory, fileRelativePath);
				string destinationDirectory = Path.GetDirectoryName(destinationFilePath);
				// Each file's parent directory is created before copying, so nested relative paths
				// have a destination.
				_directoryWrapper.CreateDirectory(destinationDirectory);
				_fileWrapper.Copy(sourceFilePath, destinationFilePath);
			}
			return true;
		}
	}
}
