/*
 * Declares looking up a package's type by UId and resetting its cache.
 */
namespace DorraVex.Core.Packages
{
    using System;

    internal interface IPackageTypeProvider
    {
        #region Methods: Public

        PackageType GetPackageType(Guid packageUId);

        void ResetCache();

        #endregion Methods: Public
    }
}
