/*
 * Declares moving package elements between packages, either selected elements by UId or all of
 * them.
 */
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    internal interface IPackageElementsMigrator
    {
        #region Methods :Public

        void MovePackageElements(IEnumerable<Guid> elementUIds, Guid sourcePackageUId, Guid targetPackageUId, bool validatePackages);

        /// <summary>
        /// Only the move-all form takes a dependencies flag.
        /// </summary>
        void MoveAllPackageElements(Guid sourcePackageUId, Guid targetPackageUId, bool specifyDependencies, bool validatePackages);

        #endregion
    }
}
