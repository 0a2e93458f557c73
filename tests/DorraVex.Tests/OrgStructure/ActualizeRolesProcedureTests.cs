/*
 * Builds a small org structure in SysAdminUnit and its link tables: an organisation with a
 * department and a managers role, a functional role, and three users. It actualizes roles with the
 * default settings, then checks the resulting roles through the manager's queries. Finally it
 * switches a global setting to the manager path and expects the same call to return 0. Every unit
 * name starts with NamePrefix, so the fixture deletes the units at the end.
 */
namespace DorraVex.Tests.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// With the default settings the users' roles are actualized by the database procedures
	/// (tsp_ActualizeAdminUnitInRole, tsp_ActualizeUserRoles); they give what the in-memory org structure manager gives,
	/// for a manager of a department and for an employee who delegated its rights to another user.
	/// </summary>
	[Collection("AppConnection")]
	public class ActualizeRolesProcedureTests
	{

		private readonly UserConnection _userConnection;

		public ActualizeRolesProcedureTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Guid.Empty as parent stands for a unit without a parent role; the prefixed name marks
		/// the row for the fixture's cleanup.
		/// </summary>
		private Guid AddAdminUnit(string name, SysAdminUnitType type, Guid parentRoleId) {
			Guid id = Guid.NewGuid();
			new Insert(_userConnection).Into("SysAdminUnit").Set("Id", Column.Parameter(id))
				.Set("Name", Column.Parameter(PostgreSqlApp.NamePrefix + "Procedure " + name))
				.Set("SysAdminUnitTypeValue", Column.Parameter((int)type))
				.Set("ParentRoleId", Column.Parameter(parentRoleId)).Execute();
			return id;
		}

		/// <summary>
		/// Writes one link row of two ids into any table, with no other columns set.
		/// </summary>
		private void Add(string tableName, string firstColumn, Guid firstId, string secondColumn, Guid secondId) {
			new Insert(_userConnection).Into(tableName).Set(firstColumn, Column.Parameter(firstId))
				.Set(secondColumn, Column.Parameter(secondId)).Execute();
		}

		[Fact]
		public void ActualizeSysAdminUnitInRole_ProceduresGiveRolesOfOrgStructureManager() {
			Guid organisationId = AddAdminUnit("Organisation", SysAdminUnitType.Organisation, Guid.Empty);
			Guid departmentId = AddAdminUnit("Department", SysAdminUnitType.Department, organisationId);
			Guid managerRoleId = AddAdminUnit("Managers", SysAdminUnitType.Manager, organisationId);
			Guid funcRoleId = AddAdminUnit("Functional", SysAdminUnitType.FunctionalRole, Guid.Empty);
			Guid managerId = AddAdminUnit("Manager", SysAdminUnitType.User, Guid.Empty);
			Guid employeeId = AddAdminUnit("Employee", SysAdminUnitType.User, Guid.Empty);
			Guid granteeId = AddAdminUnit("Grantee", SysAdminUnitType.User, Guid.Empty);
			// The manager belongs to the managers role and the employee to the department; the
			// department carries the functional role; the employee grants rights to the grantee.
			Add("SysUserInRole", "SysUserId", managerId, "SysRoleId", managerRoleId);
			Add("SysUserInRole", "SysUserId", employeeId, "SysRoleId", departmentId);
			Add("SysFuncRoleInOrgRole", "OrgRoleId", departmentId, "FuncRoleId", funcRoleId);
			Add("SysAdminUnitGrantedRight", "GrantorSysAdminUnitId", employeeId, "GranteeSysAdminUnitId", granteeId);
			var manager = new OrgStructureManager(_userConnection);

			// A positive count shows that the procedure path changed rows.
			Assert.True(manager.ActualizeSysAdminUnitInRole() > 0);

			// The manager's roles are compared as a set, so order and duplicates do not matter;
			// the set includes the department, its functional role, the employee and a fixed role
			// id.
			Assert.Equal(new HashSet<Guid> { managerId, new Guid("a29a3ba5-4b0d-de11-9a51-005056c00008"), managerRoleId,
				organisationId, departmentId, funcRoleId, employeeId },
				new HashSet<Guid>(manager.GetUserOrgStructureRoleIds(managerId)));
			Assert.True(manager.GetUserHasOrgStructureRole(managerId, employeeId, AdminUnitRoleSources.DelegatedByPosition));
			// The grantee gets the functional role and the employee through delegation, with the
			// matching role sources.
			Assert.True(manager.GetUserHasOrgStructureRole(granteeId, funcRoleId, AdminUnitRoleSources.FunctionalRole));
			Assert.True(manager.GetUserHasOrgStructureRole(granteeId, employeeId, AdminUnitRoleSources.DelegatedByUser));
			// The setting is static and process-wide, so it is saved and restored in finally to
			// keep it from leaking into the other tests of the collection.
			bool useManager = GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles;
			GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles = true;
			try {
				Assert.Equal(0, manager.ActualizeSysAdminUnitInRole());
			} finally {
				GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles = useManager;
			}
		}

	}
}
