/*
 * Finds the client unit schema's design instance by SchemaUId, and when it has a parent, returns
 * the parent's PackageUId as the single required package. An empty SchemaUId or a schema without a
 * parent gives an empty set.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Packages.DependencyActualizer
{
	internal class SchemaPackageElementDependency : IPackageElementDependency
	{

		#region Properties: Public

		public Guid SchemaUId { get; set; }

		#endregion

		#region Methods:Public

		public ISet<Guid> GetRequiredPackageUIds(AppConnection appConnection)
		{
			var requiredPackagesUIds = new HashSet<Guid>();
			if (SchemaUId.IsEmpty()) {
                return requiredPackagesUIds;
			}
			UserConnection userConnection = appConnection.SystemUserConnection;
			ClientUnitSchema schema = userConnection.ClientUnitSchemaManager.FindDesignInstance(userConnection, SchemaUId);
			if (schema.ParentSchema != null) {
				requiredPackagesUIds.Add(schema.ParentSchema.PackageUId);
			}
			return requiredPackagesUIds;
		}

        #endregion
    }
}
