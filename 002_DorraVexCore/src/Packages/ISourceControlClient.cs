#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods for working with version control server.
    /// </summary>
    internal interface ISourceControlClient
    {
        #region Events : Public

        /// <summary>
        /// Occurs when item is in conflict.
        /// </summary>
        event EventHandler<string> Conflict;

        #endregion Events : Public

        #region Methods : Public

        /// <summary>
        /// Checks the authentication for a specified URI. 
        /// </summary>
        /// <param name="sourceControlUri">The source control URI.</param>
        /// <returns>True if authenticate, otherwise false.</returns>
        bool CheckAuthentication(Uri sourceControlUri);

        /// <summary>
        /// Validates the accessibility. 
        /// </summary>
        /// <param name="sourceControlUri">The source control URI.</param>
        void ValidateAccessibility(Uri sourceControlUri);

        /// <summary>
        /// Validates the accessibility for specified working copy.
        /// </summary>
        /// <param name="workingCopyPath">Path to working copy.</param>
        void ValidateAccessibility(string workingCopyPath);

        /// <summary>
        /// Saves the authentication data for a given URI. 
        /// </summary>
        /// <param name="sourceUri">The source URI.</param>
        /// <param name="login">The login.</param>
        /// <param name="password">The password.</param>
        void SaveAuthData(Uri sourceUri, string login, string password);

        /// <summary>
        /// Gets the URI from the working copy. 
        /// </summary>
        /// <param name="workingCopyPath">The working copy path.</param>
        /// <returns>Source control URI.</returns>
        Uri GetUriFromWorkingCopy(string workingCopyPath);

        /// <summary>
        /// Determines if the local path is under version control. 
        /// </summary>
        /// <param name="workingCopyPath">Path to working copy.</param>
        /// <returns>True if under version control.</returns>
        bool GetIsUnderSourceControl(string workingCopyPath);

        /// <summary>
        /// Loads the specified version control server URI to the local path. 
        /// </summary>
        /// <param name="sourceControlUri">The source control URI.</param>
        /// <param name="workingCopyPath">The working copy path.</param>
        /// <param name="revisionNumber">The revision number.</param>
        /// <param name="useInfinityDepth">True to use infinity depth.</param>
        /// <returns>Revision number.</returns>
        int CheckOut(Uri sourceControlUri, string workingCopyPath, int revisionNumber = 0, bool useInfinityDepth = true);

        /// <summary>
        /// Updates all elements starting at a given URI.
        /// </summary>
        /// <param name="workingCopyPath">The source control URI.</param>
        /// <param name="revisionNumber">The revision number.</param>
        /// <param name="useInfinityDepth">True to use infinity depth.</param>
        /// <returns>The updated revission number.</returns>
        int Update(string workingCopyPath, int revisionNumber = 0, bool useInfinityDepth = true);

        /// <summary>
        /// Returns the root directories within the repository at the specified URI.
        /// </summary>
        /// <param name="sourceControlUri">The source control URI.</param>
        /// <returns>Paths to directories.</returns>
        IEnumerable<string> GetRootDirectories(Uri sourceControlUri);

        /// <summary>
        /// Commits the specified working copy path. 
        /// </summary>
        /// <param name="workingCopyPath">The working copy path.</param>
        /// <param name="logMessage">The log message.</param>
        /// <returns>The revision number.</returns>
        int Commit(string workingCopyPath, string logMessage = null);

        /// <summary>
        /// Commits the specified working copy path. 
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        /// <param name="paths">Paths to files.</param>
        /// <param name="logMessage">The log message.</param>
        /// <returns>The revision number.</returns>
        int Commit(string workingCopyPath, IEnumerable<string> paths, string logMessage = null);

        /// <summary>
        /// Imports the specified local path to the source control system.
        /// </summary>
        /// <param name="localPath">Path to local data.</param>
        /// <param name="sourceControlUri">The location in the repository at which to start import.</param>
        /// <param name="logMessage">The log message.</param>
        /// <returns>The created revision number.</returns>
        int Import(string localPath, Uri sourceControlUri, string logMessage = null);

        /// <summary>
        /// Unlocks deleted items. 
        /// </summary>
        /// <param name="sourceControlUri">The source control URI.</param>
        /// <param name="revisionNumber">The revision number.</param>
        void UnlockDeletedItems(Uri sourceControlUri, int revisionNumber);

        /// <summary>
        /// Locks the specified local file paths. 
        /// </summary>
        /// <param name="localFilePaths">Paths to files.</param>
        /// <param name="isForceLock">Is force lock.</param>
        /// <returns>True if lock not under other user.</returns>
        bool Lock(ICollection<string> localFilePaths, bool isForceLock = false);

        /// <summary>
        /// Locks the specified local file path. 
        /// </summary>
        /// <param name="localFilePath">Path to file.</param>
        /// <param name="isForceLock">If true lock file only if no foreign lock.</param>
        /// <returns>True if lock not under other user.</returns>
        bool Lock(string localFilePath, bool isForceLock = false);

        /// <summary>
        /// Unlocks the specified local file path.
        /// </summary>
        /// <param name="localFilePaths">Paths to files.</param>
        /// <returns>True if unlock not under other user.</returns>
        bool Unlock(IEnumerable<string> localFilePaths);

        /// <summary>
        /// Unlock all locked files on working copy path.
        /// </summary>
        /// <param name="workingCopyPath">Working copy path for unlock files.</param>
        /// <returns>True if unlock not under other user.</returns>
        bool UnlockContent(string workingCopyPath);

        /// <summary>
        /// Unlock all locked files on working copy paths.
        /// </summary>
        /// <param name="workingCopyPaths">Working copy paths for unlock files.</param>
        /// <returns>True if unlock not under other user.</returns>
        bool UnlockContent(ICollection<string> workingCopyPaths);

        /// <summary>
        /// Checks that file exists in source control.
        /// </summary>
        /// <param name="sourceControlFileUri">Uri to file.</param>
        /// <returns><c>true</c> if file already exists in source control, otherwise <c>false</c>.</returns>
        bool Exists(Uri sourceControlFileUri);

        /// <summary>
        /// Adds the specified working copy file path to source control system.
        /// </summary>
        /// <param name="workingCopyFilePath">Path to file.</param>
        void Add(string workingCopyFilePath);

        /// <summary>
        /// Moves a specified local path to a new location.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The target path.</param>
        void Move(string sourcePath, string targetPath);

        /// <summary>
        /// Determines whether the local file is locked. 
        /// </summary>
        /// <param name="localFilePath">Path to file.</param>
        /// <returns>True if locked.</returns>
        bool GetIsLocked(string localFilePath);

        /// <summary>
        /// Determines whether local file is locked by the current user.
        /// </summary>
        /// <param name="localFilePath">Path to file.</param>
        /// <returns>True if locked by the current user.</returns>
        bool GetIsLockedByCurrentUser(string localFilePath);

        /// <summary>
        /// Determines whether local file is locked by a different user.
        /// </summary>
        /// <param name="localFilePath">Path to file.</param>
        /// <returns>True if locked by different user.</returns>
        bool GetIsLockedByOtherUser(string localFilePath);

        /// <summary>
        /// Returns path to file for lock. 
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        /// <param name="itemLocalPath">Path to item.</param>
        /// <param name="itemName">Name of item.</param>
        /// <returns>Paths to file for lock.</returns>
        ICollection<string> GetLocalFilePathsForLock(string workingCopyPath, string itemLocalPath, string itemName);

        /// <summary>
        /// Returns path to files locked by current user. 
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        /// <returns>Path to files locked by current user.</returns>
        IEnumerable<string> GetLocalFilePathsLockedByCurrentUser(string workingCopyPath);

        /// <summary>
        /// Determines whether any file in directory by path has foreign lock.
        /// </summary>
        /// <param name="workingCopyPath">Working copy directory path.</param>
        /// <returns>True if has foreign lock.</returns>
        bool GetIsFilesHaveForeignLock(string workingCopyPath);

        /// <summary>
        /// Gets the head revision number for a specified URI.
        /// </summary>
        /// <param name="sourceControlUri">The source control URI.</param>
        /// <returns>Head revision number.</returns>
        int GetHeadRevisionNumber(Uri sourceControlUri);

        /// <summary>
        /// Revert changes on working copy path.
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        /// <returns>True if successful changes revert</returns>
        bool Revert(string workingCopyPath);

        /// <summary>
        /// Returns path to files locked by current user. 
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        /// <returns>Paths to files locked by current user.</returns>
        IEnumerable<string> GetLockedFilesByCurrentUser(string workingCopyPath);

        /// <summary>
        /// Update working copy by source control
        /// </summary>
        /// <param name="workingCopyPath">Working copy path</param>
        void ApplySourceControlChanges(string workingCopyPath);

        /// <summary>
        /// Set __MimeType property by working copy path.
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        void SetPropertyMimeType(string workingCopyPath);

        /// <summary>
        /// Create directory if not exists.
        /// </summary>
        /// <param name="directoryUri"> Uri to directories.</param>
        /// <param name="logMessage"> Log message.</param>
        void CreateDirectoryIfNotExist(Uri directoryUri, string logMessage = null);

        /// <summary>
        /// Create directories if not exists.
        /// </summary>
        /// <param name="directoryUries"> Uries to directories.</param>
        /// <param name="logMessage"> Log message.</param>
        void CreateDirectoriesIfNotExist(ISet<Uri> directoryUries, string logMessage = null);

        /// <summary>
        /// Resolves conflicts in current working copy.
        /// </summary>
        /// <param name="workingCopyPath">Working copy path.</param>
        void ProcessWorkingCopyConflicts(string workingCopyPath);

        #endregion Methods : Public
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
