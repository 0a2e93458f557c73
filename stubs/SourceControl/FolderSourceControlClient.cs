// Stand-in for the Subversion client library and server (not to be had here) behind DorraVex.Core's
// ISourceControlClient: a repository is a local folder named by a file:// URI. The folder keeps each revision's whole
// tree in ".revisions/<number>" and the locks in ".locks"; a working copy keeps its URI, revision and the tree it was
// last given in ".svn". Only the members that the library calls do work.
[assembly: DorraVex.Core.Attributes.PackageReferenceAssembly(DorraVex.Core.Attributes.RefAssemblyMarker.DIBindings)]

namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Core.Factories;

	#region Class: FolderSourceControlClient

	/// <summary>
	/// Version control over a repository that is a local folder named by a file:// URI.
	/// </summary>
	[DefaultBinding(typeof(ISourceControlClient))]
	internal class FolderSourceControlClient : ISourceControlClient
	{

		#region Constants: Private

		private const string RevisionsFolderName = ".revisions";
		private const string LocksFolderName = ".locks";
		private const string WorkingCopyFolderName = ".svn";
		private const string EntriesFileName = "entries";
		private const string ConflictsFileName = "conflicts";
		private const string BaseFolderName = "base";

		#endregion

		#region Fields: Private

		private string _userName;

		#endregion

		#region Constructors: Public

		public FolderSourceControlClient(UserConnection userConnection) {
			_userName = userConnection.CurrentUser.Name;
		}

		#endregion

		#region Events: Public

		/// <summary>
		/// Occurs when an update meets a file changed both in the working copy and in the repository.
		/// </summary>
		public event EventHandler<string> Conflict;

		#endregion

		#region Methods: Private

		private static SourceControlOperationIllegalUrlException CreateIllegalUrlException(Uri uri) {
			return new SourceControlOperationIllegalUrlException($"'{uri}' does not exist in the repository.",
				uri.ToString());
		}

		private static string Combine(string root, string relativePath) {
			return relativePath.Length == 0 ? root
				: Path.Combine(root, relativePath.Replace('/', Path.DirectorySeparatorChar));
		}

		private static string JoinPath(string path, string relativePath) {
			return path.Length == 0 ? relativePath : relativePath.Length == 0 ? path : path + "/" + relativePath;
		}

		private static bool IsUnder(string relativePath, string folderPath) {
			return folderPath.Length == 0 || relativePath == folderPath || relativePath.StartsWith(folderPath + "/");
		}

		private static Uri AppendPath(Uri uri, string relativePath) {
			if (relativePath.Length == 0) {
				return uri;
			}
			return new Uri(uri.ToString().TrimEnd('/') + "/"
				+ string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString)));
		}

		/// <summary>
		/// Returns the files of the folder (of its top level only when <paramref name="recursive"/> is false) as paths
		/// relative to it, without the working copy's own folder.
		/// </summary>
		private static HashSet<string> ListFiles(string folderPath, bool recursive = true) {
			var files = new HashSet<string>();
			if (!Directory.Exists(folderPath)) {
				return files;
			}
			SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			foreach (string file in Directory.EnumerateFiles(folderPath, "*", option)) {
				string relativePath = Path.GetRelativePath(folderPath, file).Replace(Path.DirectorySeparatorChar, '/');
				if (!IsUnder(relativePath, WorkingCopyFolderName)) {
					files.Add(relativePath);
				}
			}
			return files;
		}

		private static void CopyFile(string sourcePath, string targetPath) {
			Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
			File.Copy(sourcePath, targetPath, true);
		}

		private static void DeleteFile(string path) {
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}

		private static void CopyFolder(string sourcePath, string targetPath, bool recursive = true) {
			Directory.CreateDirectory(targetPath);
			foreach (string relativePath in ListFiles(sourcePath, recursive)) {
				CopyFile(Combine(sourcePath, relativePath), Combine(targetPath, relativePath));
			}
		}

		private static bool GetAreFilesEqual(string path, string otherPath) {
			bool exists = File.Exists(path);
			if (exists != File.Exists(otherPath)) {
				return false;
			}
			return !exists || File.ReadAllBytes(path).AsSpan().SequenceEqual(File.ReadAllBytes(otherPath));
		}

		private static string FindWorkingCopyRoot(string path) {
			if (string.IsNullOrEmpty(path)) {
				return null;
			}
			string folderPath = Path.GetFullPath(Directory.Exists(path) ? path : Path.GetDirectoryName(path));
			while (folderPath != null) {
				if (File.Exists(Path.Combine(folderPath, WorkingCopyFolderName, EntriesFileName))) {
					return folderPath;
				}
				folderPath = Path.GetDirectoryName(folderPath);
			}
			return null;
		}

		private static WorkingCopy GetWorkingCopy(string path) {
			string root = FindWorkingCopyRoot(path);
			if (root == null) {
				throw new SourceControlOperationException($"'{path}' is not a working copy.");
			}
			string relativePath = Path.GetRelativePath(root, Path.GetFullPath(path))
				.Replace(Path.DirectorySeparatorChar, '/');
			return new WorkingCopy(root, relativePath == "." ? string.Empty : relativePath);
		}

		private static void WriteWorkingCopyBase(WorkingCopy workingCopy, string treePath, bool recursive) {
			if (Directory.Exists(workingCopy.BasePath)) {
				Directory.Delete(workingCopy.BasePath, true);
			}
			CopyFolder(treePath, workingCopy.BasePath, recursive);
		}

		/// <summary>
		/// Returns the repository of the URI and the URI's path in it; throws when no repository holds the URI.
		/// </summary>
		private static Repository GetRepository(Uri uri, out string path) {
			Repository repository = Repository.Find(uri, out path);
			if (repository == null) {
				throw CreateIllegalUrlException(uri);
			}
			return repository;
		}

		private Repository GetRepository(WorkingCopy workingCopy, out string path) {
			Repository repository = GetRepository(workingCopy.Uri, out string workingCopyPath);
			path = JoinPath(workingCopyPath, workingCopy.RelativePath);
			return repository;
		}

		/// <summary>
		/// Returns the locked paths under the working copy path that the current user holds, relative to the working
		/// copy's root.
		/// </summary>
		private IEnumerable<string> GetPathsLockedByCurrentUser(WorkingCopy workingCopy) {
			Repository repository = GetRepository(workingCopy, out string path);
			GetRepository(workingCopy.Uri, out string rootPath);
			return repository.GetLockedPaths(path)
				.Where(lockedPath => repository.GetLockOwner(lockedPath) == _userName)
				.Select(lockedPath => rootPath.Length == 0 ? lockedPath : lockedPath.Substring(rootPath.Length + 1))
				.ToList();
		}

		private void CreateDirectories(IEnumerable<Uri> directoryUris, string logMessage) {
			foreach (IGrouping<string, (Repository repository, string path)> group in directoryUris
					.Select(uri => (repository: GetRepository(uri, out string path), path))
					.GroupBy(item => item.repository.RootPath)) {
				Repository repository = group.First().repository;
				int headRevision = repository.HeadRevision;
				List<string> missingPaths = group.Select(item => item.path)
					.Where(path => !repository.Exists(headRevision, path)).ToList();
				if (missingPaths.Count > 0) {
					repository.CreateRevision(tree => missingPaths.ForEach(path =>
						Directory.CreateDirectory(Combine(tree, path))), logMessage, _userName);
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool CheckAuthentication(Uri sourceControlUri) {
			return Repository.Find(sourceControlUri, out _) != null;
		}

		/// <inheritdoc />
		public void ValidateAccessibility(Uri sourceControlUri) {
			Repository repository = GetRepository(sourceControlUri, out string path);
			if (!repository.Exists(repository.HeadRevision, path)) {
				throw CreateIllegalUrlException(sourceControlUri);
			}
		}

		/// <inheritdoc />
		public void ValidateAccessibility(string workingCopyPath) {
			ValidateAccessibility(GetUriFromWorkingCopy(workingCopyPath));
		}

		/// <summary>
		/// A folder repository asks for no password: the login checks the repository and becomes the name that
		/// commits and locks are made under.
		/// </summary>
		public void SaveAuthData(Uri sourceUri, string login, string password) {
			GetRepository(sourceUri, out _);
			_userName = login;
		}

		/// <inheritdoc />
		public Uri GetUriFromWorkingCopy(string workingCopyPath) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			return AppendPath(workingCopy.Uri, workingCopy.RelativePath);
		}

		/// <inheritdoc />
		public bool GetIsUnderSourceControl(string workingCopyPath) {
			return (Directory.Exists(workingCopyPath) || File.Exists(workingCopyPath))
				&& FindWorkingCopyRoot(workingCopyPath) != null;
		}

		/// <inheritdoc />
		public int CheckOut(Uri sourceControlUri, string workingCopyPath, int revisionNumber = 0,
				bool useInfinityDepth = true) {
			Repository repository = GetRepository(sourceControlUri, out string path);
			int revision = revisionNumber == 0 ? repository.HeadRevision : revisionNumber;
			string treePath = repository.GetItemPath(revision, path);
			if (!Directory.Exists(treePath)) {
				throw CreateIllegalUrlException(sourceControlUri);
			}
			CopyFolder(treePath, workingCopyPath, useInfinityDepth);
			var workingCopy = new WorkingCopy(Path.GetFullPath(workingCopyPath), string.Empty);
			WriteWorkingCopyBase(workingCopy, treePath, useInfinityDepth);
			workingCopy.Save(sourceControlUri, revision);
			return revision;
		}

		/// <summary>
		/// Brings the repository's changes since the working copy's tree into it; a file changed on both sides keeps
		/// the local content and is reported through <see cref="Conflict"/>.
		/// </summary>
		public int Update(string workingCopyPath, int revisionNumber = 0, bool useInfinityDepth = true) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			Repository repository = GetRepository(workingCopy.Uri, out string path);
			int revision = revisionNumber == 0 ? repository.HeadRevision : revisionNumber;
			string treePath = repository.GetItemPath(revision, path);
			if (!Directory.Exists(treePath)) {
				throw CreateIllegalUrlException(workingCopy.Uri);
			}
			HashSet<string> baseFiles = ListFiles(workingCopy.BasePath, useInfinityDepth);
			HashSet<string> conflicts = workingCopy.Conflicts;
			foreach (string file in baseFiles.Union(ListFiles(treePath, useInfinityDepth))) {
				string localPath = Combine(workingCopy.RootPath, file);
				string basePath = Combine(workingCopy.BasePath, file);
				string theirsPath = Combine(treePath, file);
				if (GetAreFilesEqual(localPath, basePath)) {
					if (File.Exists(theirsPath)) {
						CopyFile(theirsPath, localPath);
					} else {
						DeleteFile(localPath);
					}
				} else if (!GetAreFilesEqual(theirsPath, basePath) && !GetAreFilesEqual(theirsPath, localPath)) {
					conflicts.Add(file);
					Conflict?.Invoke(this, localPath);
				}
			}
			WriteWorkingCopyBase(workingCopy, treePath, useInfinityDepth);
			workingCopy.Save(workingCopy.Uri, revision, conflicts);
			return revision;
		}

		/// <inheritdoc />
		public IEnumerable<string> GetRootDirectories(Uri sourceControlUri) {
			Repository repository = GetRepository(sourceControlUri, out string path);
			string folderPath = repository.GetItemPath(repository.HeadRevision, path);
			if (!Directory.Exists(folderPath)) {
				throw CreateIllegalUrlException(sourceControlUri);
			}
			return Directory.GetDirectories(folderPath).Select(Path.GetFileName).ToList();
		}

		/// <inheritdoc />
		public int Commit(string workingCopyPath, string logMessage = null) {
			return Commit(workingCopyPath, new[] { workingCopyPath }, logMessage);
		}

		/// <summary>
		/// Stores the files under <paramref name="paths"/> that differ from the working copy's tree (added, changed
		/// or deleted) as a new revision; a file changed in the repository meanwhile, or locked by another user,
		/// stops the commit.
		/// </summary>
		public int Commit(string workingCopyPath, IEnumerable<string> paths, string logMessage = null) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			Repository repository = GetRepository(workingCopy.Uri, out string path);
			List<string> folders = paths.Select(item => GetWorkingCopy(item).RelativePath).ToList();
			List<string> changedFiles = ListFiles(workingCopy.BasePath).Union(ListFiles(workingCopy.RootPath))
				.Where(file => folders.Any(folder => IsUnder(file, folder)))
				.Where(file => !GetAreFilesEqual(Combine(workingCopy.RootPath, file), Combine(workingCopy.BasePath, file)))
				.ToList();
			if (changedFiles.Count == 0) {
				return workingCopy.Revision;
			}
			int headRevision = repository.HeadRevision;
			foreach (string file in changedFiles) {
				string repositoryPath = JoinPath(path, file);
				if (!GetAreFilesEqual(repository.GetItemPath(headRevision, repositoryPath),
						Combine(workingCopy.BasePath, file))) {
					throw new SourceControlOutOfDateException($"'{repositoryPath}' is out of date.");
				}
				string owner = repository.GetLockOwner(repositoryPath);
				if (owner != null && owner != _userName) {
					throw new SourceControlLockException($"'{repositoryPath}' is locked by {owner}.", file, owner);
				}
			}
			int revision = repository.CreateRevision(tree => changedFiles.ForEach(file => {
				string localPath = Combine(workingCopy.RootPath, file);
				string treeFilePath = Combine(tree, JoinPath(path, file));
				if (File.Exists(localPath)) {
					CopyFile(localPath, treeFilePath);
				} else {
					DeleteFile(treeFilePath);
				}
			}), logMessage, _userName);
			foreach (string file in changedFiles) {
				string localPath = Combine(workingCopy.RootPath, file);
				if (File.Exists(localPath)) {
					CopyFile(localPath, Combine(workingCopy.BasePath, file));
				} else {
					DeleteFile(Combine(workingCopy.BasePath, file));
				}
				repository.RemoveLock(JoinPath(path, file));
			}
			workingCopy.Save(workingCopy.Uri, revision);
			return revision;
		}

		/// <summary>
		/// Stores the folder's files at a new location of the repository as a new revision, and makes the folder a
		/// working copy of it.
		/// </summary>
		public int Import(string localPath, Uri sourceControlUri, string logMessage = null) {
			Repository repository = GetRepository(sourceControlUri, out string path);
			if (repository.Exists(repository.HeadRevision, path)) {
				throw new SourceControlOperationIllegalUrlException($"'{sourceControlUri}' already exists.",
					sourceControlUri.ToString());
			}
			int revision = repository.CreateRevision(tree => CopyFolder(localPath, Combine(tree, path)), logMessage,
				_userName);
			var workingCopy = new WorkingCopy(Path.GetFullPath(localPath), string.Empty);
			WriteWorkingCopyBase(workingCopy, repository.GetItemPath(revision, path), true);
			workingCopy.Save(sourceControlUri, revision);
			return revision;
		}

		/// <summary>
		/// Removes the locks under the URI on items that the revision no longer holds.
		/// </summary>
		public void UnlockDeletedItems(Uri sourceControlUri, int revisionNumber) {
			Repository repository = GetRepository(sourceControlUri, out string path);
			foreach (string lockedPath in repository.GetLockedPaths(path)) {
				if (!repository.Exists(revisionNumber, lockedPath)) {
					repository.RemoveLock(lockedPath);
				}
			}
		}

		/// <summary>
		/// Locks the files for the current user; with <paramref name="isForceLock"/> nothing is locked when one of
		/// them is locked by another user, without it such locks are taken over.
		/// </summary>
		public bool Lock(ICollection<string> localFilePaths, bool isForceLock = false) {
			var items = localFilePaths.Select(file => {
				Repository repository = GetRepository(GetWorkingCopy(file), out string path);
				return (repository, path);
			}).ToList();
			if (isForceLock && items.Any(item => {
				string owner = item.repository.GetLockOwner(item.path);
				return owner != null && owner != _userName;
			})) {
				return false;
			}
			items.ForEach(item => item.repository.SetLock(item.path, _userName));
			return true;
		}

		/// <inheritdoc />
		public bool Lock(string localFilePath, bool isForceLock = false) {
			throw new NotSupportedException("The library does not lock single files.");
		}

		/// <summary>
		/// Removes the current user's locks on the files; false when one of them is locked by another user.
		/// </summary>
		public bool Unlock(IEnumerable<string> localFilePaths) {
			bool result = true;
			foreach (string file in localFilePaths) {
				Repository repository = GetRepository(GetWorkingCopy(file), out string path);
				string owner = repository.GetLockOwner(path);
				if (owner == _userName) {
					repository.RemoveLock(path);
				} else if (owner != null) {
					result = false;
				}
			}
			return result;
		}

		/// <inheritdoc />
		public bool UnlockContent(string workingCopyPath) {
			return UnlockContent(new[] { workingCopyPath });
		}

		/// <summary>
		/// Removes the current user's locks under the working copy paths; false when another user holds one there.
		/// A path that is not a working copy holds no locks.
		/// </summary>
		public bool UnlockContent(ICollection<string> workingCopyPaths) {
			bool result = true;
			foreach (string workingCopyPath in workingCopyPaths.Where(path => FindWorkingCopyRoot(path) != null)) {
				Repository repository = GetRepository(GetWorkingCopy(workingCopyPath), out string path);
				foreach (string lockedPath in repository.GetLockedPaths(path)) {
					if (repository.GetLockOwner(lockedPath) == _userName) {
						repository.RemoveLock(lockedPath);
					} else {
						result = false;
					}
				}
			}
			return result;
		}

		/// <inheritdoc />
		public bool Exists(Uri sourceControlFileUri) {
			Repository repository = GetRepository(sourceControlFileUri, out string path);
			return repository.Exists(repository.HeadRevision, path);
		}

		/// <inheritdoc />
		public void Add(string workingCopyFilePath) {
			throw new NotSupportedException("The library does not add files: a commit takes new files itself.");
		}

		/// <summary>
		/// Moves a file or folder of the working copy; the next commit stores it at the new place.
		/// </summary>
		public void Move(string sourcePath, string targetPath) {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath)));
			if (Directory.Exists(sourcePath)) {
				Directory.Move(sourcePath, targetPath);
			} else {
				File.Move(sourcePath, targetPath);
			}
		}

		/// <inheritdoc />
		public bool GetIsLocked(string localFilePath) {
			throw new NotSupportedException("The library does not ask for the lock of a file.");
		}

		/// <inheritdoc />
		public bool GetIsLockedByCurrentUser(string localFilePath) {
			throw new NotSupportedException("The library does not ask for the lock of a file.");
		}

		/// <inheritdoc />
		public bool GetIsLockedByOtherUser(string localFilePath) {
			Repository repository = GetRepository(GetWorkingCopy(localFilePath), out string path);
			string owner = repository.GetLockOwner(path);
			return owner != null && owner != _userName;
		}

		/// <summary>
		/// Returns the versioned files of the item; throws <see cref="SourceControlLockException"/> when another user
		/// locks one of them.
		/// </summary>
		public ICollection<string> GetLocalFilePathsForLock(string workingCopyPath, string itemLocalPath,
				string itemName) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			Repository repository = GetRepository(workingCopy, out string path);
			string itemPath = GetWorkingCopy(itemLocalPath).RelativePath;
			var files = new List<string>();
			foreach (string file in ListFiles(workingCopy.BasePath).Where(file => IsUnder(file, itemPath))) {
				string owner = repository.GetLockOwner(JoinPath(path, file));
				if (owner != null && owner != _userName) {
					throw new SourceControlLockException($"'{itemName}' is locked by {owner}.", itemName, owner);
				}
				files.Add(Combine(workingCopy.RootPath, file));
			}
			return files;
		}

		/// <inheritdoc />
		public IEnumerable<string> GetLocalFilePathsLockedByCurrentUser(string workingCopyPath) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			return GetPathsLockedByCurrentUser(workingCopy).Select(file => Combine(workingCopy.RootPath, file)).ToList();
		}

		/// <inheritdoc />
		public bool GetIsFilesHaveForeignLock(string workingCopyPath) {
			Repository repository = GetRepository(GetWorkingCopy(workingCopyPath), out string path);
			return repository.GetLockedPaths(path).Any(lockedPath => repository.GetLockOwner(lockedPath) != _userName);
		}

		/// <inheritdoc />
		public int GetHeadRevisionNumber(Uri sourceControlUri) {
			return GetRepository(sourceControlUri, out _).HeadRevision;
		}

		/// <summary>
		/// Gives the working copy's files back the content of its tree and removes the files added to it.
		/// </summary>
		public bool Revert(string workingCopyPath) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			foreach (string file in ListFiles(workingCopy.BasePath).Union(ListFiles(workingCopy.RootPath))
					.Where(file => IsUnder(file, workingCopy.RelativePath))) {
				string basePath = Combine(workingCopy.BasePath, file);
				string localPath = Combine(workingCopy.RootPath, file);
				if (File.Exists(basePath)) {
					CopyFile(basePath, localPath);
				} else {
					DeleteFile(localPath);
				}
			}
			HashSet<string> conflicts = workingCopy.Conflicts;
			conflicts.RemoveWhere(file => IsUnder(file, workingCopy.RelativePath));
			workingCopy.Save(workingCopy.Uri, workingCopy.Revision, conflicts);
			return true;
		}

		/// <inheritdoc />
		public IEnumerable<string> GetLockedFilesByCurrentUser(string workingCopyPath) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			return GetPathsLockedByCurrentUser(workingCopy)
				.Select(file => AppendPath(workingCopy.Uri, file).ToString()).ToList();
		}

		/// <summary>
		/// Brings the repository's head into the working copy.
		/// </summary>
		public void ApplySourceControlChanges(string workingCopyPath) {
			Update(workingCopyPath);
		}

		/// <inheritdoc />
		public void SetPropertyMimeType(string workingCopyPath) {
			throw new NotSupportedException("The library does not set file properties.");
		}

		/// <inheritdoc />
		public void CreateDirectoryIfNotExist(Uri directoryUri, string logMessage = null) {
			CreateDirectories(new[] { directoryUri }, logMessage);
		}

		/// <inheritdoc />
		public void CreateDirectoriesIfNotExist(ISet<Uri> directoryUries, string logMessage = null) {
			CreateDirectories(directoryUries, logMessage);
		}

		/// <summary>
		/// Resolves the conflicts that updates left in the working copy in favour of the local files, which the next
		/// commit then stores.
		/// </summary>
		public void ProcessWorkingCopyConflicts(string workingCopyPath) {
			WorkingCopy workingCopy = GetWorkingCopy(workingCopyPath);
			HashSet<string> conflicts = workingCopy.Conflicts;
			if (conflicts.RemoveWhere(file => IsUnder(file, workingCopy.RelativePath)) > 0) {
				workingCopy.Save(workingCopy.Uri, workingCopy.Revision, conflicts);
			}
		}

		#endregion

		#region Class: Repository

		/// <summary>
		/// A repository folder: revision trees and locks.
		/// </summary>
		private class Repository
		{

			public Repository(string rootPath) {
				RootPath = rootPath;
			}

			public string RootPath { get; }

			private string RevisionsPath => Path.Combine(RootPath, RevisionsFolderName);

			private string LocksPath => Path.Combine(RootPath, LocksFolderName);

			/// <summary>
			/// The last revision; 0 for a repository without revisions.
			/// </summary>
			public int HeadRevision {
				get {
					if (!Directory.Exists(RevisionsPath)) {
						return 0;
					}
					return Directory.GetDirectories(RevisionsPath)
						.Select(folder => int.TryParse(Path.GetFileName(folder), out int number) ? number : 0)
						.DefaultIfEmpty(0).Max();
				}
			}

			/// <summary>
			/// Finds the repository that holds the URI's path: the nearest folder of the path with revisions, else the
			/// nearest existing folder when it is empty (a new repository).
			/// </summary>
			public static Repository Find(Uri uri, out string path) {
				path = null;
				if (!uri.IsFile) {
					return null;
				}
				string folderPath = Path.GetFullPath(uri.LocalPath).TrimEnd(Path.DirectorySeparatorChar);
				string emptyFolderPath = null;
				for (string current = folderPath; !string.IsNullOrEmpty(current); current = Path.GetDirectoryName(current)) {
					if (Directory.Exists(Path.Combine(current, RevisionsFolderName))) {
						emptyFolderPath = current;
						break;
					}
					if (Directory.Exists(current)) {
						if (Directory.EnumerateFileSystemEntries(current).Any()) {
							break;
						}
						emptyFolderPath = current;
					}
				}
				if (emptyFolderPath == null) {
					return null;
				}
				path = Path.GetRelativePath(emptyFolderPath, folderPath).Replace(Path.DirectorySeparatorChar, '/');
				if (path == ".") {
					path = string.Empty;
				}
				return new Repository(emptyFolderPath);
			}

			public string GetItemPath(int revision, string path) {
				return Combine(Path.Combine(RevisionsPath, revision.ToString()), path);
			}

			public bool Exists(int revision, string path) {
				if (path.Length == 0) {
					return true;
				}
				string itemPath = GetItemPath(revision, path);
				return revision > 0 && (File.Exists(itemPath) || Directory.Exists(itemPath));
			}

			/// <summary>
			/// Stores the head tree changed by <paramref name="change"/> as the next revision and returns its number.
			/// </summary>
			public int CreateRevision(Action<string> change, string logMessage, string author) {
				int headRevision = HeadRevision;
				int revision = headRevision + 1;
				string newTreePath = Path.Combine(RevisionsPath, "." + Guid.NewGuid().ToString("N"));
				CopyFolder(GetItemPath(headRevision, string.Empty), newTreePath);
				change(newTreePath);
				Directory.Move(newTreePath, GetItemPath(revision, string.Empty));
				File.WriteAllText(Path.Combine(RevisionsPath, revision + ".log"),
					author + Environment.NewLine + logMessage);
				return revision;
			}

			private string GetLockFilePath(string path) {
				return Combine(LocksPath, path) + ".lock";
			}

			public string GetLockOwner(string path) {
				string lockFilePath = GetLockFilePath(path);
				return File.Exists(lockFilePath) ? File.ReadAllText(lockFilePath) : null;
			}

			public void SetLock(string path, string owner) {
				string lockFilePath = GetLockFilePath(path);
				Directory.CreateDirectory(Path.GetDirectoryName(lockFilePath));
				File.WriteAllText(lockFilePath, owner);
			}

			public void RemoveLock(string path) {
				DeleteFile(GetLockFilePath(path));
			}

			public IEnumerable<string> GetLockedPaths(string path) {
				return ListFiles(LocksPath)
					.Where(file => file.EndsWith(".lock"))
					.Select(file => file.Substring(0, file.Length - ".lock".Length))
					.Where(lockedPath => IsUnder(lockedPath, path))
					.ToList();
			}

		}

		#endregion

		#region Class: WorkingCopy

		/// <summary>
		/// A working copy: its URI, revision, the tree it was last given and the files left in conflict.
		/// </summary>
		private class WorkingCopy
		{

			public WorkingCopy(string rootPath, string relativePath) {
				RootPath = rootPath;
				RelativePath = relativePath;
				string entriesPath = Path.Combine(FolderPath, EntriesFileName);
				if (File.Exists(entriesPath)) {
					string[] lines = File.ReadAllLines(entriesPath);
					Uri = new Uri(lines[0]);
					Revision = int.Parse(lines[1]);
				}
			}

			public string RootPath { get; }

			/// <summary>
			/// The path that was asked for, relative to the root.
			/// </summary>
			public string RelativePath { get; }

			private string FolderPath => Path.Combine(RootPath, WorkingCopyFolderName);

			public string BasePath => Path.Combine(FolderPath, BaseFolderName);

			public Uri Uri { get; private set; }

			public int Revision { get; private set; }

			public HashSet<string> Conflicts {
				get {
					string conflictsPath = Path.Combine(FolderPath, ConflictsFileName);
					return File.Exists(conflictsPath) ? new HashSet<string>(File.ReadAllLines(conflictsPath))
						: new HashSet<string>();
				}
			}

			public void Save(Uri uri, int revision, IEnumerable<string> conflicts = null) {
				Directory.CreateDirectory(FolderPath);
				File.WriteAllLines(Path.Combine(FolderPath, EntriesFileName), new[] { uri.ToString(), revision.ToString() });
				File.WriteAllLines(Path.Combine(FolderPath, ConflictsFileName), conflicts ?? Conflicts);
				Uri = uri;
				Revision = revision;
			}

		}

		#endregion

	}

	#endregion

}
