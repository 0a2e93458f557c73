namespace DorraVex.Core.Packages
{
    using System;
    using DorraVex.Core.Configuration;

    /// <summary>
    /// Looks up schema data descriptors and rows.
    /// </summary>
    internal interface ISchemaDataProvider
    {
        #region Methods: Public

        /// <summary>
        /// Returns data item "SysPackageSchemaData" by identifier.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <returns>Data item.</returns>
        SysPackageSchemaData FindSysPackageSchemaData(Guid id);

        /// <summary>
        /// Takes the uid, not the row id.
        /// </summary>
        PackageSchemaDataDescriptor GetPackageSchemaDataByUId(Guid uid);

        #endregion Methods: Public
    }
}
