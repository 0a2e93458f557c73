namespace DorraVex.Core.Packages
{

	#region Using Directives

	using System;
	using System.Collections.Generic;

	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Represents the methods for dealing with <see cref="PackageStorage"/> service.
	/// </summary>
	public static class PackageUtilities
	{

		#region Methods: Private

		private static void SetDescriptorNotModifiedAndUnlocked(this Descriptor source) {
			// Flags are written only when set, avoiding setter work on descriptors that are
			// already clean.
			if (source.IsModifiedByUser) {
				source.IsModifiedByUser = false;
			}
			if (source.IsLocked) {
				source.IsLocked = false;
			}
		}

		private static void SetDescriptorsNotModifiedAndUnlocked<T>(this IEnumerable<T> source)
			where T: Descriptor {
			foreach (T descriptor in source) {
				SetDescriptorNotModifiedAndUnlocked(descriptor);
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Sets state specified to the packages with specified install type.
		/// </summary>
		/// <param name="source">Source package storage.</param>
		/// <param name="state">New state object.</param>
		/// <param name="installType">Install type of the packages.</param>
		/// <exception cref="ArgumentNullOrEmptyException"><code>source</code> is <code>null</code>.</exception>
		public static void SetPackagesStateByInstallType(this PackageStorage source, PackageStorageObjectState state,
				SysPackageInstallType installType) {
			if (source == null) {
				// Only source is checked; packages and their states are used as given.
				throw new ArgumentNullOrEmptyException("source");
			}
			foreach (var package in source.Packages) {
				if (package.InstallType == installType) {
					package.State = state;
				}
			}
		}

		/// <summary>
		/// Sets state specified to the packages that satisfy specified condition.
		/// </summary>
		/// <param name="source">Source package storage.</param>
		/// <param name="state">New state object.</param>
		/// <param name="getIsPackageCondition">Condition the package must satisfy.</param>
		/// <exception cref="ArgumentNullOrEmptyException"><code>source</code> is <code>null</code>.</exception>
		public static void SetPackageStateByCondition(this PackageStorage source, PackageStorageObjectState state,
			Func<Package, bool> getIsPackageCondition) {
			if (source == null) {
				throw new ArgumentNullOrEmptyException("source");
			}
			foreach (var package in source.Packages) {
				// A null condition makes this throw on the first package.
				if (getIsPackageCondition(package)) {
					package.State = state;
				}
			}
		}

		/// <summary>
		/// Clears modified and locked flags on each package and on its schemas, data, SQL scripts
		/// and reference assemblies.
		/// </summary>
		public static void SetPackagesNotModifiedAndUnlocked(this PackageStorage source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			foreach (Package package in source.Packages) {
				SetDescriptorNotModifiedAndUnlocked(package);
				SetDescriptorsNotModifiedAndUnlocked(package.Schemas);
				SetDescriptorsNotModifiedAndUnlocked(package.PackageData);
				SetDescriptorsNotModifiedAndUnlocked(package.SqlScripts);
				SetDescriptorsNotModifiedAndUnlocked(package.ReferenceAssemblies);
			}
		}

		#endregion

	}

}
