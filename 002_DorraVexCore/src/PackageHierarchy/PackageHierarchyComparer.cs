/*
 * Equality comparer for hierarchy rows: two rows match only when the base package, dependency and
 * level are all equal, which makes a level change count as one removed row and one added row.
 */
using System.Collections.Generic;
using DorraVex.Core.PackageHierarchy.Dtos;

namespace DorraVex.Core.PackageHierarchy
{
    internal class PackageHierarchyComparer : IEqualityComparer<SysPackageHierarchyDto>
    {

        #region Methods:Public

        public bool Equals(SysPackageHierarchyDto x, SysPackageHierarchyDto y)
        {
            if (x.BaseSysPackageId == y.BaseSysPackageId && x.DependOnPackageId == y.DependOnPackageId &&
                x.Level == y.Level)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The sum of the three field hashes, so rows that are equal always hash alike.
        /// </summary>
        public int GetHashCode(SysPackageHierarchyDto obj)
        {
            return obj.BaseSysPackageId.GetHashCode() + obj.DependOnPackageId.GetHashCode() +
                   obj.Level.GetHashCode();
        }

        #endregion

    }
}
