/*
 * Stages configuration .netmodule files in a temporary folder under the configuration bin runtime
 * directory and, on commit, publishes them as a new numbered version folder. The current version
 * is read from the configuration meta-info file and is 0 when nothing is read. Commit moves the
 * staging folder to the next version, writes that number back and deletes old version folders
 * beyond the backup count. GetKeys and Get read from the current version's folder. Rollback and
 * Dispose delete the staging folder, and Remove and ClearWorkspaceAssembly do nothing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Packages.FileStorage;
using DorraVex.IO;
using global::Common.Logging;

#endregion

namespace DorraVex.Core.Packages
{
	#region Class: ConfigurationAssemblyFileStorageTransaction

	internal class ConfigurationAssemblyFileStorageTransaction : IFileStorageTransaction, IDisposable
	{

		#region Fields: Private

		private readonly ILog _logger = LogManager.GetLogger("Build");
		private readonly IConfigurationMetaInfoFileReader _metaInfoFileReader;
		private readonly IConfigurationMetaInfoFileWriter _metaInfoFileWriter;
		private readonly IDirectory _directoryWrapper;
		private readonly IFile _fileWrapper;
		private readonly IConfigurationRuntimeDirectoryProvider _runtimeDirectoryProvider;
		/// <summary>
		/// Set once by TempDirectory to a new GUID-named path, so every staged file and the final
		/// move use the same folder for this instance.
		/// </summary>
		private string _tempDirectory;

		#endregion

		#region Constructors: Internal

		internal ConfigurationAssemblyFileStorageTransaction(IConfigurationMetaInfoFileReader metaInfoFileReader,
				IConfigurationMetaInfoFileWriter metaInfoFileWriter, IDirectory directoryWrapper,
				IFile fileWrapper, IConfigurationRuntimeDirectoryProvider runtimeDirectoryProvider) {

			ValidateUtilities.CheckArgumentNull(metaInfoFileReader, nameof(metaInfoFileReader));
			ValidateUtilities.CheckArgumentNull(metaInfoFileWriter, nameof(metaInfoFileWriter));
			ValidateUtilities.CheckArgumentNull(directoryWrapper, nameof(directoryWrapper));
			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			ValidateUtilities.CheckArgumentNull(runtimeDirectoryProvider, nameof(runtimeDirectoryProvider));

			_metaInfoFileReader = metaInfoFileReader;
			_metaInfoFileWriter = metaInfoFileWriter;
			_directoryWrapper = directoryWrapper;
			_fileWrapper = fileWrapper;
			_runtimeDirectoryProvider = runtimeDirectoryProvider;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Only the path is built here; CopyToTempDirectory creates the folder before the first
		/// copy.
		/// </summary>
		private string TempDirectory {
			get {
				if (_tempDirectory == null) {
					string binRuntimeDirectory = GetConfigurationBinRuntimeDirectory();
					_tempDirectory = Path.Combine(binRuntimeDirectory, Guid.NewGuid().ToString());
				}
				return _tempDirectory;
			}
		}

		#endregion

		#region Methods: Private

		private string GetModulePath(string name) {
			return Path.Combine(GetCurrentConfigurationAssemblyDirectory(), name + ".netmodule");
		}

		private string GetCurrentConfigurationAssemblyDirectory() {
			int configurationVersion = GetCurrentConfigurationVersion();
			return GetConfigurationAssemblyDirectory(configurationVersion);
		}

		private string GetConfigurationBinRuntimeDirectory() {
			return ConfigurationAssemblyPathBuilder.GetConfigurationBinRuntimeDirectory(
					_runtimeDirectoryProvider.GetConfigurationRuntimeDirectory());
		}

		private string GetConfigurationAssemblyDirectory(int version) {
			string binRuntimeDirectory = GetConfigurationBinRuntimeDirectory();
			return Path.Combine(binRuntimeDirectory, version.ToString());
		}

		private int GetNextConfigurationVersion() {
			int currentVersion = GetCurrentConfigurationVersion();
			return currentVersion + 1;
		}

		private string GetConfigurationMetaInfoFilePath() {
			return ConfigurationContentPathBuilder.GetMetaInfoFilePath(
					_runtimeDirectoryProvider.GetConfigurationRuntimeDirectory());
		}

		private int GetCurrentConfigurationVersion() {
			string metaInfoFilePath = GetConfigurationMetaInfoFilePath();
			ConfigurationMetaInfo configurationMetaInfo = _metaInfoFileReader.Read(metaInfoFilePath);
			// A null meta-info gives 0, so the first commit produces version 1.
			return configurationMetaInfo?.ConfigurationAssemblyVersion ?? 0;
		}

		private void UpdateConfigurationVersion(int version) {
			string metaInfoFilePath = GetConfigurationMetaInfoFilePath();
			// If no meta-info is read, a new object is used, so the file is written even when none
			// existed before.
			ConfigurationMetaInfo configurationMetaInfo = _metaInfoFileReader.Read(metaInfoFilePath)
					?? new ConfigurationMetaInfo();
			configurationMetaInfo.ConfigurationAssemblyVersion = version;
			_metaInfoFileWriter.Write(configurationMetaInfo, metaInfoFilePath);
			_logger.Debug($"Updated configuration assembly version to {version}");
		}

		private void DeleteTempDirectory() {
			// If nothing was staged, TempDirectory yields a path that does not exist and nothing
			// is deleted. Delete failures are logged as warnings and not rethrown, so Rollback and
			// Dispose are not stopped by them.
			if (_directoryWrapper.Exists(TempDirectory)) {
				try {
					_directoryWrapper.Delete(TempDirectory, true);
				} catch (Exception e) {
					_logger.Warn(e);
				}
			}
		}

		#endregion

		#region Methods: Public

		public void Dispose() {
			DeleteTempDirectory();
		}

		public IList<string> GetKeys() {
			string configurationAssemblyDirectory = GetCurrentConfigurationAssemblyDirectory();
			// When the current version has no folder, the result is an empty list rather than an
			// error.
			if (!_directoryWrapper.Exists(configurationAssemblyDirectory)) {
				return new List<string>();
			}
			return _directoryWrapper.EnumerateFiles(configurationAssemblyDirectory, "*.netmodule", SearchOption.TopDirectoryOnly)
					.Select(Path.GetFileNameWithoutExtension)
					.ToList();
		}

		/// <summary>
		/// The key is ignored; the staged file keeps the file name taken from filePath.
		/// </summary>
		public void Add(string key, string filePath) {
			Add(filePath);
		}

		public void Add(string filePath) {
			CopyToTempDirectory(filePath);
		}

		public void AddFromCurrentStorage(string defaultFilePath) {
			// Looks in the current version folder for a file with the same name; if there is none,
			// the given default path is copied instead.
			string filePathFromCurrentStorage =
					CombineCurrentConfigurationAssemblyDirectoryAndDefaultFileName(defaultFilePath);
			string finalFilePath = _fileWrapper.Exists(filePathFromCurrentStorage)
					? filePathFromCurrentStorage
					: defaultFilePath;
			CopyToTempDirectory(finalFilePath);
		}

		public byte[] Get(string key) {
			string filePath = GetModulePath(key);
			return _fileWrapper.ReadAllBytes(filePath);
		}

		public void Get(string key, string filePath) {
			string fileDirectoryPath = GetModulePath(key);
			// The current version's module is copied to filePath only when nothing is already
			// there, and in either case it is staged for the next version.
			if (!_fileWrapper.Exists(filePath)) {
				_fileWrapper.Copy(fileDirectoryPath, filePath);
			}
			CopyToTempDirectory(fileDirectoryPath);
		}

		private string CombineCurrentConfigurationAssemblyDirectoryAndDefaultFileName(string pathWithFileName) {
			string currentConfigurationAssemblyDirectory = GetCurrentConfigurationAssemblyDirectory();
			string fileName = Path.GetFileName(pathWithFileName);
			return Path.Combine(currentConfigurationAssemblyDirectory, fileName);
		}

		public void Remove(string key) {
		}

		public void ClearWorkspaceAssembly() {
		}

		public void Commit() {
			// Example: with current version 4, the staged files move to folder 5, the meta-info is
			// set to 5 and cleanup runs with 5.
			int nextConfigurationVersion = GetNextConfigurationVersion();
			string configurationAssemblyDirectory = GetConfigurationAssemblyDirectory(nextConfigurationVersion);
			// A leftover folder with the next version number is deleted first, so the staged
			// folder fully replaces it.
			if (_directoryWrapper.Exists(configurationAssemblyDirectory)) {
				_directoryWrapper.Delete(configurationAssemblyDirectory, true);
			}
			_directoryWrapper.Move(TempDirectory, configurationAssemblyDirectory);
			// The version is written only after the move, so a failed move leaves the meta-info
			// pointing at the previous folder.
			UpdateConfigurationVersion(nextConfigurationVersion);
			Cleanup(nextConfigurationVersion);
		}

		private void CopyToTempDirectory(string filePath) {
			string fileName = Path.GetFileName(filePath);
			// A path that ends in a separator has no file name; it is logged and skipped.
			if (string.IsNullOrEmpty(fileName)) {
				_logger.Debug($"Can't identify file name from path: {filePath}");
				return;
			}
			_directoryWrapper.CreateDirectory(TempDirectory);
			string tempFilePath = Path.Combine(TempDirectory, fileName);
			_fileWrapper.Copy(filePath, tempFilePath);
		}

		private void Cleanup(int currentVersion) {
			string binRuntimeDirectory = GetConfigurationBinRuntimeDirectory();
			IEnumerable<string> configurationAssemblyDirectories = _directoryWrapper.GetDirectories(binRuntimeDirectory)
				.Where(d => {
					int version;
					return int.TryParse(Path.GetFileName(d), out version)
						&& version <= (currentVersion - GlobalAppSettings.MaxConfigurationAssemblyBackupCount);
				})
				.ToList();
			foreach (string configurationAssemblyDirectory in configurationAssemblyDirectories) {
				// Each failed deletion is logged; it does not stop the other deletions or fail the
				// commit.
				try {
					_directoryWrapper.Delete(configurationAssemblyDirectory, true);
				} catch (Exception ex) {
					_logger.Warn($"Old configuration backup '{configurationAssemblyDirectory}' was not deleted", ex);
				}
			}
		}
		public void Rollback() {
			DeleteTempDirectory();
		}

		#endregion

	}

	#endregion

}
