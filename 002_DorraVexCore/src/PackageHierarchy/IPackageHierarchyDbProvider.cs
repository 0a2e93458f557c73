/*
 * Declares database access for package hierarchy: reading packages, their dependencies and stored
 * hierarchy rows, then saving a difference of rows.
 */
namespace DorraVex.Core.PackageHierarchy
{
    using System.Collections.Generic;
    using DorraVex.Core.Entities;
    using DorraVex.Core.PackageHierarchy.Dtos;

    internal interface IPackageHierarchyDbProvider
    {
        #region Methods: Public

        EntityCollection GetSysPackages();

        EntityCollection GetSysPackageDependencies();

        HashSet<SysPackageHierarchyDto> GetSysPackageHierarchies();

        /// <summary>
        /// Deletions and insertions arrive as separate sequences, and the result is an int.
        /// </summary>
        int SaveDiffSysPackageHierarchiesInDb(IEnumerable<SysPackageHierarchyDto> deletePackageHierarchies,
            IEnumerable<SysPackageHierarchyDto> insertPackageHierarchies);

        void DeleteOldSysPackageHierarchies();

        #endregion Methods: Public
    }
}
