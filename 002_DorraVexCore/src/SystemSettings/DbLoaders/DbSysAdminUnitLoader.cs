/*
 * Loads users' admin-unit records from the database. Each record holds the user's connection type
 * and a role list that begins with the user's own id and continues with the ids of the roles the
 * user belongs to. Two query builders share the same joins of membership rows to the member and
 * role units. LoadAll groups the rows of every user into a dictionary, and Load reads the rows of
 * one user. Both pass the grouped data to CreateSysAdminUnit, which replaces the role list for
 * self-service portal users.
 */
namespace DorraVex.Core.SystemSettings.DbLoaders
{
	using DorraVex.Core.DB;
	using DorraVex.Core.SystemSettings.Objects;
	using DorraVex.Common;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	#region Class: DbSysAdminUnitLoader

	internal class DbSysAdminUnitLoader: IDataLoader<Guid, SysAdminUnit>
	{
		#region Constructors: Internal

		internal DbSysAdminUnitLoader(UserConnection userConnection) {
			UserConnection = userConnection;
		}
		#endregion
		
		#region Properties: Private

		private UserConnection UserConnection {
			get;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Joins each membership row to its member unit ("User") and its role unit ("Role"). Roles
		/// whose type is user or self-service portal user are skipped, so only group-like
		/// memberships come back. A user with no such membership gives no rows at all.
		/// </summary>
		private Select BuildAllAdminUnitsQuery() {
			return new Select(UserConnection)
				.Column("User", "Id").As("UserId")
				.Column("User", "ConnectionType").As("ConnectionType")
				.Column("SysAdminUnitInRole", "SysAdminUnitRoleId").As("RoleId")
				.From("SysAdminUnitInRole")
					.InnerJoin("SysAdminUnit").As("User")
						.On("SysAdminUnitInRole", "SysAdminUnitId").IsEqual("User", "Id")
					.InnerJoin("SysAdminUnit").As("Role")
						.On("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("Role", "Id")
				.Where("Role", "SysAdminUnitTypeValue").IsNotEqual(Column.Parameter(SysAdminUnitType.User))
					.And("Role", "SysAdminUnitTypeValue").IsNotEqual(Column.Parameter(SysAdminUnitType.SelfServicePortalUser))
				.OrderByAsc("UserId")
				as Select;
		}

		/// <summary>
		/// Uses the same joins and role-type filter as BuildAllAdminUnitsQuery, narrowed to the
		/// membership rows of one unit id.
		/// </summary>
		private Select BuildAdminUnitQuery(Guid adminUnitId) {
			return new Select(UserConnection)
				.Column("User", "Id").As("UserId")
				.Column("User", "ConnectionType").As("ConnectionType")
				.Column("SysAdminUnitInRole", "SysAdminUnitRoleId").As("RoleId")
				.From("SysAdminUnitInRole")
					.InnerJoin("SysAdminUnit").As("User")
						.On("SysAdminUnitInRole", "SysAdminUnitId").IsEqual("User", "Id")
					.InnerJoin("SysAdminUnit").As("Role")
						.On("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("Role", "Id")
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
					.And("Role", "SysAdminUnitTypeValue").IsNotEqual(Column.Parameter(SysAdminUnitType.User))
					.And("Role", "SysAdminUnitTypeValue").IsNotEqual(Column.Parameter(SysAdminUnitType.SelfServicePortalUser))
				as Select;
		}

		/// <summary>
		/// For an SSP connection type the given roles are ignored, including the user's own id, and
		/// the unit gets only the general root group id. Other types keep the list as built.
		/// </summary>
		private SysAdminUnit CreateSysAdminUnit(Guid userId, UserType connectionType, IEnumerable<Guid> roles) {
			if (connectionType == UserType.SSP) {
				return new SysAdminUnit(userId, connectionType,
					new[] { SysAdminUnit.GeneralRootAdminUnitGroupId });
			}
			return new SysAdminUnit(userId, connectionType, roles.ToArray());
		}

		#endregion

		#region Methods: Public

		[SuppressMessage("Microsoft.StyleCop.CSharp.SpacingRules", "SA1009:ClosingParenthesisMustBeSpacedCorrectly",
			Justification = "Meets the specification")]
		public Dictionary<Guid, SysAdminUnit> LoadAll() {
			var emptySysAdminUnitsQuery = BuildAllAdminUnitsQuery();
			
			// Keyed by user id. The value holds the connection type, read from that user's first
			// row, and the growing role list, seeded with the user's own id.
			var sysAdminUnitsRoles = new Dictionary<Guid, (UserType, List<Guid>)>();
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using IDataReader reader = emptySysAdminUnitsQuery.ExecuteReader(dbExecutor);
				while (reader.Read()) {
					Guid userId = reader.GetColumnValue<Guid>("UserId");
					if (!sysAdminUnitsRoles.TryGetValue(userId, out var userRoles)) {
						var connectionType = reader.GetColumnValue<int>("ConnectionType");
						userRoles = ((UserType)connectionType, new List<Guid> { userId });
						sysAdminUnitsRoles.Add(userId, userRoles);
					}
					// Example: rows (U1, R1), (U1, R2), (U2, R3) give U1 → [U1, R1, R2] and U2 →
					// [U2, R3].
					userRoles.Item2.Add(reader.GetColumnValue<Guid>("RoleId"));
				}
			}
			
			return sysAdminUnitsRoles.ToDictionary(x => x.Key,
					x => CreateSysAdminUnit(x.Key, x.Value.Item1, x.Value.Item2));
		}

		public SysAdminUnit Load(Guid id) {
			var emptySysAdminUnitsQuery = BuildAdminUnitQuery(id);

			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using IDataReader reader = emptySysAdminUnitsQuery.ExecuteReader(dbExecutor);
				// If no qualifying membership row exists, null is returned, even when the unit
				// itself exists.
				if (!reader.Read()) {
					return null;
				}

				var connectionType = (UserType)reader.GetColumnValue<int>("ConnectionType");
				// The first row supplies the connection type and the first role. The list starts
				// with the id so it has the same shape as the lists built in LoadAll.
				var roles = new List<Guid> { id, reader.GetColumnValue<Guid>("RoleId") };
				while (reader.Read()) {
					roles.Add(reader.GetColumnValue<Guid>("RoleId"));
				}

				return CreateSysAdminUnit(id, connectionType, roles);
			}
		}
		#endregion
	}

	#endregion
}
