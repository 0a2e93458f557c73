/*
 * Sends a package's working copy to source control, either as a commit to an existing remote
 * package or as a first import. Import places the working copy at the package's remote URI,
 * applies source-control changes, commits, creates the branches and tags folders under the package
 * root and unlocks the content. A commit covers either the whole package working copy or only its
 * descriptor plus the paths of changed elements, and then unlocks items deleted at the new
 * revision as well as the local content. Remote URIs come from the auth manager and URI generator,
 * using the package's repository id, name and version.
 */
using DorraVex.Common;
using DorraVex.Core.Configuration;
using System.Collections.Generic;

namespace DorraVex.Core.Packages
{
	internal class ConfigurationSourceControlManager : ISourceControlPackageCommiter
	{
		#region Fields: Private

		private readonly ISourceControlManager _sourceControlManager;
		private readonly BasePackageUriGenerator _uriGenerator;
		private readonly ISourceControlAuthManager _authManager;

		#endregion

		#region Constructors: Public

		public ConfigurationSourceControlManager(ISourceControlManager sourceControlManager, BasePackageUriGenerator uriGenerator
			, ISourceControlAuthManager authManager) {
			ValidateUtilities.CheckArgumentNull(sourceControlManager, nameof(sourceControlManager));
			ValidateUtilities.CheckArgumentNull(uriGenerator, nameof(uriGenerator));
			ValidateUtilities.CheckArgumentNull(authManager, nameof(authManager));
			_sourceControlManager = sourceControlManager;
			_uriGenerator = uriGenerator;
			_authManager = authManager;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds the package root's branches and tags URIs and asks the source control manager to
		/// create whichever of them do not exist.
		/// </summary>
		private void CreateAdditionalRemoteDirectories(System.Uri baseUri, string packageName, string logMessage = null) {
			var packageUri = _uriGenerator.GetPackageRootUri(baseUri, packageName);
			HashSet<System.Uri> directoriesIfNotExist = new HashSet<System.Uri> {
				packageUri.Append(BasePackageUriGenerator.BranchesName),
				packageUri.Append(BasePackageUriGenerator.TagsName)
			};
			_sourceControlManager.CreateDirectoriesIfNotExist(directoriesIfNotExist, logMessage);
		}

		private int Commit(SysPackage package, string workingCopyPath, string commitMessage) {
			// The package's stored revision number is passed in as the working revision that the
			// commit starts from.
			var workingRevision = package.RepositoryRevisionNumber;
			var packageWorkCopyPath =
				SourceControlPathUtilities.GetPackageWorkingCopyPath(workingCopyPath, package.Name);
			var resultRevision = _sourceControlManager.Commit(packageWorkCopyPath, workingRevision, commitMessage);
			var repositoryUri = _authManager.GetUriById(package.SysRepositoryId, package.Name);
			var packageUri = _uriGenerator.GetPackageUri(repositoryUri, package.Name, package.Version);
			// Unlocking uses the revision returned by the commit, so it has to run after the
			// commit.
			_sourceControlManager.UnlockDeletedItems(packageUri, resultRevision);
			_sourceControlManager.UnlockContent(packageWorkCopyPath);
			return resultRevision;
		}

		private int Import(SysPackage package, string workingCopyPath, string commitMessage) {
			var repositoryUri = _authManager.GetUriById(package.SysRepositoryId, package.Name);
			var packageUri = _uriGenerator.GetPackageUri(repositoryUri, package.Name, package.Version);
			var packageWorkCopyPath =
				SourceControlPathUtilities.GetPackageWorkingCopyPath(workingCopyPath, package.Name);
			// The import's revision is the starting revision for the commit that follows
			// ApplySourceControlChanges, and that commit's revision is the value returned.
			var currentRevision = _sourceControlManager.Import(packageWorkCopyPath, packageUri, commitMessage);
			_sourceControlManager.ApplySourceControlChanges(packageWorkCopyPath);
			currentRevision = _sourceControlManager.Commit(packageWorkCopyPath, currentRevision, commitMessage);
			// Branches and tags folders are created only on import, under the package root derived
			// from the repository URI.
			CreateAdditionalRemoteDirectories(repositoryUri, package.Name, commitMessage);
			_sourceControlManager.UnlockContent(packageWorkCopyPath);
			return currentRevision;
		}

		private void AddPackageElementPaths(ICollection<string> paths, string workingCopyPath, string packageName,
				IEnumerable<Descriptor> elementsCollection, PackageStorageObjectType elementType) {
			foreach (Descriptor descriptor in elementsCollection) {
				// Only elements whose state differs from Default add a path, so unchanged elements
				// are left out of the commit.
				if (descriptor.State != PackageStorageObjectState.Default) {
					string elementPath;
					switch (elementType) {
						// Core resources map to a single package-level path built with an empty
						// name, so any number of changed core resources add it once.
						case PackageStorageObjectType.CoreResource: {
							elementPath = SourceControlPathUtilities.GetPackageElementPath(workingCopyPath, packageName,
								string.Empty, PackageStorageObjectType.CoreResource);
							break;
						}
						case PackageStorageObjectType.SchemaResource: {
							var resource = (SchemaResourceDescriptor)descriptor;
							// Strips SchemaManager from the manager name. For example, a resource
							// Foo with manager ClientUnitSchemaManager gives the element name
							// Foo.ClientUnit.
							var resourceManagerName = resource.ManagerName.Replace("SchemaManager", string.Empty);
							elementPath = SourceControlPathUtilities.GetPackageElementPath(
								workingCopyPath, packageName,
								$"{resource.Name}.{resourceManagerName}", PackageStorageObjectType.SchemaResource);
							break;
						}
						default: {
							elementPath = SourceControlPathUtilities.GetPackageElementPath(
								workingCopyPath, packageName, descriptor.Name, elementType);
							break;
						}
					}
					// Several descriptors can map to the same path, so duplicates are skipped.
					if (!paths.Contains(elementPath)) {
						paths.Add(elementPath);
					}
				}
			}
		}

		private int Commit(SysPackage package, Package packageDescriptor, string workingCopyPath, string commitMessage) {
			var packageWorkCopyPath =
				SourceControlPathUtilities.GetPackageWorkingCopyPath(workingCopyPath, package.Name);
			var packageName = package.Name;
			var workingRevision = package.RepositoryRevisionNumber;
			var packageDescriptorPath = SourceControlPathUtilities
				.GetPackageDescriptorPath(workingCopyPath, packageName);
			// The package descriptor file is always in the commit, even when no element changed.
			var paths = new System.Collections.ObjectModel.Collection<string>
			{
				packageDescriptorPath
			};
			AddPackageElementPaths(paths, workingCopyPath, packageName,
				packageDescriptor.Schemas, PackageStorageObjectType.Schema);
			AddPackageElementPaths(paths, workingCopyPath, packageName,
				packageDescriptor.SqlScripts, PackageStorageObjectType.SqlScripts);
			AddPackageElementPaths(paths, workingCopyPath, packageName,
				packageDescriptor.PackageData, PackageStorageObjectType.Data);
			AddPackageElementPaths(paths, workingCopyPath, packageName,
				packageDescriptor.ReferenceAssemblies, PackageStorageObjectType.ReferenceToAssembly);
			AddPackageElementPaths(paths, workingCopyPath, packageName,
				packageDescriptor.SchemaResources, PackageStorageObjectType.SchemaResource);
			AddPackageElementPaths(paths, workingCopyPath, packageName,
				packageDescriptor.CoreResources, PackageStorageObjectType.CoreResource);
			var resultRevision = _sourceControlManager.Commit(packageWorkCopyPath, paths,
				workingRevision, commitMessage);
			var repositoryUri = _authManager.GetUriById(package.SysRepositoryId, packageName);
			var remotePackageUri = _uriGenerator.GetPackageUri(repositoryUri, packageName, package.Version);
			_sourceControlManager.UnlockDeletedItems(remotePackageUri, resultRevision);
			_sourceControlManager.UnlockContent(packageWorkCopyPath);
			return resultRevision;
		}

		#endregion

		#region Methods: Public

		public int CommitPackage(SysPackage package, string packagesCopyPath, string commitMessage = null,
				SourceControlSaveType sourceControlSaveType = SourceControlSaveType.Commit) {
			// Any save type other than Commit takes the import path.
			if (sourceControlSaveType != SourceControlSaveType.Commit) {
				return Import(package, packagesCopyPath, commitMessage);
			}
			return Commit(package, packagesCopyPath, commitMessage);
		}

		public int CommitPackage(SysPackage package, Package packageDescriptor, string packagesCopyPath,
				string commitMessage = null, SourceControlSaveType sourceControlSaveType = SourceControlSaveType.Commit) {
			// As in the other overload, import ignores the descriptor and works on the whole
			// working copy.
			if (sourceControlSaveType != SourceControlSaveType.Commit) {
				return Import(package, packagesCopyPath, commitMessage);
			}
			return Commit(package, packageDescriptor, packagesCopyPath, commitMessage);
		}

		#endregion
	}
}
