/*
 * Declares storing schema data for a package: saving its info and its columns, and loading records
 * through a query with serialized filters.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Entities;

	internal interface ISchemaDataElementUtilities
    {
        #region Methods: Public

        /// <summary>
        /// The returned Guid fits the schemaDataId parameter of the column save.
        /// </summary>
        Guid SavePackageSchemaDataInfo(PackageSchemaDataDescriptor schemaDataDescriptor);

        void SavePackageSchemaDataColumns(Guid schemaDataId, IEnumerable<PackageElementUtilities.SchemaDataColumn> schemaColumns, EntitySchema entitySchema);

        void LoadData(Guid sysSchemaDataId, EntitySchemaQuery query, IEnumerable<Guid> columnUIds, string serializedFilters);

        #endregion
    }
}
