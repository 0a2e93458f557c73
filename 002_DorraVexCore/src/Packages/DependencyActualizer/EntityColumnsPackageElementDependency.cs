/*
 * Lists the packages that an entity schema's columns need. For each named column it takes the
 * package of the schema the column was modified in, and for lookup columns it also takes the
 * package of the referenced schema. The results go into a set, so a package needed by several
 * columns appears once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Packages.DependencyActualizer
{
	internal class EntityColumnsPackageElementDependency : IPackageElementDependency
	{

		#region Properties: Public

		public string EntitySchemaName { get; set; }
		public ICollection<string> ColumnPaths { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Only plain column names are resolved; a path containing a dot throws
		/// NotSupportedException, which ends the whole lookup.
		/// </summary>
		private static EntitySchemaColumn GetEntitySchemaColumn(EntitySchema entitySchema, string columnPath)
		{
			if (columnPath.Contains('.')) {
				throw new NotSupportedException("Column paths through referenced schemas are not supported.");
			}
			return entitySchema.Columns.GetByName(columnPath);
		}

		#endregion

		#region Methods: Public

		public ISet<Guid> GetRequiredPackageUIds(AppConnection appConnection)
		{
			var requiredPackagesUIds = new HashSet<Guid>();

			// A missing schema name or an empty column list returns an empty set without touching
			// the schema manager.
			if (EntitySchemaName.IsNullOrEmpty() || ColumnPaths.IsNullOrEmpty()) {
				return requiredPackagesUIds;
			}
			UserConnection userConnection = appConnection.SystemUserConnection;
			EntitySchemaManager entitySchemaManager = userConnection.EntitySchemaManager;
			EntitySchema entitySchema = entitySchemaManager.GetInstanceByName(EntitySchemaName);
			foreach (string columnPath in ColumnPaths)
			{
				EntitySchemaColumn column = GetEntitySchemaColumn(entitySchema, columnPath);
				requiredPackagesUIds.Add(entitySchemaManager.GetPackageUIdBySchemaUId(column.ModifiedInSchemaUId, userConnection));
				if (column.IsLookupType)
				{
					requiredPackagesUIds.Add(entitySchemaManager.GetPackageUIdBySchemaUId(column.ReferenceSchemaUId, userConnection));
				}
			}
			return requiredPackagesUIds;
		}
		#endregion
	}
}
