/*
 * Declares checking whether a set of packages can be deleted, with an error message out, and
 * deleting one package.
 */
namespace DorraVex.Core.Packages
{
    using System.Collections.Generic;
    using DorraVex.Core.Configuration;

    internal interface IPackageManager
    {

        #region Methods : Public

        bool CanDeletePackages(IEnumerable<SysPackage> packages, out string errorMessage);
        void DeletePackage(SysPackage package);

        #endregion Methods : Public
    }
}
