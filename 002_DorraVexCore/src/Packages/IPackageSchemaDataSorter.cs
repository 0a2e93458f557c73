/*
 * Declares ordering of schema data: column descriptors become ordered column UIds.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Entities;

	internal interface IPackageSchemaDataSorter
    {
        #region Methods: Public

        IEnumerable<Guid> SortColumns(IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns);

        /// <summary>
        /// Takes column UIds of the type SortColumns returns, so its output can drive the entity
        /// order.
        /// </summary>
        IEnumerable<Entity> SortEntities(IEnumerable<Entity> entities, IEnumerable<Guid> columnUIds);

        #endregion
    }
}
