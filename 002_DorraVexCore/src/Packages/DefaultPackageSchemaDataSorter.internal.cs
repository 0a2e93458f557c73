/*
 * Gives package schema data a deterministic order when SortPackageSchemaDataContent is on (it
 * defaults to the global setting); when it is off, inputs are returned in their given order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DorraVex.Core.Entities;

namespace DorraVex.Core.Packages
{
	internal class DefaultPackageSchemaDataSorter : IPackageSchemaDataSorter
	{
		public IEnumerable<Guid> SortColumns(IEnumerable<PackageSchemaDataColumnDescriptor> descriptorColumns) {
			// Key columns come first, and within each group columns are ordered by ColumnUId.
			IEnumerable<PackageSchemaDataColumnDescriptor> sortedColumns =
				SortPackageSchemaDataContent
					? descriptorColumns.OrderByDescending(a => a.IsKey).ThenBy(a => a.ColumnUId)
					: descriptorColumns;
			return sortedColumns.Select(a => a.ColumnUId);
		}

		public IEnumerable<Entity> SortEntities(IEnumerable<Entity> entities, IEnumerable<Guid> columnUIds) {
			if (!SortPackageSchemaDataContent || !entities.Any()) {
				return entities;
			}
			// Columns are looked up in the first entity's schema, which is used for all entities.
			var entitySchemaColumnCollection = entities.First().Schema.Columns;
			IEnumerable<Entity> sortedEntities = new List<Entity>();
			foreach (var columnUId in columnUIds) {
				var column = entitySchemaColumnCollection.GetByUId(columnUId);
				// Columns whose value type does not implement IComparable are skipped; the first
				// comparable column starts OrderBy and each later one adds ThenBy.
				if (!column.ValueType.GetInterfaces().Contains(typeof(IComparable))) {
					continue;
				}
				if (sortedEntities is IOrderedEnumerable<Entity> orderedEntities) {
					sortedEntities = orderedEntities.ThenBy(a => a.GetColumnValue(column));
				} else {
					sortedEntities = entities.OrderBy(a => a.GetColumnValue(column));
				}
			}
			// If no column was comparable, the empty List was never ordered, so the original
			// entities are returned.
			return sortedEntities is IOrderedEnumerable<Entity> ? sortedEntities : entities;
		}

		public bool SortPackageSchemaDataContent { get; set; } = GlobalAppSettings.SortPackageSchemaDataContent;
	}
}
