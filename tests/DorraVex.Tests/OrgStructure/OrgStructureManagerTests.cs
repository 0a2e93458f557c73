namespace DorraVex.Tests.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Core.Users;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Adds roles under parents and a user into them, actualizes the users' roles with the org structure manager and
	/// reads them back, with the change notice reaching the admin unit repository's role cache.
	/// </summary>
	[Collection("AppConnection")]
	public class OrgStructureManagerTests
	{

		private readonly UserConnection _userConnection;

		public OrgStructureManagerTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// A parent of Guid.Empty is written as null, so the unit has no parent role.
		/// </summary>
		private Guid AddAdminUnit(string name, SysAdminUnitType type, Guid parentRoleId) {
			Guid id = Guid.NewGuid();
			new Insert(_userConnection).Into("SysAdminUnit")
				.Set("Id", Column.Parameter(id))
				.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + name))
				.Set("SysAdminUnitTypeValue", Column.Parameter((int)type))
				.Set("ParentRoleId", parentRoleId == Guid.Empty ? Column.Const(null) : Column.Parameter(parentRoleId))
				.Execute();
			return id;
		}

		private void AddUserToRole(Guid userId, Guid roleId) {
			new Insert(_userConnection).Into("SysUserInRole")
				.Set("SysUserId", Column.Parameter(userId))
				.Set("SysRoleId", Column.Parameter(roleId))
				.Execute();
		}

		[Fact]
		public void ActualizeSysAdminUnitInRole_GivesUserRolesWithParents() {
			// Both settings are static: they are saved here and restored in finally.
			bool useManager = GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles;
			bool useGroupCache = GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository;
			GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles = true;
			GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository = true;
			try {
				Guid organisationId = AddAdminUnit("Organisation", SysAdminUnitType.Organisation, Guid.Empty);
				Guid departmentId = AddAdminUnit("Department", SysAdminUnitType.Department, organisationId);
				Guid parentFuncRoleId = AddAdminUnit("Functional parent", SysAdminUnitType.FunctionalRole, Guid.Empty);
				Guid funcRoleId = AddAdminUnit("Functional", SysAdminUnitType.FunctionalRole, parentFuncRoleId);
				Guid userId = AddAdminUnit("User", SysAdminUnitType.User, Guid.Empty);
				AddUserToRole(userId, departmentId);
				AddUserToRole(userId, funcRoleId);
				var repository = CoreApiContainer.Resolve<IAdminUnitRepository>();
				// Before actualizing, the repository's cache lists no one under the organisation.
				Assert.Empty(repository.GetAdminUnitIdsByRoleId(organisationId));
				var manager = new OrgStructureManager(_userConnection);

				Assert.True(manager.ActualizeSysAdminUnitInRole() > 0);

				IEnumerable<Guid> roleIds = manager.GetUserOrgStructureRoleIds(userId);
				// Expected: the user, a fixed role id, the department and its organisation, and
				// the functional role with its parent.
				Assert.Equal(new HashSet<Guid> { userId, new Guid("a29a3ba5-4b0d-de11-9a51-005056c00008"), departmentId,
					organisationId, funcRoleId, parentFuncRoleId }, new HashSet<Guid>(roleIds));
				// The organisation comes from position membership, not from a functional role.
				Assert.True(manager.GetUserHasOrgStructureRole(userId, organisationId, AdminUnitRoleSources.MemberOfPosition));
				Assert.False(manager.GetUserHasOrgStructureRole(userId, organisationId, AdminUnitRoleSources.FunctionalRole));
				// The repository now lists the user under the organisation, so the change notice
				// reached its cache.
				Assert.Equal(new[] { userId }, repository.GetAdminUnitIdsByRoleId(organisationId));
				// A second run finds nothing left to change.
				Assert.Equal(0, manager.ActualizeSysAdminUnitInRole());
			} finally {
				GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles = useManager;
				GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository = useGroupCache;
			}
		}

	}
}
