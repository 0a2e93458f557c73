namespace DorraVex.Core.Packages
{
    using System;

    /// <summary>
    /// Provides methods for updating packages isChanged flag.
    /// </summary>
    internal interface IPackageContentChanger
    {
        #region Methods: Public

        /// <summary>
        /// Marks the package as changed so the next commit or sync picks it up.
        /// </summary>
        void SetPackageIsChangedById(Guid packageId);

        /// <summary>
        /// Marks only the resource of one schema and culture as changed.
        /// </summary>
        void SetPackageResourceChecksumChanged(Guid packageId, Guid schemaId, Guid cultureId);

        #endregion Methods: Public
    }
}
