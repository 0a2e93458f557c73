/*
 * Models one user in the org structure and works out every role the user holds, along with how
 * each was reached. GetUserRoles starts from the user's own root, org, func and manager roles and
 * the roles delegated to it. It then adds upper hierarchies, func roles tied to org roles, the
 * roles of users who delegated to this user, and the roles and users found below managed roles.
 * All results go into one dictionary keyed by role id, where each entry's Source gathers flags by
 * bitwise OR. Recursive calls for other users write into that same dictionary.
 */
namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;

	using DorraVex.Common;

	internal class OrgStructureUser : OrgStructureAdminUnit
	{
		#region Properties: Public

		/// <summary>
		/// GetUserRoles only reads these sets; the private setters mean the set instances
		/// themselves are never replaced from outside.
		/// </summary>
		public HashSet<OrgStructureRole> OrgRoles { get; private set; } = new();
		public HashSet<OrgStructureRole> FuncRoles { get; private set; } = new();
		public HashSet<OrgStructureRole> ManagerRoles { get; private set; } = new();
		/// <summary>
		/// Users whose roles this user receives; CalculateDelegatedUsers treats each of them as a
		/// grantor.
		/// </summary>
		public HashSet<OrgStructureUser> DelegatedUsers { get; private set; } = new();
		public HashSet<OrgStructureRole> DelegatedOrgRoles { get; private set; } = new();
		public HashSet<OrgStructureRole> DelegatedFuncRoles { get; private set; } = new();
		public HashSet<OrgStructureRole> DelegatedManagerRoles { get; private set; } = new();

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The name must not be null; rootRole is not checked here, but GetUserRoles passes
		/// RootRole to AddRole, which rejects a null role.
		/// </summary>
		public OrgStructureUser(Guid id, string name, OrgStructureRole rootRole)
			: base(id) {
			ValidateUtilities.CheckArgumentNull(name, nameof(name));
			Name = name;
			RootRole = rootRole;
		}

		#endregion

		#region Properties: Public

		public OrgStructureRole RootRole { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// The first path to reach a role creates its entry and fixes SourceAdminUnitId; later
		/// paths only OR in their flag. For example, a role reached first as Manual and then as
		/// Inherited ends with Source Manual|Inherited and keeps the first path's source unit.
		/// </summary>
		private void AddRole(Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles, OrgStructureAdminUnit role,
				AdminUnitRoleSources rightsSource, OrgStructureAdminUnit sourceAdminUnit) {
			ValidateUtilities.CheckArgumentNull(role, nameof(role));
			var userAdminUnitRole = new OrgStructureAdminUnitInRole {
				UserRole = role,
				Source = rightsSource,
				SourceAdminUnitId = sourceAdminUnit?.Id
			};
			if (!resultRoles.ContainsKey(role.Id)) {
				resultRoles.Add(role.Id, userAdminUnitRole);
			}
			resultRoles[role.Id].Source |= rightsSource;
		}

		/// <summary>
		/// None means there is no inherited context, so the caller's default applies; any other
		/// value overrides it, so a ManagerInherited recursion labels everything ManagerInherited.
		/// </summary>
		private AdminUnitRoleSources GetSource(AdminUnitRoleSources rightsSource,
				AdminUnitRoleSources defaultRightsSource) {
			return rightsSource == AdminUnitRoleSources.None ? defaultRightsSource : rightsSource;
		}

		/// <summary>
		/// Gathers the upper hierarchies of the direct, delegated and manager roles and records
		/// each as Inherited unless overridden. The set is returned because CalculateFuncRoles also
		/// needs it.
		/// </summary>
		private HashSet<OrgStructureRoleSource> CalculateOrgRoles(Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles,
				AdminUnitRoleSources inheritedSource) {
			var upperHierarchyOrgRoles = new HashSet<OrgStructureRoleSource>();
			CollectionUtilities.ForEach(OrgRoles, orgRole =>
					upperHierarchyOrgRoles.UnionWith(orgRole.GetUpperHierarchy()));
			CollectionUtilities.ForEach(DelegatedOrgRoles, orgRole =>
					upperHierarchyOrgRoles.UnionWith(orgRole.GetUpperHierarchy()));
			CollectionUtilities.ForEach(ManagerRoles, managerRole =>
					upperHierarchyOrgRoles.UnionWith(managerRole.GetUpperHierarchy()));
			CollectionUtilities.ForEach(upperHierarchyOrgRoles, upperHierarchyOrgRole => AddRole(resultRoles,
					upperHierarchyOrgRole.Role, GetSource(inheritedSource, AdminUnitRoleSources.Inherited),
					upperHierarchyOrgRole.SourceAdminUnit));
			return upperHierarchyOrgRoles;
		}

		/// <summary>
		/// First collects the func roles attached to the direct, delegated, upper-hierarchy and
		/// manager org roles, with the owning org role as source unit, tagged FuncRoleFromOrgRole.
		/// It then adds the upper hierarchies of the direct, delegated and those derived func
		/// roles, tagged Inherited.
		/// </summary>
		private void CalculateFuncRoles(Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles,
				AdminUnitRoleSources inheritedSource, HashSet<OrgStructureRoleSource> upperHierarchyOrgRoles) {
			var funcFromOrgRoles = new HashSet<OrgStructureRoleSource>();
			CollectionUtilities.ForEach(OrgRoles, orgRole => {
				CollectionUtilities.ForEach(orgRole.FuncRoles, funcFromOrgRole =>
						funcFromOrgRoles.Add(new OrgStructureRoleSource(funcFromOrgRole, orgRole)));});
			CollectionUtilities.ForEach(DelegatedOrgRoles, orgRole => {
				CollectionUtilities.ForEach(orgRole.FuncRoles, funcFromOrgRole =>
					funcFromOrgRoles.Add(new OrgStructureRoleSource(funcFromOrgRole, orgRole)));});
			CollectionUtilities.ForEach(upperHierarchyOrgRoles, orgRole => {
				CollectionUtilities.ForEach(orgRole.Role.FuncRoles, funcFromOrgRole =>
					funcFromOrgRoles.Add(new OrgStructureRoleSource(funcFromOrgRole, orgRole.Role)));});
			CollectionUtilities.ForEach(ManagerRoles, managerRole => {
				CollectionUtilities.ForEach(managerRole.FuncRoles, funcFromOrgRole =>
					funcFromOrgRoles.Add(new OrgStructureRoleSource(funcFromOrgRole, managerRole)));});
			CollectionUtilities.ForEach(funcFromOrgRoles, funcFromOrgRole => AddRole(resultRoles,
					funcFromOrgRole.Role, GetSource(inheritedSource, AdminUnitRoleSources.FuncRoleFromOrgRole),
					funcFromOrgRole.SourceAdminUnit));
			var upperHierarchyFuncRoles = new HashSet<OrgStructureRoleSource>();
			CollectionUtilities.ForEach(FuncRoles, funcRole =>
					upperHierarchyFuncRoles.UnionWith(funcRole.GetUpperHierarchy()));
			CollectionUtilities.ForEach(DelegatedFuncRoles, funcRole =>
					upperHierarchyFuncRoles.UnionWith(funcRole.GetUpperHierarchy()));
			CollectionUtilities.ForEach(funcFromOrgRoles, funcRole =>
					upperHierarchyFuncRoles.UnionWith(funcRole.Role.GetUpperHierarchy()));
			CollectionUtilities.ForEach(upperHierarchyFuncRoles, upperHierarchyFuncRole => AddRole(resultRoles,
					upperHierarchyFuncRole.Role, GetSource(inheritedSource, AdminUnitRoleSources.Inherited),
					upperHierarchyFuncRole.SourceAdminUnit));
		}

		/// <summary>
		/// For each manager role that has a parent, takes what the parent's GetDownHierarchy
		/// returns for it, minus the manager role itself. Each resulting role, and each of its
		/// users together with that user's roles, is then recorded as ManagerInherited.
		/// </summary>
		private void CalculateManagerRoles(Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles,
				IEnumerable<OrgStructureRole> managerRoles) {
			var inheritedAsManagerRoles = new HashSet<OrgStructureRoleSource>();
			CollectionUtilities.ForEach(managerRoles, managerRole => {
				if (managerRole.ParentRole != null) {
					inheritedAsManagerRoles.UnionWith(managerRole.ParentRole.GetDownHierarchy(
							parentRole: managerRole));
					inheritedAsManagerRoles.RemoveWhere(inheritedRole => inheritedRole.Role == managerRole);
				}
			});
			CollectionUtilities.ForEach(inheritedAsManagerRoles, inheritedRole => {
				AddRole(resultRoles, inheritedRole.Role, AdminUnitRoleSources.ManagerInherited,
						inheritedRole.SourceAdminUnit);
				inheritedRole.Role.Users.ForEach(inheritedUser => {
					// A user already flagged ManagerInherited is skipped, because the flag is set
					// before recursing. Each user is therefore expanded this way at most once per
					// dictionary, which ends the recursion even when users manage each other.
					if (resultRoles.TryGetValue(inheritedUser.Id, out var userAdminUnitRole) &&
							(userAdminUnitRole.Source & AdminUnitRoleSources.ManagerInherited) ==
							AdminUnitRoleSources.ManagerInherited) {
						return;
					}
					AddRole(resultRoles, inheritedUser, AdminUnitRoleSources.ManagerInherited, inheritedRole.Role);
					inheritedUser.GetUserRoles(resultRoles, AdminUnitRoleSources.ManagerInherited, inheritedUser);
				});});
		}

		private void AddRoles(HashSet<OrgStructureRole> roles, Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles,
				AdminUnitRoleSources inheritedSource, OrgStructureAdminUnit sourceAdminUnit,
				AdminUnitRoleSources adminUnitRoleSource) {
			CollectionUtilities.ForEach(roles, orgRole => AddRole(resultRoles, orgRole,
					GetSource(inheritedSource, adminUnitRoleSource), sourceAdminUnit));
		}

		/// <summary>
		/// Each grantor is added as UserDelegated and its roles are gathered into the same
		/// dictionary. Source None lets them take their usual defaults, and delegatedUser 1 stops
		/// the grantor from also being added as Self. Grantors already flagged UserDelegated are
		/// skipped.
		/// </summary>
		private void CalculateDelegatedUsers(Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles) {
			CollectionUtilities.ForEach(DelegatedUsers, grantorUser => {
				if (resultRoles.TryGetValue(grantorUser.Id, out var userAdminUnitRole) &&
						(userAdminUnitRole.Source & AdminUnitRoleSources.UserDelegated) ==
						AdminUnitRoleSources.UserDelegated) {
					return;
				}
				AddRole(resultRoles, grantorUser, AdminUnitRoleSources.UserDelegated, null);
				grantorUser.GetUserRoles(resultRoles, AdminUnitRoleSources.None, grantorUser, delegatedUser: 1);
			});
		}
		private IEnumerable<OrgStructureAdminUnitInRole> GetUserRoles(Dictionary<Guid, OrgStructureAdminUnitInRole> resultRoles,
				AdminUnitRoleSources inheritedSource, OrgStructureAdminUnit sourceAdminUnit, int delegatedUser = 0) {
			if (resultRoles == null) {
				// Only the top-level call passes null; every recursive call shares the caller's
				// dictionary.
				resultRoles = [];
			}
			// The self entry is skipped for delegated or manager-inherited expansions because the
			// caller has already added this user under its own flag.
			if (delegatedUser == 0 && inheritedSource != AdminUnitRoleSources.ManagerInherited) {
				AddRole(resultRoles, this, GetSource(inheritedSource, AdminUnitRoleSources.Self), null);
			}
			AddRole(resultRoles, RootRole, GetSource(inheritedSource, AdminUnitRoleSources.Inherited), null);
			AddRoles(OrgRoles, resultRoles, inheritedSource, sourceAdminUnit, AdminUnitRoleSources.Manual);
			AddRoles(FuncRoles, resultRoles, inheritedSource, sourceAdminUnit, AdminUnitRoleSources.Manual);
			AddRoles(ManagerRoles, resultRoles, inheritedSource, sourceAdminUnit, AdminUnitRoleSources.Manual);
			AddRoles(DelegatedOrgRoles, resultRoles, inheritedSource, sourceAdminUnit, AdminUnitRoleSources.UserDelegated);
			AddRoles(DelegatedFuncRoles, resultRoles, inheritedSource, sourceAdminUnit, AdminUnitRoleSources.UserDelegated);
			AddRoles(DelegatedManagerRoles, resultRoles, inheritedSource, sourceAdminUnit, AdminUnitRoleSources.UserDelegated);
			// Org roles must come first because the func-role step uses the upper-hierarchy set
			// they produce.
			var upperHierarchyOrgRoles = CalculateOrgRoles(resultRoles, inheritedSource);
			CalculateFuncRoles(resultRoles, inheritedSource, upperHierarchyOrgRoles);
			CalculateDelegatedUsers(resultRoles);
			CalculateManagerRoles(resultRoles, ManagerRoles);
			CalculateManagerRoles(resultRoles, DelegatedManagerRoles);
			// Returns the dictionary's values, one entry per distinct role or user id.
			return resultRoles.Values;
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Starts with no inherited source, so the defaults apply. For example, a user with one org
		/// role R gets itself as Self, RootRole as Inherited, R as Manual, and R's upper hierarchy
		/// as Inherited.
		/// </summary>
		public IEnumerable<OrgStructureAdminUnitInRole> GetUserRoles() {
			return GetUserRoles(null, AdminUnitRoleSources.None, null); 
		}
		#endregion
	}
}
