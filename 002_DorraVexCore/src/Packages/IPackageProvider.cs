/*
 * Declares package lookups by name, id and UId, returning either SysPackage entities or Package
 * descriptors, plus package creation and checks.
 */
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using DorraVex.Core.Configuration;
    using DorraVex.Core.Entities;

    /// <summary>
    /// Provides methods for getting package information.
    /// </summary>
    internal interface IPackageProvider
    {
        #region Methods: Public

        bool GetIsPackageForeignByUId(Guid uid);

        Guid GetCustomPackageUId();

        string GetPackageNameById(Guid packageId);

        IEnumerable<string> GetPackageNames();

        SysPackage CreatePackage();

        /// <summary>
        /// Both FindPackage and GetPackage take a name; they are separate members for the same
        /// lookup key.
        /// </summary>
        SysPackage FindPackage(string name);

        SysPackage GetPackage(string name);

        /// <summary>
        /// Descriptors can be found by UId or by id, two distinct Guids.
        /// </summary>
        Package FindPackageDescriptorByUId(Guid packageUId);

        Package FindPackageDescriptorById(Guid packageId);

        /// <summary>
        /// Takes several UIds and returns a single bool.
        /// </summary>
        bool Exists(IEnumerable<Guid> packageUIds);

        #endregion Methods: Public
    }
}
