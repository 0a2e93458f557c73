/*
 * Rebuilds the organisation structure in memory from provider data, collects each user's roles
 * through GetUserRoles, and writes back only the users whose role sets differ from what the
 * provider has stored. A rebuild first runs Clear. It then loads admin units by type into separate
 * keyed maps, links users to roles, records rights delegations, attaches functional roles to org
 * roles, and finally resolves the parent links queued while loading. The public actualize methods
 * pick either this in-memory path or database stored procedures by global settings. They publish
 * change events when the group-cache feature is on, and expire or reload the admin-unit cache when
 * something changed. OrgStructureRole forms the role tree and can walk it upward or downward into
 * OrgStructureRoleSource pairs.
 */
namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Common.Messaging;
	using DorraVex.Core.DB;
	using DorraVex.Core.OrgStructure.Dtos;
	using DorraVex.Core.SystemSettings.DataProvider;
	using global::Common.Logging;

	public class OrgStructureManager : IOrgStructureManager
	{

		private static readonly ILog _log = LogManager.GetLogger(typeof(OrgStructureManager));

		private IOrgStructureProvider _orgStructureProvider;
		/// <summary>
		/// Role and parent-id pairs queued while units load. Parents are linked only after every
		/// unit is registered, so a parent may come later in the provider's sequence than its
		/// child. Only non-empty parent ids are queued.
		/// </summary>
		private List<(OrgStructureRole role, Guid parentRoleId)> ParentRoles { get; } =
			new List<(OrgStructureRole role, Guid parentRoleId)>();
		/// <summary>
		/// Functional roles by id. Clear also seeds both root roles here, so functional-role parent
		/// lookups and functional-role assignments can resolve to them.
		/// </summary>
		private SortedList<Guid, OrgStructureRole> FuncRoles { get; } =
			new SortedList<Guid, OrgStructureRole>();
		/// <summary>
		/// Manager roles by id; unlike the other role maps, Clear seeds no root role here.
		/// </summary>
		private SortedList<Guid, OrgStructureRole> ManagerRoles { get; } =
			new SortedList<Guid, OrgStructureRole>();
		/// <summary>
		/// Every registered user and role, plus both root roles, which Clear re-adds on each
		/// rebuild.
		/// </summary>
		private HashSet<OrgStructureAdminUnit> AllUnits { get; } =
			new HashSet<OrgStructureAdminUnit>();
		private SortedList<Guid, OrgStructureUser> Users { get; } =
			new SortedList<Guid, OrgStructureUser>();
		/// <summary>
		/// Organisation, department and team roles by id, seeded with both root roles by Clear.
		/// </summary>
		private SortedList<Guid, OrgStructureRole> OrgRoles { get; } =
			new SortedList<Guid, OrgStructureRole>();
		/// <summary>
		/// Fixed root role for general-connection users; it has no parent and keeps the same
		/// instance across rebuilds.
		/// </summary>
		internal OrgStructureRole AllEmployeesRootRole { get; } = new OrgStructureRole(new Guid("A29A3BA5-4B0D-DE11-9A51-005056C00008"), "All employees", null);
		/// <summary>
		/// Root role for portal users and for any User whose connection type is not General.
		/// </summary>
		internal OrgStructureRole AllPortalUsersRootRole { get; } = new OrgStructureRole(new Guid("720B771C-E7A7-4F31-9CFB-52CD21C3739F"), "All portal users", null);

		private DorraVex.Core.SystemSettings.DataProvider.ISysSettingsDataProvider _sysSettingsDataProvider;

		/// <summary>
		/// EnsureDependencyNotNull rejects a null connection here, before any lazy provider is
		/// built from it.
		/// </summary>
		public OrgStructureManager(UserConnection userConnection)
		{
			ValidateUtilities.EnsureDependencyNotNull(userConnection, nameof(userConnection));
			UserConnection = userConnection;
		}

		internal UserConnection UserConnection { get; set; }

		/// <summary>
		/// Created on first read from the current UserConnection and then reused. An assigned value
		/// replaces it, and changing UserConnection afterwards does not recreate it.
		/// </summary>
		internal IOrgStructureProvider OrgStructureProvider
		{
			get => _orgStructureProvider ??= new OrgStructureDbProvider(UserConnection);
			set => _orgStructureProvider = value;
		}

		/// <summary>
		/// Built lazily by the shared factory from UserConnection on first read; an assigned value
		/// is used instead.
		/// </summary>
		internal ISysSettingsDataProvider SysSettingsDataProvider
		{
			get => _sysSettingsDataProvider ??= SysSettingsDataProviderFactory.Instance.Create(UserConnection);
			set => _sysSettingsDataProvider = value;
		}

		/// <summary>
		/// An empty parent id marks a top-level role, so nothing is queued and the role keeps a
		/// null parent.
		/// </summary>
		private void AddParentRoleIfNotEmpty(OrgStructureRole role, Guid parentRoleId)
		{
			if (parentRoleId.IsNotEmpty()) {
				ParentRoles.Add((role, parentRoleId));
			}
		}

		/// <summary>
		/// An unknown unit type throws NotSupportedException, which aborts the whole rebuild and
		/// reaches the catch in the public actualize methods. A repeated id within one map also
		/// throws, from SortedList.Add.
		/// </summary>
		private void InitializeSysAdminUnits()
		{
			CollectionUtilities.ForEach(OrgStructureProvider.GetSysAdminUnits(), adminUnit =>
			{
				switch (adminUnit.SysAdminUnitType) {
					case SysAdminUnitType.Organisation:
					case SysAdminUnitType.Department:
					case SysAdminUnitType.Team:
						InitializeOrgRole(adminUnit);
						break;
					case SysAdminUnitType.Manager:
						InitializeManagerRole(adminUnit);
						break;
					case SysAdminUnitType.User:
					case SysAdminUnitType.SelfServicePortalUser:
						InitializeUser(adminUnit);
						break;
					case SysAdminUnitType.FunctionalRole:
						InitializeFuncRole(adminUnit);
						break;
					default:
						throw new NotSupportedException(string.Format(
							new LocalizableString("DorraVex.Core", "OrgStructureManager.Exception.UnsupportedSysAdminUnitType"),
							adminUnit.SysAdminUnitType));
				}
			});
		}

		private void InitializeOrgRole(SysAdminUnitDto adminUnit) 
		{
			OrgStructureRole role = AddOrgRole(adminUnit.Id, adminUnit.Name, null);
			AddParentRoleIfNotEmpty(role, adminUnit.ParentRoleId);
		}

		private void InitializeManagerRole(SysAdminUnitDto adminUnit)
		{
			OrgStructureRole role = AddManagerRole(adminUnit.Id, adminUnit.Name, null);
			AddParentRoleIfNotEmpty(role, adminUnit.ParentRoleId);
		}

		private void InitializeFuncRole(SysAdminUnitDto adminUnit)
		{
			OrgStructureRole role = AddFuncRole(adminUnit.Id, adminUnit.Name, null);
			AddParentRoleIfNotEmpty(role, adminUnit.ParentRoleId);
		}

		/// <summary>
		/// Only a User with General connection type goes under All employees. A
		/// SelfServicePortalUser, or a User with any other connection type, goes under All portal
		/// users.
		/// </summary>
		private void InitializeUser(SysAdminUnitDto adminUnit)
		{
			var rootRole = adminUnit.SysAdminUnitType == SysAdminUnitType.User && adminUnit.ConnectionType == UserType.General
				? AllEmployeesRootRole : AllPortalUsersRootRole;
			AddUser(adminUnit.Id, adminUnit.Name, rootRole);
		}

		private void InitializeUserInRoles() 
		{
			CollectionUtilities.ForEach(OrgStructureProvider.GetSysUserInRoles(),
				userInRoleDto =>
				{
					AddUserToRole(userInRoleDto.SysUserId, userInRoleDto.SysRoleId);
				}
			);
		}

		private void InitializeUserGrantedRoles() 
		{
			CollectionUtilities.ForEach(OrgStructureProvider.GetSysAdminUnitGrantedRights(),
				grantedRightDto =>
				{
					AddRightsDelegation(grantedRightDto.GrantorSysAdminUnitId, grantedRightDto.GranteeSysAdminUnitId);
				}
			);
		}

		private void InitializeFuncRoleInOrgRoles() 
		{
			CollectionUtilities.ForEach(OrgStructureProvider.GetSysFuncRoleInOrgRoles(),
				funcRoleInOrgRoleDto =>
				{
					AddFuncRoleToOrgRole(funcRoleInOrgRoleDto.OrgRoleId, funcRoleInOrgRoleDto.FuncRoleId);
				}
			);
		}

		/// <summary>
		/// Must run before every rebuild, because the maps use Add, which throws on an id already
		/// present. Root roles are re-seeded into OrgRoles, FuncRoles and AllUnits, but not into
		/// ManagerRoles.
		/// </summary>
		private void Clear()
		{
			FuncRoles.Clear();
			ManagerRoles.Clear();
			AllUnits.Clear();
			AllUnits.Add(AllEmployeesRootRole);
			AllUnits.Add(AllPortalUsersRootRole);
			Users.Clear();
			OrgRoles.Clear();
			OrgRoles.Add(AllEmployeesRootRole.Id, AllEmployeesRootRole);
			OrgRoles.Add(AllPortalUsersRootRole.Id, AllPortalUsersRootRole); 
			FuncRoles.Add(AllEmployeesRootRole.Id, AllEmployeesRootRole);
			FuncRoles.Add(AllPortalUsersRootRole.Id, AllPortalUsersRootRole);
			ParentRoles.Clear();
		}

		/// <summary>
		/// Units load first because every later step looks ids up in the maps and silently skips
		/// ids not found. Parent links come last so every queued parent id can resolve.
		/// </summary>
		private void InitializeAllUsersAndRoles()
		{
			InitializeSysAdminUnits();
			InitializeUserInRoles();
			InitializeUserGrantedRoles();
			InitializeFuncRoleInOrgRoles();
			ParentRoles.ForEach(roleAndParent =>
			{
				SetParentRole(roleAndParent.role, roleAndParent.parentRoleId);
			});
			_log.Warn(new LocalizableString("DorraVex.Core", "OrgStructureManager.InitializationCompleted"));
			
		}

		private Dictionary<OrgStructureUser, IEnumerable<OrgStructureAdminUnitInRole>> GetAllUsersRoles()
		{
			var userActualOrgStructures = new Dictionary<OrgStructureUser, IEnumerable<OrgStructureAdminUnitInRole>>();
			CollectionUtilities.ForEach(Users, (user) =>
			{
				IEnumerable<OrgStructureAdminUnitInRole> aurs = user.Value.GetUserRoles();
				userActualOrgStructures.Add(user.Value, aurs);
			});
			return userActualOrgStructures;
		}

		/// <summary>
		/// Compares as sets through OrgStructureAdminUnitInRoleComparer, so order and repeats are
		/// ignored: calculated {A, B} against stored {B, A, A} is not a change.
		/// </summary>
		private bool HasChangedRoles(IEnumerable<OrgStructureAdminUnitInRole> userOrgStructureRoles, IEnumerable<OrgStructureAdminUnitInRole> adminUnitInRole)
		{
			var comparer = new OrgStructureAdminUnitInRoleComparer();
			var actualRoles = new HashSet<OrgStructureAdminUnitInRole>(adminUnitInRole, comparer);
			var calculatedRoles = new HashSet<OrgStructureAdminUnitInRole>(userOrgStructureRoles, comparer);
			return !(calculatedRoles.SetEquals(actualRoles));
		}

		/// <summary>
		/// Returns how many users had their roles written, which is also the count logged below.
		/// </summary>
		private int InsertChangedUserRoles()
		{
			Dictionary<OrgStructureUser, IEnumerable<OrgStructureAdminUnitInRole>> actualUsersRoles = GetAllUsersRoles();

			_log.Warn(new LocalizableString("DorraVex.Core", "OrgStructureManager.UserRolesCalculated"));

			SortedList<Guid, IEnumerable<OrgStructureAdminUnitInRole>> storedSysAdminUnitInRoles =
				OrgStructureProvider.GetSysAdminUnitInRolesGroupedByUserId();

			Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>> changedRoles =
				new Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>>();

			// Сравнение актуальных ролей с текущими ролями из БД
			CollectionUtilities.ForEach(actualUsersRoles, (userOrgStructure) =>
			{
				var userId = userOrgStructure.Key.Id;
				// A user with no stored group counts as changed even when its calculated roles are
				// empty. Users that are stored but not loaded in memory are never compared here.
				if (!storedSysAdminUnitInRoles.TryGetValue(userId,
					out IEnumerable<OrgStructureAdminUnitInRole> storedRoles)
					|| HasChangedRoles(userOrgStructure.Value, storedRoles)) {
					changedRoles.Add(userId, userOrgStructure.Value);
				}
			});

			// Called even when nothing changed, in which case it gets an empty dictionary.
			OrgStructureProvider.UpdateUserRoles(changedRoles);

			NotifyRolesChanged(changedRoles, storedSysAdminUnitInRoles);

			_log.WarnFormat(new LocalizableString("DorraVex.Core", "OrgStructureManager.UserRolesUpdatedInDb"), changedRoles.Count);
			return changedRoles.Count;
		}

		/// <summary>
		/// The published ids cover both sides of each change: new roles except those whose source
		/// is CreatedByAdmin, plus every role previously stored for that user. Example: stored {X,
		/// Y} and new {X by admin, Z} give {Z, X, Y}.
		/// </summary>
		private void NotifyRolesChanged(Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>> changedRoles, SortedList<Guid, IEnumerable<OrgStructureAdminUnitInRole>> storedRoles)
		{
			if (!GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository) {
				return;
			}
			
			var changedRoleIds = new HashSet<Guid>();
			foreach (KeyValuePair<Guid, IEnumerable<OrgStructureAdminUnitInRole>> changedRolesKvp in changedRoles) {
				changedRoleIds.AddRange(changedRolesKvp.Value
					.Where(r => r.Source != AdminUnitRoleSources.CreatedByAdmin)
					.Select(r => r.UserRole.Id));
				if (storedRoles.TryGetValue(changedRolesKvp.Key, out IEnumerable<OrgStructureAdminUnitInRole> storedRolesValues)) {
					changedRoleIds.AddRange(storedRolesValues.Select(r => r.UserRole.Id));
				}
			}
			
			MessageHub.Instance.Publish(OrgStructureChangedEvent.AdminUnitsChanged(changedRoleIds));
		}

		/// <summary>
		/// A repeated id throws from Users.Add.
		/// </summary>
		private OrgStructureUser AddUser(Guid id, string name, OrgStructureRole rootRole)
		{
			var user = new OrgStructureUser(id, name, rootRole);
			Users.Add(id, user);
			AllUnits.Add(user);
			return user;
		}

		/// <summary>
		/// Sets the parent only through the constructor. Unlike AddOrgRole, it does not add the new
		/// role to the parent's ChildRoles, so GetDownHierarchy from the parent will not reach it.
		/// </summary>
		private OrgStructureRole AddFuncRole(Guid id, string name, OrgStructureRole parentRole)
		{
			var funcRole = new OrgStructureRole(id, name, parentRole);
			FuncRoles.Add(id, funcRole);
			AllUnits.Add(funcRole);
			return funcRole;
		}

		/// <summary>
		/// Only a known user can be a grantee; an unknown grantee or grantor is ignored. Grantors
		/// are looked up as user, org role, functional role, then manager role, and the first hit
		/// wins. A root role id therefore resolves as an org role, since it sits in both maps.
		/// </summary>
		private void AddRightsDelegation(Guid grantorAdminUnitId, Guid granteeUserId)
		{
			Users.TryGetValue(granteeUserId, out OrgStructureUser granteeUser);
			if (granteeUser == null) {
				return;
			}
			Users.TryGetValue(grantorAdminUnitId, out OrgStructureUser grantorUser);
			if (grantorUser != null) {
				AddRightsDelegationFromUser(grantorUser, granteeUser);
				return;
			}
			OrgRoles.TryGetValue(grantorAdminUnitId, out OrgStructureRole orgRole);
			if (orgRole != null) {
				AddRightsDelegationFromOrgRole(orgRole, granteeUser);
				return;
			}
			FuncRoles.TryGetValue(grantorAdminUnitId, out OrgStructureRole funcRole);
			if (funcRole != null) {
				AddRightsDelegationFromFuncRole(funcRole, granteeUser);
				return;
			}
			ManagerRoles.TryGetValue(grantorAdminUnitId, out OrgStructureRole managerRole);
			if (managerRole != null) {
				AddRightsDelegationFromManagerRole(managerRole, granteeUser);
			}
		}

		/// <summary>
		/// Org and manager roles look for a parent only among org roles, while functional roles
		/// look in FuncRoles, which include the roots. A parent id matching nothing leaves the role
		/// without a parent, and so does a manager-role parent for a manager role.
		/// </summary>
		private void SetParentRole(OrgStructureRole role, Guid parentRoleId)
		{
			bool isOrgOrManagerRole = OrgRoles.Keys.Contains(role.Id) || ManagerRoles.Keys.Contains(role.Id);
			OrgStructureRole parentRole = null;
			if (isOrgOrManagerRole) {
				OrgRoles.TryGetValue(parentRoleId, out parentRole);
			}
			if (parentRole == null && FuncRoles.Keys.Contains(role.Id)) {
				FuncRoles.TryGetValue(parentRoleId, out parentRole);
			}
			if (parentRole != null) {
				role.ParentRole = parentRole;
				parentRole.ChildRoles.Add(role);
			}
		}

		/// <summary>
		/// Roles are looked up as org, then manager, then functional; an unknown user or role is
		/// skipped silently.
		/// </summary>
		private void AddUserToRole(Guid sysUserId, Guid sysRoleId)
		{
			if (!Users.TryGetValue(sysUserId, out OrgStructureUser user)) {
				return;
			}
			OrgRoles.TryGetValue(sysRoleId, out OrgStructureRole orgRole);
			if (orgRole != null) {
				
				AddUserToOrgRole(user, orgRole);
				return;
			}
			ManagerRoles.TryGetValue(sysRoleId, out OrgStructureRole managerRole);
			if (managerRole != null) {
				AddUserToManagerRole(user, managerRole);
				return;
			}
			FuncRoles.TryGetValue(sysRoleId, out OrgStructureRole funcRole);
			if (funcRole != null) {
				AddUserToFuncRole(user, funcRole);
			}
		}

		/// <summary>
		/// The container is an org role or, failing that, a manager role. The functional role must
		/// be in FuncRoles, which includes both root roles.
		/// </summary>
		private void AddFuncRoleToOrgRole(Guid orgRoleId, Guid funcRoleId)
		{
			OrgRoles.TryGetValue(orgRoleId, out OrgStructureRole orgRole);
			if (orgRole == null) {
				ManagerRoles.TryGetValue(orgRoleId, out orgRole);
			}
			if (orgRole != null && FuncRoles.TryGetValue(funcRoleId, out OrgStructureRole funcRole)) {
				AddFuncRoleToOrgRole(orgRole, funcRole);
			}
		}

		/// <summary>
		/// Only this adder links the new role into its parent's ChildRoles right away.
		/// </summary>
		private OrgStructureRole AddOrgRole(Guid id, string name, OrgStructureRole parentRole)
		{
			var orgRole = new OrgStructureRole(id, name, parentRole);
			OrgRoles.Add(orgRole.Id, orgRole);
			if (parentRole != null) {
				parentRole.ChildRoles.Add(orgRole);
			}
			AllUnits.Add(orgRole);
			return orgRole;
		}

		private OrgStructureRole AddManagerRole(Guid id, string name, OrgStructureRole parentRole)
		{
			var managerRole = new OrgStructureRole(id, name, parentRole);
			ManagerRoles.Add(id, managerRole);
			AllUnits.Add(managerRole);
			return managerRole;
		}

		/// <summary>
		/// Expires the whole admin-unit cache after a full actualization; the per-user variant
		/// below reloads only one entry.
		/// </summary>
		private void ReloadSysAdminUnitsCache()
		{
			SysSettingsDataProvider.AdminUnits.Expire();
		}

		private void ReloadSysAdminUnitCache(Guid userId)
		{
			SysSettingsDataProvider.AdminUnits.TryReload(userId);
		}

		private int ActualizeAdminUnitInRole()
		{
			Clear();
			InitializeAllUsersAndRoles();
			return InsertChangedUserRoles();
		}

		/// <summary>
		/// An Execute result of -1 is treated as a change.
		/// </summary>
		private bool ExecuteActualizeAdminUnitInRoleInStoredProcedure()
		{
			var storedProcedure = new StoredProcedure(UserConnection, "tsp_ActualizeAdminUnitInRole");
			storedProcedure.PackageName = UserConnection.DBEngine.CoreUtilitiesPackageName;
			_log.Warn(new LocalizableString("DorraVex.Core", "OrgStructureManager.SPActualizeAdminUnitInRoleCompleted"));
			return storedProcedure.Execute() == -1;
		}

		private bool ExecuteActualizeUserRolesInStoredProcedure(Guid userId)
		{
			var storedProcedure = new StoredProcedure(UserConnection, "tsp_ActualizeUserRoles")
			{
				PackageName = UserConnection.DBEngine.CoreUtilitiesPackageName
			}
			.WithParameter("UserId", userId)
			as StoredProcedure;
			_log.Warn(new LocalizableString("DorraVex.Core", "OrgStructureManager.SPActualizeUserRolesCompleted"));
			return storedProcedure.Execute() == -1;
		}

		#region Methods: Internal

		/// <summary>
		/// These internal overloads build units with fresh Guid ids, bypassing the provider.
		/// </summary>
		internal OrgStructureRole AddFuncRole(string name, OrgStructureRole parentRole)
		{
			return AddFuncRole(Guid.NewGuid(), name, parentRole);
		}

		internal void AddRightsDelegationFromUser(OrgStructureUser grantorUser, OrgStructureUser granteeUser)
		{
			granteeUser.DelegatedUsers.Add(grantorUser);
		}

		internal void AddRightsDelegationFromOrgRole(OrgStructureRole grantorOrgRole, OrgStructureUser granteeUser)
		{
			granteeUser.DelegatedOrgRoles.Add(grantorOrgRole);
		}

		/// <summary>
		/// Functional-role grantors go into DelegatedOrgRoles, the same collection that holds
		/// org-role grantors.
		/// </summary>
		internal void AddRightsDelegationFromFuncRole(OrgStructureRole grantorFuncRole, OrgStructureUser granteeUser)
		{
			granteeUser.DelegatedOrgRoles.Add(grantorFuncRole);
		}

		internal void AddRightsDelegationFromManagerRole(OrgStructureRole grantorManagerRole, OrgStructureUser granteeUser)
		{
			granteeUser.DelegatedManagerRoles.Add(grantorManagerRole);
		}

		internal void AddFuncRoleToOrgRole(OrgStructureRole orgRole, OrgStructureRole funcRole)
		{
			orgRole.FuncRoles.Add(funcRole);
		}

		internal OrgStructureUser AddUser(string name, OrgStructureRole rootRole)
		{
			return AddUser(Guid.NewGuid(), name, rootRole);
		}

		internal OrgStructureRole AddOrgRole(string name, OrgStructureRole parentRole)
		{
			return AddOrgRole(Guid.NewGuid(), name, parentRole);
		}

		internal OrgStructureRole AddManagerRole(string name, OrgStructureRole parentRole)
		{
			return AddManagerRole(Guid.NewGuid(), name, parentRole);
		}

		/// <summary>
		/// Links both sides. Users on the role is a List, so calling this twice for the same pair
		/// lists the user twice there.
		/// </summary>
		internal void AddUserToOrgRole(OrgStructureUser user, OrgStructureRole orgRole)
		{
			user.OrgRoles.Add(orgRole);
			orgRole.Users.Add(user);
		}

		internal void AddUserToFuncRole(OrgStructureUser user, OrgStructureRole funcRole)
		{
			user.FuncRoles.Add(funcRole);
			funcRole.Users.Add(user);
		}

		internal void AddUserToManagerRole(OrgStructureUser user, OrgStructureRole managerRole)
		{
			user.ManagerRoles.Add(managerRole);
			managerRole.Users.Add(user);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the number of users written on the in-memory path (0 when none changed). The
		/// stored-procedure path returns int.MaxValue when a change is reported and -1 when none
		/// is. Exceptions are logged and swallowed, and the return is whatever was set before the
		/// throw, such as a count when the cache reload failed.
		/// </summary>
		public int ActualizeSysAdminUnitInRole()
		{
			int actualizationResult = -1;
			try {
				_log.Warn(new LocalizableString("DorraVex.Core", "OrgStructureManager.ActualizationStart"));

				bool isAdminUnitChanged;
				if (GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles) {
					actualizationResult = ActualizeAdminUnitInRole();
					isAdminUnitChanged = actualizationResult > 0;
				} else {
					isAdminUnitChanged = ExecuteActualizeAdminUnitInRoleInStoredProcedure();
					if (GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository) {
						MessageHub.Instance.Publish(OrgStructureChangedEvent.ChangesUnknown);
					}
					actualizationResult = isAdminUnitChanged ? int.MaxValue : -1;
				}
				
				if (isAdminUnitChanged) {
					ReloadSysAdminUnitsCache();
				}

				_log.WarnFormat(new LocalizableString("DorraVex.Core", "OrgStructureManager.ActualizationCompleted"));
			} catch (Exception e) {
				_log.ErrorFormat(new LocalizableString("DorraVex.Core", "OrgStructureManager.Exception.ActualizationError"), e.ToString());
			}

			return actualizationResult;
		}

		/// <summary>
		/// Both settings must be on for the in-memory path, and that path still rebuilds and
		/// compares every user; only the cache reload is limited to userId. Results and error
		/// handling match ActualizeSysAdminUnitInRole.
		/// </summary>
		public int ActualizeSysAdminUnitInRoleByUserId(Guid userId)
		{
			bool executeForOneUser = GlobalAppSettings.UseOrgStructureManagerForActualizeUsersRoles && GlobalAppSettings.UseOrgStructureManagerForActualizeOneUserRoles;
			int actualizationResult = -1;

			try {
				_log.WarnFormat(new LocalizableString("DorraVex.Core", "OrgStructureManager.ActualizationByUserStart"), userId);

				bool isAdminUnitChanged = false;
				if (executeForOneUser) {
					actualizationResult = ActualizeAdminUnitInRole();
					isAdminUnitChanged = actualizationResult > 0;
				} else {
					isAdminUnitChanged = ExecuteActualizeUserRolesInStoredProcedure(userId);
					if (GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository) {
						MessageHub.Instance.Publish(OrgStructureChangedEvent.ChangesUnknown);
					}
					actualizationResult = isAdminUnitChanged ? int.MaxValue : -1;
				}
				
				if (isAdminUnitChanged) {
					ReloadSysAdminUnitCache(userId);
				}

				_log.WarnFormat(new LocalizableString("DorraVex.Core", "OrgStructureManager.ActualizationCompleted"));
			} catch (Exception e) {
				_log.ErrorFormat(new LocalizableString("DorraVex.Core", "OrgStructureManager.Exception.ActualizationError"), e.ToString());
			}

			return actualizationResult;
		}


		public bool GetUserHasOrgStructureRole(Guid userId, Guid roleId, AdminUnitRoleSources roleSources)
		{
			return OrgStructureProvider.GetUserHasOrgStructureRole(userId, roleId, roleSources);
		}

		/// <summary>
		/// Checks against all five role sources combined.
		/// </summary>
		public bool GetUserHasOrgStructureRole(Guid userId, Guid roleId)
		{

			return GetUserHasOrgStructureRole(userId, roleId, AdminUnitRoleSources.CreatedByAdmin | AdminUnitRoleSources.MemberOfPosition
				| AdminUnitRoleSources.FunctionalRole | AdminUnitRoleSources.DelegatedByUser | AdminUnitRoleSources.DelegatedByPosition);
		}

		public IEnumerable<Guid> GetUserOrgStructureRoleIds(Guid userId, AdminUnitRoleSources roleSources)
		{
			return OrgStructureProvider.GetUserOrgStructureRoleIds(userId, roleSources);
		}

		/// <summary>
		/// Returns ids drawn from all five role sources combined.
		/// </summary>
		public IEnumerable<Guid> GetUserOrgStructureRoleIds(Guid userId)
		{
			return GetUserOrgStructureRoleIds(userId, AdminUnitRoleSources.CreatedByAdmin | AdminUnitRoleSources.MemberOfPosition
				| AdminUnitRoleSources.FunctionalRole | AdminUnitRoleSources.DelegatedByUser | AdminUnitRoleSources.DelegatedByPosition);
		}

		public int GetManagerWithFunctionalParentRoleCount()
		{
			return OrgStructureProvider.GetManagerWithFunctionalParentRoleCount();
		}

		#endregion

	}

	/// <summary>
	/// A node in the role tree, holding its parent link, child roles, member users and attached
	/// functional roles; both root roles are instances too.
	/// </summary>
	internal class OrgStructureRole : OrgStructureAdminUnit
	{
		public HashSet<OrgStructureRole> ChildRoles { get; set; } =
			new HashSet<OrgStructureRole>();
		public List<OrgStructureUser> Users { get; private set; } =
			new List<OrgStructureUser>();
		public HashSet<OrgStructureRole> FuncRoles { get; internal set; } =
			new HashSet<OrgStructureRole>();
		public OrgStructureRole(Guid id, string name, OrgStructureRole parentRole) : base(id)
		{
			ValidateUtilities.CheckArgumentNull(name, nameof(name));
			Name = name;
			ParentRole = parentRole;
		}

		public OrgStructureRole ParentRole { get; set; }

		/// <summary>
		/// Walks up ParentRole, recording each ancestor paired with the role directly below it; the
		/// starting role itself is not recorded. Example: Team under Dept under Org gives (Dept,
		/// Team) and (Org, Dept).
		/// </summary>
		internal HashSet<OrgStructureRoleSource> GetUpperHierarchy(HashSet<OrgStructureRoleSource> resultRoles = null,
			OrgStructureAdminUnit childRole = null)
		{
			if (resultRoles == null) {
				resultRoles = new HashSet<OrgStructureRoleSource>();
			}
			if (childRole != null) {
				resultRoles.Add(new OrgStructureRoleSource(this, childRole));
			}
			ParentRole?.GetUpperHierarchy(resultRoles, this);
			return resultRoles;
		}

		/// <summary>
		/// Walks down ChildRoles depth-first, recording each descendant paired with its direct
		/// parent; the starting role is not recorded. Example: Org with Dept1 (holding Team) and
		/// Dept2 gives (Dept1, Org), (Team, Dept1), (Dept2, Org). Each recursive call fills the
		/// same set it returns.
		/// </summary>
		internal HashSet<OrgStructureRoleSource> GetDownHierarchy(HashSet<OrgStructureRoleSource> resultRoles = null,
			OrgStructureAdminUnit parentRole = null)
		{
			if (resultRoles == null) {
				resultRoles = new HashSet<OrgStructureRoleSource>();
			}
			if (parentRole != null) {
				resultRoles.Add(new OrgStructureRoleSource(this, parentRole));
			}
			if (ChildRoles?.Count != 0) {
				CollectionUtilities.ForEach(ChildRoles, (childRole) =>
				{
					resultRoles.UnionWith(childRole.GetDownHierarchy(resultRoles, this));
				});
			}
			return resultRoles;
		}
		
		public override string ToString() => Name;
	}

	/// <summary>
	/// Pairs a role with the unit through which it was reached. No equality override is declared,
	/// so a set keeps two instances even when their pairs match.
	/// </summary>
	internal class OrgStructureRoleSource
	{
		public OrgStructureRoleSource(OrgStructureRole role, OrgStructureAdminUnit sourceAdminUnit)
		{
			Role = role;
			SourceAdminUnit = sourceAdminUnit;
		}
		public OrgStructureRole Role { get; set; }
		public OrgStructureAdminUnit SourceAdminUnit { get; set; }
	}
}
