namespace DorraVex.Core.PackageHierarchy
{
    using System;
    using System.Collections.Generic;
    using DorraVex.Core.DB;
    using DorraVex.Core.Packages;

    /// <summary>
    /// Provides methods for manage hierarchy of packages.
    /// </summary>
    internal interface IPackageHierarchyManager
    {
        #region Events: Public

        /// <summary>
        /// Occurs before package hierarchy updating. 
        /// </summary>
        event EventHandler<EventArgs> PackageHierarchyUpdating;

        /// <summary>
        /// Occurs after package hierarchy updating.
        /// </summary>
        event EventHandler<PackageHierarchyActualizedEventArgs> PackageHierarchyUpdated;

        #endregion Events: Public

        #region Methods: Public

        /// <summary>
        /// Clears the hierarchy for every package.
        /// </summary>
        void ClearPackageHierarchy();

        /// <summary>
        /// Clears the hierarchy for the one package with this id.
        /// </summary>
        void ClearPackageHierarchy(Guid packageId);

        /// <summary>
        /// Rebuilds the hierarchy and raises PackageHierarchyUpdating before the update and
        /// PackageHierarchyUpdated after it.
        /// </summary>
        void UpdatePackageHierarchy();

        /// <summary>
        /// Does the same rebuild through the given executor, so it can run inside the caller's
        /// database work.
        /// </summary>
        void UpdatePackageHierarchy(DBExecutor dbExecutor);

        /// <summary>
        /// Returns the packages from the input that sit at the ends of the dependency hierarchy.
        /// </summary>
        IEnumerable<Package> GetLeafPackages(IEnumerable<Package> packages);

        #endregion Methods: Public
    }
}
