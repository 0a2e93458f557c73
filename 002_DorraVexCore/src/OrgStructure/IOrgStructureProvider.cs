namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DB;
	using DorraVex.Core.OrgStructure.Dtos;

	#region Interface: IOrgStructureProvider

	/// <summary>
	/// Reads and writes the data of the organizational structure.
	/// </summary>
	internal interface IOrgStructureProvider
	{

		#region Methods: Public

		/// <summary>
		/// Returns the admin units.
		/// </summary>
		IEnumerable<SysAdminUnitDto> GetSysAdminUnits();

		/// <summary>
		/// Returns the links of users to roles.
		/// </summary>
		IEnumerable<SysUserInRoleDto> GetSysUserInRoles();

		/// <summary>
		/// Returns the rights delegations between admin units.
		/// </summary>
		IEnumerable<SysAdminUnitGrantedRightDto> GetSysAdminUnitGrantedRights();

		/// <summary>
		/// Returns the links of functional roles to organizational roles.
		/// </summary>
		IEnumerable<SysFuncRoleInOrgRoleDto> GetSysFuncRoleInOrgRoles();

		/// <summary>
		/// Returns the stored roles of the users, grouped by user id.
		/// </summary>
		SortedList<Guid, IEnumerable<OrgStructureAdminUnitInRole>> GetSysAdminUnitInRolesGroupedByUserId();

		/// <summary>
		/// Stores the changed roles of the users.
		/// </summary>
		void UpdateUserRoles(Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>> changedUsersRoles);

		/// <summary>
		/// Returns whether the user has the role from the sources given.
		/// </summary>
		bool GetUserHasOrgStructureRole(Guid userId, Guid roleId, AdminUnitRoleSources roleSources);

		/// <summary>
		/// Returns the ids of the roles of the user from the sources given.
		/// </summary>
		IEnumerable<Guid> GetUserOrgStructureRoleIds(Guid userId, AdminUnitRoleSources roleSources);

		/// <summary>
		/// Returns the number of manager roles with a functional parent role.
		/// </summary>
		int GetManagerWithFunctionalParentRoleCount();

		#endregion

	}

	#endregion

}
