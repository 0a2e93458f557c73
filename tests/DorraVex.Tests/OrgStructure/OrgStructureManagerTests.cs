/*
 * Tests the org structure manager and the admin unit repository against rows inserted directly
 * with Insert queries. AddAdminUnit, AddUserToRole and AddContact write raw rows, named with
 * PostgreSqlApp.NamePrefix, without going through entities. The first test has the manager compute
 * a user's roles from those rows, and the second saves a user entity with a listener attached by
 * hand. Each test puts back what it changes: global flags in the first, rows in the second.
 */
namespace DorraVex.Tests.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.Entities;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Core.Users;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Adds roles under parents and a user into them, actualizes the users' roles with the org structure manager and
	/// reads them back, with the change notice reaching the admin unit repository's role cache; a user saved with
	/// another contact is found by that contact alone.
	/// </summary>
	[Collection("AppConnection")]
	public class OrgStructureManagerTests
	{

		private readonly PostgreSqlApp _app;

		private readonly UserConnection _userConnection;

		public OrgStructureManagerTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// A Guid.Empty parent is written as a null constant, so top-level units have no
		/// ParentRoleId.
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

		private Guid AddContact(string name) {
			Guid id = Guid.NewGuid();
			new Insert(_userConnection).Into("Contact")
				.Set("Id", Column.Parameter(id))
				.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + name))
				.Execute();
			return id;
		}

		[Fact]
		public void ActualizeSysAdminUnitInRole_GivesUserRolesWithParents() {
			// Both flags are kept and switched on; the finally block restores them because
			// GlobalAppSettings is shared with other tests.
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
				// Before actualizing, the repository knows no member of the new organisation.
				// After it, the same call returns the user, which shows the change reached the
				// repository's role cache.
				Assert.Empty(repository.GetAdminUnitIdsByRoleId(organisationId));
				var manager = new OrgStructureManager(_userConnection);

				// The first run returns a positive result. The repeat at the end returns 0, so a
				// second pass finds nothing to change.
				Assert.True(manager.ActualizeSysAdminUnitInRole() > 0);

				IEnumerable<Guid> roleIds = manager.GetUserOrgStructureRoleIds(userId);
				// The user's set holds the user, the fixed unit given by its Guid, the department
				// it joined and that department's organisation, plus the functional role and its
				// parent. Parents are reached through ParentRoleId.
				Assert.Equal(new HashSet<Guid> { userId, new Guid("a29a3ba5-4b0d-de11-9a51-005056c00008"), departmentId,
					organisationId, funcRoleId, parentFuncRoleId }, new HashSet<Guid>(roleIds));
				// The organisation reaches the user through the department, so its source is
				// MemberOfPosition and not FunctionalRole.
				Assert.True(manager.GetUserHasOrgStructureRole(userId, organisationId, AdminUnitRoleSources.MemberOfPosition));
				Assert.False(manager.GetUserHasOrgStructureRole(userId, organisationId, AdminUnitRoleSources.FunctionalRole));
				Assert.Equal(new[] { userId }, repository.GetAdminUnitIdsByRoleId(organisationId));
				Assert.Equal(0, manager.ActualizeSysAdminUnitInRole());
			} finally {
				GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles = useManager;
				GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository = useGroupCache;
			}
		}

		/// <summary>
		/// The user's listener is attached to the saved entity as the entity event dispatcher attaches it, since
		/// SysAdminUnit is a core schema here.
		/// </summary>
		[Fact]
		public void SavedUserWithOtherContact_IsNotFoundByOldContact() {
			Guid oldContactId = AddContact("Old contact");
			Guid newContactId = AddContact("New contact");
			Entity user = null;
			try {
				// Created with the old contact, so the repository finds the user by that contact
				// before the change.
				user = _app.CreateUser("Contact change", contactId: oldContactId);
				var repository = CoreApiContainer.Resolve<IAdminUnitRepository>();
				Assert.Equal(user.PrimaryColumnValue, repository.GetAdminUnitIdByContactId(oldContactId));
				// Attached before SetColumnValue and Save, so the update this save raises reaches
				// the listener.
				user.Updated += new SysAdminUnitListener().OnUpdated;
				user.SetColumnValue("ContactId", newContactId);

				Assert.True(user.Save());

				// After the save, the old contact maps to Guid.Empty and to no culture, and the
				// new contact maps to the same user.
				Assert.Equal(Guid.Empty, repository.GetAdminUnitIdByContactId(oldContactId));
				Assert.Null(repository.FindCultureByContactId(oldContactId));
				Assert.Equal(user.PrimaryColumnValue, repository.GetAdminUnitIdByContactId(newContactId));
			} finally {
				// user stays null if CreateUser threw; the two contacts are deleted either way.
				if (user != null) {
					new Delete(_userConnection).From("SysAdminUnit")
						.Where("Id").IsEqual(Column.Parameter(user.PrimaryColumnValue)).Execute();
				}
				new Delete(_userConnection).From("Contact")
					.Where("Id").In(Column.Parameters(oldContactId, newContactId)).Execute();
			}
		}

	}
}
