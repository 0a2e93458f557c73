/*
 * Adds dependency links to one package and saves them. AddPackageDependencies reloads the storage
 * and resolves the package and each dependency by UId. It links them, skipping self and existing
 * links, then validates the dependency graph of all loaded packages. Only after validation
 * succeeds does it mark the package modified and save. The storage object is created once in the
 * constructor and reused by every call.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Manages package dependencies.
	/// </summary>
	internal class PackageDependencyManager : IPackageDependencyManager
	{
		/// <summary>
		/// Shared across calls; each call runs Load on it before any lookup.
		/// </summary>
		private readonly PackageStorage _packageStorage;
		private readonly IPackageValidator _packageValidator;

		#region Constructors: Internal

		/// <summary>
		/// Initializes a new instance of the <see cref="PackageDependencyManager"/> class.
		/// </summary>
		internal PackageDependencyManager(IPackageStorageFactory packageStorageFactory,
				IPackageValidator packageValidator) {
			ValidateUtilities.CheckArgumentNull(packageStorageFactory, nameof(packageStorageFactory));
			ValidateUtilities.CheckArgumentNull(packageValidator, nameof(packageValidator));

			_packageStorage = packageStorageFactory.Create();
			_packageValidator = packageValidator;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Reached only after validation passes, so a rejected dependency set never gets these
		/// flags.
		/// </summary>
		private void SetPackageModifiedState(Package package) {
			package.State = PackageStorageObjectState.Modified;
			package.IsPackageDescriptorChanged = true;
		}

		private void CheckPackageDependenciesOnAdd(IEnumerable<Package> allPackages, Package package) {
			var messages = new Collection<ItemValidationMessage>();
			// Validates every loaded package, not just the changed one. On failure, the collected
			// messages are joined one per line under a localized header naming the package.
			var result = _packageValidator.ValidatePackagesDependencies(allPackages, messages);
			if (!result) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"PackageDependencyManager.Exception.DependencyCannotBeAdded").Format(package.Name)
					+ Environment.NewLine
					+ string.Join(Environment.NewLine, messages.Select(e => e.Message.Message)));
			}
		}

		private void AddPackageDependency(Package package, Package dependency) {
			// Reference comparison that makes passing the package's own UId, or a dependency
			// already listed, a no-op.
			if (package != dependency && !package.DependsOn.Contains(dependency)) {
				package.AddDependency(dependency);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds package dependencies.
		/// </summary>
		public void AddPackageDependencies(Guid packageUId, IEnumerable<Guid> dependenciesUIds) {
			// An empty Guid and a null or empty dependency list are rejected before anything is
			// loaded.
			ValidateUtilities.CheckArgumentEmpty(packageUId, nameof(packageUId));
			ValidateUtilities.CheckArgumentNullOrEmpty(dependenciesUIds, nameof(dependenciesUIds));

			// Reload so that lookups and validation see the stored state rather than what an
			// earlier call left in memory.
			_packageStorage.Load();
			var package = _packageStorage.FindPackageByUId(packageUId);
			foreach (var dependencyUId in dependenciesUIds) {
				var dependency = _packageStorage.FindPackageByUId(dependencyUId);
				AddPackageDependency(package, dependency);
			}

			CheckPackageDependenciesOnAdd(_packageStorage.Packages, package);

			SetPackageModifiedState(package);

			// Reached only when validation did not throw, so an invalid set is never saved.
			_packageStorage.Save(_packageStorage.GetPackageContentProvider());
		}
		#endregion
	}
}
