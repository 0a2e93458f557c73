/*
 * Declares checksum upkeep for package schemas and resources, plus clearing stored checksums for a
 * set of ids.
 */
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for package data checksum updater manager.
    /// </summary>
    internal interface IChecksumGenerator
    {
        #region Methods: Public

        void UpdateSchemaChecksum(string packageName, string schemaName, Guid schemaId);

        /// <summary>
        /// Takes package, schema, culture, user and manager name along with the resource bytes.
        /// </summary>
        void UpdateResourceChecksum(Guid packageId, Guid schemaId, Guid cultureId, Guid userId, string managerName, byte[] resource);

        void ClearChecksums(IEnumerable<Guid> ids);

        #endregion Methods: Public
    }
}
