namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods for working with source control.
    /// </summary>
    internal interface ISourceControlManager
    {
        #region Properties: Public

        /// <summary>
        /// Paths left in conflict by the last update.
        /// </summary>
        ICollection<string> ConflictPaths { get; }

        /// <summary>
        /// Low-level client that these methods call.
        /// </summary>
        ISourceControlClient Client { get; }

        #endregion Properties: Public

        #region Methods: Public

        bool CheckAuthentication(Uri sourceControlUri);
       
        /// <summary>
        /// Compares the working revision with the head to decide if an update is needed.
        /// </summary>
        bool GetIsUpdateNeed(string workingCopyPath, int workingRevisionNumber);

        /// <summary>
        /// A revision number of 0 takes the latest revision.
        /// </summary>
        int Update(Uri sourceUri, string targetWorkingCopyPath,
            int revisionNumber = 0, bool useInfinityDepth = true);

        IEnumerable<string> GetRootDirectories(Uri sourceUri);

        void ValidateAccessibility(Uri sourceUri);

        void ValidateAccessibility(string workingCopyPath);

        void SaveAuthData(Uri sourceUri, string login, string password);

        /// <summary>
        /// The working revision is compared first so out-of-date copies are not committed.
        /// </summary>
        int Commit(string workingCopyPath, int workingRevisionNumber, string logMessage = null);

        int Commit(string workingCopyPath, IEnumerable<string> paths, int workingRevisionNumber, string logMessage = null);

        /// <summary>
        /// Imports the specified local path to the source control system.
        /// </summary>
        /// <param name="localPath">Path to local data.</param>
        /// <param name="sourceUri">The location in the repository at which to start import.</param>
        /// <param name="logMessage">The log message.</param>
        /// <returns>The created revision number.</returns>
        int Import(string localPath, Uri sourceUri, string logMessage = null);

        /// <summary>
        /// Unlocks items deleted at the given revision.
        /// </summary>
        void UnlockDeletedItems(Uri sourceUri, int revisionNumber);

        bool GetIsUnderSourceControl(string workingCopyPath);

        bool UnlockContent(string workingCopyPath);

        bool UnlockContent(ICollection<string> workingCopyPaths);

        /// <summary>
        /// Releases a locks on a paths.
        /// </summary>
        /// <param name="localFilePaths">Paths.</param>
        /// <returns>True if successfull result.</returns>
        bool Unlock(IEnumerable<string> localFilePaths);

        /// <summary>
        /// Drops local changes; returns false if the revert failed.
        /// </summary>
        bool Revert(string workingCopyPath);

        /// <summary>
        /// Locks a files and returns a success of operation. 
        /// </summary>
        /// <param name="localFilePaths">Paths of files for lock.</param>
        /// <returns>True if successfull result.</returns>
        bool Lock(ICollection<string> localFilePaths);

        /// <summary>
        /// Returns the files that must be locked for one item.
        /// </summary>
        ICollection<string> GetLocalFilePathsForLock(string workingCopyPath, string itemLocalPath, string itemName);

        IEnumerable<string> GetLocalFilePathsLockedByCurrentUser(string workingCopyPath);

        IEnumerable<string> GetLockedFilesByCurrentUser(string workingCopyPath);

        /// <summary>
        /// Locked files limited to those present in the working copy.
        /// </summary>
        IEnumerable<string> GetLockedInWorkingCopyFilesByCurrentUser(string workingCopyPath);

        /// <summary>
        /// True when any file under the path is locked by another user.
        /// </summary>
        bool GetIsPackageElementHasForeignLock(string workingCopyPath);

        bool Exists(Uri sourceControlFileUri);

        bool GetIsLockedByOtherUser(string localFilePath);

        void ApplySourceControlChanges(string workingCopyPath);

        /// <summary>
        /// Latest revision on the server for the uri.
        /// </summary>
        int GetHeadRevisionNumber(Uri sourceControlUri);
        
        /// <summary>
        /// Creates the directory only if it is absent, so repeat calls are harmless.
        /// </summary>
        void CreateDirectoryIfNotExist(Uri directoryUri, string logMessage = null);

        void CreateDirectoriesIfNotExist(ISet<Uri> directoryUries, string logMessage = null);

        #endregion Methods: Public
    }
}
