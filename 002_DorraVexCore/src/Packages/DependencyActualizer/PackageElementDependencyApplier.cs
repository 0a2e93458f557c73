/*
 * Adds the package dependencies that a package's elements need but the package does not yet
 * declare. ApplyDependencies gathers the required package UIds from every
 * IPackageElementDependency and loads package storage with packages only. It adds the missing
 * dependencies to the target package, marks the package changed, refreshes the hierarchy through
 * the hierarchy manager and saves the storage. Nothing is loaded when no package is required, and
 * nothing is saved when every required package is already declared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.PackageHierarchy;

namespace DorraVex.Core.Packages.DependencyActualizer
{
	internal class PackageElementDependencyApplier : IPackageElementDependencyApplier
	{

		#region Fields:Private

		private readonly AppConnection _appConnection;
		private readonly IPackageStorageFactory _packageStorageFactory;
		private readonly IPackageHierarchyManager _packageHierarchyManager;

		#endregion

		#region Constructors:Public

		public PackageElementDependencyApplier(AppConnection appConnection, IPackageStorageFactory packageStorageFactory,
			IPackageHierarchyManager packageHierarchyManager)
		{
			_appConnection = ValidateUtilities.EnsureDependencyNotNull(appConnection, nameof(appConnection));
			_packageStorageFactory = packageStorageFactory;
			_packageHierarchyManager = packageHierarchyManager;
		}

		#endregion

		#region Methods:Private

		/// <summary>
		/// A union over all element dependencies, so a package required by several elements is
		/// listed once.
		/// </summary>
		private HashSet<Guid> GetPackageDependencies(IEnumerable<IPackageElementDependency> packageElementDependencies)
		{
			var newPackageDependencies = new HashSet<Guid>();
			foreach (var dependency in packageElementDependencies)
			{
				newPackageDependencies.AddRange(dependency.GetRequiredPackageUIds(_appConnection));
			}
			return newPackageDependencies;
		}

		private void AddRequiredPackageDependencies(Guid packageUId, HashSet<Guid> newPackageDependencies)
		{
			if (newPackageDependencies.Count == 0) {
				return;
			}
			PackageStorage packageStorage = _packageStorageFactory.Create();
			packageStorage.LoadOptions.SetLoadOnlyPackagesOptions();
			packageStorage.Load();
			Package currentPackage = packageStorage.GetPackageByUId(packageUId);
			HashSet<Guid> currentDependsOnPackageUIds = currentPackage.GetDependsOnPackageUIds();
			// Keeps only UIds the package does not already declare; for example, required {B, C}
			// with declared {B} adds only C.
			Guid[] required = newPackageDependencies
				.Where(newPackageDependency => !currentDependsOnPackageUIds.Contains(newPackageDependency))
				.ToArray();
			if (required.Length == 0) {
				return;
			}
			foreach (Guid requiredUId in required) {
				currentPackage.AddDependency(packageStorage.GetPackageByUId(requiredUId));
			}
			currentPackage.State = PackageStorageObjectState.Changed;
			currentPackage.IsPackageDescriptorChanged = true;
			_packageHierarchyManager.UpdatePackageHierarchy();
			packageStorage.Save(packageStorage.GetPackageContentProvider());
		}

		#endregion
		
		#region Methods:Public

		/// <summary>
		/// packageUId must be non-empty and dependencies non-null; both are checked before any
		/// dependency is evaluated.
		/// </summary>
		public void ApplyDependencies(Guid packageUId, IEnumerable<IPackageElementDependency> dependencies)
		{
			packageUId.CheckArgumentEmpty(nameof(packageUId));
			dependencies.CheckArgumentNull(nameof(dependencies));
			HashSet<Guid> newPackageDependencies = GetPackageDependencies(dependencies);
			AddRequiredPackageDependencies(packageUId, newPackageDependencies);
		}
		#endregion
	}
}
