/*
 * Moves package elements from one package to another. When file design mode is on, it then writes
 * the packages out to the file system. Moving selected elements goes straight to the element
 * utilities. Moving all elements refuses to run while ReadPackageUIdFromMetadata is on. It can
 * first copy the source package's dependencies to the target through the dependency manager, then
 * performs the move. The file export runs after each move, so it reflects the new placement.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using DorraVex.Core.PackageHierarchy;

	#endregion

	/// <summary>
	/// Mover package elements.
	/// </summary>
	internal class PackageElementsMigrator : IPackageElementsMigrator
	{
		private readonly IPackageElementUtilities _packageElementUtilities;
		private readonly IPackageHierarchyManager _packageHierarchyManager;
		private readonly IPackageValidator _packageValidator;
		private readonly IPackageStorageFactory _packageStorageFactory;
		private readonly IPackageProvider _packageProvider;
		private readonly IPackageDependencyManager _packageDependencyManager;
		private readonly IPackageInstallUtilities _packageInstallUtilities;

		/// <summary>
		/// Text of the exception MoveAllPackageElements throws when that setting is true.
		/// </summary>
		private readonly string _featureExceptionMessage =
			$"The feature value '{nameof(GlobalAppSettings.ReadPackageUIdFromMetadata)}' must be false";

		#region Constructors: Internal

		internal PackageElementsMigrator(IPackageElementUtilities packageElementUtilities,
				IPackageHierarchyManager packageHierarchyManager, IPackageValidator packageValidator,
				IPackageStorageFactory packageStorageFactory, IPackageProvider packageProvider,
				IPackageDependencyManager packageDependencyManager, IPackageInstallUtilities packageInstallUtilities) {
			_packageElementUtilities = packageElementUtilities;
			_packageHierarchyManager = packageHierarchyManager;
			_packageValidator = packageValidator;
			_packageStorageFactory = packageStorageFactory;
			_packageProvider = packageProvider;
			_packageDependencyManager = packageDependencyManager;
			_packageInstallUtilities = packageInstallUtilities;
		}

		#endregion

		#region Methods: Private

		private void SpecifyTargetPackageDependencies(
				Guid sourcePackageUId, Guid targetPackageUId) {
			// A separate storage object, loaded here only to read the source package's
			// dependencies; AddPackageDependencies loads its own.
			var packageStorage = _packageStorageFactory.Create();
			packageStorage.Load();
			var sourcePackage = packageStorage.FindPackageByUId(sourcePackageUId);
			// For the custom package, the hierarchy manager narrows the list to leaf packages. Any
			// other source has its direct DependsOn list copied as is.
			var dependencies = sourcePackageUId == _packageProvider.GetCustomPackageUId()
				? _packageHierarchyManager.GetLeafPackages(sourcePackage.DependsOn)
				: sourcePackage.DependsOn;
			// Drops the source and target themselves. For example, if source A depends on B and
			// target T, moving to T keeps only B.
			dependencies = dependencies.Where(e => e.UId != sourcePackageUId && e.UId != targetPackageUId);
			// AddPackageDependencies rejects an empty list, so the call is skipped when nothing
			// remains.
			if (dependencies.Any()) {
				_packageDependencyManager.AddPackageDependencies(targetPackageUId,
					dependencies.Select(e => e.UId));
			}
		}

		private void LoadPackagesToFileSystem() {
			// Does nothing unless file design mode is enabled.
			if (GlobalAppSettings.IsFileDesignModeEnabled) {
				_packageInstallUtilities.LoadPackagesToFileSystem(null, false);
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// <see cref="IPackageElementsMigrator.MovePackageElements"/>
		/// </summary>
		public void MovePackageElements(IEnumerable<Guid> elementUIds, Guid sourcePackageUId, Guid targetPackageUId,
				bool validatePackages) {
			_packageElementUtilities.MovePackageElements(elementUIds, sourcePackageUId, targetPackageUId,
				validatePackages);
			LoadPackagesToFileSystem();
		}

		/// <summary>
		/// <see cref="IPackageElementsMigrator.MoveAllPackageElements"/>
		/// </summary>
		public void MoveAllPackageElements(Guid sourcePackageUId, Guid targetPackageUId,
				bool specifyDependencies, bool validatePackages) {
			// Checked before any dependency change, so nothing is altered when the setting is on.
			if (GlobalAppSettings.ReadPackageUIdFromMetadata) {
				throw new Exception(_featureExceptionMessage);
			}
			// Dependencies are set up first, and a validation failure there throws before any
			// element is moved.
			if (specifyDependencies) {
				SpecifyTargetPackageDependencies(sourcePackageUId, targetPackageUId);
			}
			_packageElementUtilities.MoveAllPackageElements(sourcePackageUId, targetPackageUId, validatePackages);
			LoadPackagesToFileSystem();
		}

		#endregion

	}
}
