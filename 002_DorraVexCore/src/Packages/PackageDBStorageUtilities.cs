/*
 * Builds maps from the UId to the database Id of packages or package elements, scoped to one
 * workspace. Three internal methods each pass a table name to one private query, which joins that
 * table to SysPackage and filters on the package's workspace. The public method queries SysPackage
 * directly and defaults to the connection's current workspace. Each map is filled row by row in a
 * reader callback, and a repeated UId overwrites the earlier entry.
 */
namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Data;

	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	#endregion

	/// <summary>
	/// Package storage database handling utilities.
	/// </summary>
	public class PackageDBStorageUtilities
	{

		#region Methods: Private

		/// <summary>
		/// Gets map of package element uId and package element id.
		/// </summary>
		/// <param name="sourceAlias">Source alias.</param>
		/// <returns>Element uId - id map.</returns>
		private static Dictionary<Guid, Guid> GetPackageElementUIdToIdMap(string sourceAlias, UserConnection userConnection,
				Guid workspaceId) {
			// Filled only by the reader callback below, so it is returned empty when no row
			// matches the workspace.
			var schemaUIdtoIdMap = new Dictionary<Guid, Guid>();
			// The source alias doubles as the table name. The inner join drops elements whose
			// SysPackageId has no package row, and the workspace filter applies to the owning
			// package, not to the element.
			new Select(userConnection)
						.Column(sourceAlias, "Id").As("Id")
						.Column(sourceAlias, "UId").As("UId")
					.From(sourceAlias)
						.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual(sourceAlias, "SysPackageId")
					.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(workspaceId))
				.ExecuteReader(dataReader => {
					var schemaUId = DBUtilities.GetColumnValue<Guid>(dataReader, "UId");
					var schemaId = DBUtilities.GetColumnValue<Guid>(dataReader, "Id");
					// Indexer assignment, not Add: a UId returned by two rows keeps the Id of
					// whichever row is read last instead of throwing.
					schemaUIdtoIdMap[schemaUId] = schemaId;
				});
			return schemaUIdtoIdMap;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// These three wrappers differ only in the table passed as sourceAlias, which needs Id, UId
		/// and SysPackageId columns for the shared query.
		/// </summary>
		internal static Dictionary<Guid, Guid> GetSchemaUIdToIdMap(UserConnection userConnection,
				Guid workspaceId) {
			return GetPackageElementUIdToIdMap("SysSchema", userConnection, workspaceId);
		}

		internal static Dictionary<Guid, Guid> GetSchemaDataUIdToIdMap(UserConnection userConnection,
				Guid workspaceId) {
			return GetPackageElementUIdToIdMap("SysPackageSchemaData", userConnection, workspaceId);
		}

		internal static Dictionary<Guid, Guid> GetSqlScriptUIdToIdMap(UserConnection userConnection,
				Guid workspaceId) {
			return GetPackageElementUIdToIdMap("SysPackageSqlScript", userConnection, workspaceId);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets Map of package uId an packages id.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="workspaceId">Workspace id.</param>
		/// <returns>Package uId - id map.</returns>
		public static Dictionary<Guid, Guid> GetPackageUIdToIdMap(UserConnection userConnection,
			Guid? workspaceId = null) {
			var packageUIdToIdMap = new Dictionary<Guid, Guid>();
			// A null workspaceId falls back to userConnection.Workspace.Id, so the connection must
			// then carry a workspace. An explicit id lets a caller read another workspace's
			// packages.
			new Select(userConnection).Column("Id").Column("UId").From("SysPackage").Where("SysWorkspaceId")
				.IsEqual(Column.Parameter(workspaceId ?? userConnection.Workspace.Id))
					.ExecuteReader(dataReader => {
			var packageUId = DBUtilities.GetColumnValue<Guid>(dataReader, "UId");
			var packageId = DBUtilities.GetColumnValue<Guid>(dataReader, "Id");
						// Same rule as the element maps: the last row read wins for a repeated
						// UId.
						packageUIdToIdMap[packageUId] = packageId;
					});
			return packageUIdToIdMap;
		}

		#endregion

	}
}
