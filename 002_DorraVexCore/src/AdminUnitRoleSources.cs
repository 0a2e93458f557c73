namespace DorraVex.Core
{
	using System;

	#region Enum: AdminUnitRoleSources

	/// <summary>
	/// Sources of the membership of an administration unit in a role.
	/// </summary>
	[Flags]
	public enum AdminUnitRoleSources
	{
		/// <summary>
		/// No source.
		/// </summary>
		None = 0,

		/// <summary>
		/// The unit itself.
		/// </summary>
		Self = 1,

		/// <summary>
		/// Membership set directly.
		/// </summary>
		Manual = 2,

		/// <summary>
		/// Role above a role of the unit in the hierarchy.
		/// </summary>
		Inherited = 4,

		/// <summary>
		/// Role of a subordinate of a manager.
		/// </summary>
		ManagerInherited = 8,

		/// <summary>
		/// Role delegated by another user.
		/// </summary>
		UserDelegated = 16,

		/// <summary>
		/// Functional role of an organizational role of the unit.
		/// </summary>
		FuncRoleFromOrgRole = 32,

		/// <summary>
		/// The unit itself, created by the administrator.
		/// </summary>
		CreatedByAdmin = Self,

		/// <summary>
		/// Membership through an organizational position.
		/// </summary>
		MemberOfPosition = Manual | Inherited,

		/// <summary>
		/// Functional role.
		/// </summary>
		FunctionalRole = FuncRoleFromOrgRole,

		/// <summary>
		/// Role delegated by a user.
		/// </summary>
		DelegatedByUser = UserDelegated,

		/// <summary>
		/// Role received through a managed position.
		/// </summary>
		DelegatedByPosition = ManagerInherited,

		/// <summary>
		/// All role sources.
		/// </summary>
		AllRoleSources = Self | Manual | Inherited | ManagerInherited | UserDelegated | FuncRoleFromOrgRole,

		/// <summary>
		/// Membership read without its source.
		/// </summary>
		MemberOfUserRoles = 64,

		/// <summary>
		/// All sources.
		/// </summary>
		All = AllRoleSources | MemberOfUserRoles
	}

	#endregion

}
