namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Stores the lock flag of package elements in the database; locking in version control is
    /// handled by ILockerManager.
    /// </summary>
    internal interface IDBLockerManager
    {
        #region Methods: Public

        /// <summary>
        /// Sets is locked status for elements.
        /// </summary>
        /// <param name="elementIds">Element ids collection.</param>
        /// <param name="isLocked">Element is locked.</param>
        /// <param name="type">Element type.</param>
        void SetElementsIsLockedStatus(IEnumerable<Guid> elementIds, bool isLocked,
            PackageStorageObjectType type);

        /// <summary>
        /// Each method below sets the flag for one element of the named kind.
        /// </summary>
        void SetPackageIsLockedStatus(Guid packageId, bool isLocked);

        void SetSchemaIsLockedStatus(Guid schemaId, bool isLocked);

        void SetAssemblyIsLockedStatus(Guid assemblyId, bool isLocked);

        void SetSqlScriptIsLockedStatus(Guid sqlScriptId, bool isLocked);

        void SetSchemaDataIsLockedStatus(Guid schemaDataId, bool isLocked);

        #endregion Methods: Public
    }
}
