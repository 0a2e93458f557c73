namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DB;

	#region Interface: IOrgStructureManager

	/// <summary>
	/// Manages the roles of users in the organizational structure.
	/// </summary>
	public interface IOrgStructureManager
	{

		#region Methods: Public

		/// <summary>
		/// Actualizes the roles of all users; returns the number of users whose roles changed.
		/// </summary>
		int ActualizeSysAdminUnitInRole();

		/// <summary>
		/// Actualizes the roles of the user; returns the number of users whose roles changed.
		/// </summary>
		/// <param name="userId">User id.</param>
		int ActualizeSysAdminUnitInRoleByUserId(Guid userId);

		/// <summary>
		/// Returns whether the user has the role from the sources given.
		/// </summary>
		bool GetUserHasOrgStructureRole(Guid userId, Guid roleId, AdminUnitRoleSources roleSources);

		/// <summary>
		/// Returns whether the user has the role.
		/// </summary>
		bool GetUserHasOrgStructureRole(Guid userId, Guid roleId);

		/// <summary>
		/// Returns the ids of the roles of the user from the sources given.
		/// </summary>
		IEnumerable<Guid> GetUserOrgStructureRoleIds(Guid userId, AdminUnitRoleSources roleSources);

		/// <summary>
		/// Returns the ids of the roles of the user.
		/// </summary>
		IEnumerable<Guid> GetUserOrgStructureRoleIds(Guid userId);

		/// <summary>
		/// Returns the number of manager roles with a functional parent role.
		/// </summary>
		int GetManagerWithFunctionalParentRoleCount();

		#endregion

	}

	#endregion

}
