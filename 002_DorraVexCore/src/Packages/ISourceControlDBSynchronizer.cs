#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using DorraVex.Core.DB;

    /// <summary>
    /// Provides methods for synchronization source control and database.
    /// </summary>
    internal interface ISourceControlDBSynchronizer
    {
        #region Methods: Public

        void UpdatePackageRepositoryRevisionNumber(Guid packageId, int revisionNumber);

        /// <summary>
        /// Clearing works on one package by id.
        /// </summary>
        void ClearIsChangedStatus(Guid packageId);

        void ClearIsLockedStatus(Guid packageId);

        /// <summary>
        /// Checksum updates take a user connection, the collected storage changes and the storage
        /// itself.
        /// </summary>
        void UpdateSchemasChecksum(UserConnection userConnection,
            PackageStorageChangeCollection packageStorageChanges, PackageStorage storage);

        void UpdateResourcesChecksum(UserConnection userConnection,
            PackageStorageChangeCollection packageStorageChanges, PackageStorage storage);

        void ClearElementsIsChangedStatus(ICollection<PackageElementInfo> packageElementsInfo);

        /// <summary>
        /// Takes the lock value plus an isChangedOnly flag for the given elements.
        /// </summary>
        void SetElementsIsLockedStatus(ICollection<PackageElementInfo> packageElementsInfo, bool isLocked, bool isChangedOnly);

        #endregion Methods: Public
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
