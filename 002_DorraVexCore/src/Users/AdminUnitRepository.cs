/*
 * Answers lookups of security units by contact and by role from caches filled by prepared queries,
 * and keeps those caches current from change notifications. User records (unit id, contact id,
 * culture name) sit in the application cache under one key per contact. Role members and a derived
 * role culture sit in a ConcurrentDictionary stored under a single key of the roles cache, which
 * is DisabledSynchronizedLocalCache.Instance when the group-cache setting is off. Both caches are
 * filled lazily on the first lookup. AdminUnitChangedEvent replaces or drops a user entry and
 * clears the whole role dictionary, while OrgStructureChangedEvent drops only the listed groups.
 * Manager lookups query the database on every call.
 */
namespace DorraVex.Core.Users
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Common.Messaging;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.OrgStructure;
	using DorraVex.Core.Store;

	/// <summary>
	/// Обеспечивает работу репозитория участников безопасности.
	/// </summary>
	internal class AdminUnitRepository : IAdminUnitRepository, 
		INotificationHandler<OrgStructureChangedEvent>,
		INotificationHandler<AdminUnitChangedEvent>
	{
		#region Constants: Private

		/// <summary>
		/// GetUserKey appends the contact id to this prefix, so each contact gets its own
		/// application-cache entry.
		/// </summary>
		private const string UsersInfoCacheKey = "AdminUnitRepository:UserInfo:";
		/// <summary>
		/// Holds the entire role dictionary, so removing this one key discards every cached role at
		/// once.
		/// </summary>
		internal const string RolesInfoCacheKey = "AdminUnitRepository:RolesInfo";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Returns the contact of the manager of the employee with a given contact.
		/// </summary>
		private readonly CachedQuery _userWhereIsManagerQuery;
		private readonly CachedQuery _userQuery;
		private readonly CachedQuery _roleInfoQuery;
		private readonly ICacheStore _applicationCache;
		private readonly SystemUserConnection _systemUserConnection;
		/// <summary>
		/// Stores only the role dictionary; user records go to _applicationCache.
		/// </summary>
		private readonly ISynchronizedLocalCache _rolesCache;

		#endregion

		#region Constructor: Internal

		/// <summary>
		/// The three queries are built once here and reused, and each call fills only their
		/// parameters.
		/// </summary>
		internal AdminUnitRepository(SystemUserConnection systemUserConnection, CacheStoreProvider cacheStoreProvider, ISynchronizedLocalCache rolesCache)
		{
			_systemUserConnection = systemUserConnection;
			_userWhereIsManagerQuery = GetUserWhereIsManagerSelect(systemUserConnection);
			_userQuery = GetUserQuery(systemUserConnection);
			_roleInfoQuery = GetRoleInfoSelect(systemUserConnection);
			_applicationCache = cacheStoreProvider[CacheLevel.Application];
			_rolesCache = rolesCache;
		}

		public AdminUnitRepository(SystemUserConnection systemUserConnection)
			: this(systemUserConnection, Store.Cache, GetRolesCache()) { }

		#endregion

		#region Properties: Private

		/// <summary>
		/// Every read goes through GetOrInit, so after the key is removed the next read creates a
		/// fresh empty dictionary. A caller that needs one consistent instance must keep the
		/// returned value rather than read the property again.
		/// </summary>
		private ConcurrentDictionary<Guid, RoleInfo> CachedRoles =>
			_rolesCache.GetOrInit<ConcurrentDictionary<Guid, RoleInfo>>(RolesInfoCacheKey, entry => {
				entry.Value = new ConcurrentDictionary<Guid, RoleInfo>();
			});
		
		#endregion

		#region Methods: Private

		private static ISynchronizedLocalCache GetRolesCache() {
			return GlobalAppSettings.FeatureUseGroupCacheInAdminUnitRepository
				? Store.Cache.LocalOnly(nameof(AdminUnitRepository))
				: DisabledSynchronizedLocalCache.Instance;
		}

		/// <summary>
		/// Selects user-type units with the given contact. SysCulture is left-joined, so
		/// CultureName is null for a user with no culture set.
		/// </summary>
		private static CachedQuery GetUserQuery(UserConnection userConnection) {
			var adminUnitTypeParam = new QueryParameter("AdminUnitType",
				(int)SysAdminUnitType.User, "Integer");
			return new Select(userConnection)
				/* NOLOCK */
				.Column("AU", "Id")
				.Column("AU", "ContactId")
				.Column("SC", "Name").As("CultureName")
				.From("SysAdminUnit").As("AU")
				.WithHints(Hints.NoLock)
				.LeftOuterJoin("SysCulture").As("SC")
				/* NO LOCK */
				.WithHints(Hints.NoLock)
				.On("SC", "Id").IsEqual("AU", "SysCultureId")
				.Where("AU", "SysAdminUnitTypeValue").IsEqual(adminUnitTypeParam)
					/* AND AU.ContactId = <contactId> */
				.And("AU", "ContactId").IsEqual(QueryParameter.Guid("ContactId")).AsCached();
		}

		/// <summary>
		/// Selects each User or SelfServicePortalUser unit linked to the role through
		/// SysAdminUnitInRole, together with its culture name, which may be null.
		/// </summary>
		private static CachedQuery GetRoleInfoSelect(UserConnection userConnection) {
			return new Select(userConnection)
				/* NOLOCK */
				.Column("AU", "Id")
				.Column("SC", "Name").As("CultureName")
				.From("SysAdminUnit").As("AU")
				.WithHints(Hints.NoLock)
				.InnerJoin("SysAdminUnitInRole").As("SAUR")
				.WithHints(Hints.NoLock)
				.On("SAUR", "SysAdminUnitId").IsEqual("AU", "Id")
				.LeftOuterJoin("SysCulture").As("SC")
				/* NO LOCK */
				.WithHints(Hints.NoLock)
				.On("SC", "Id").IsEqual("AU", "SysCultureId")
				.Where("SAUR", "SysAdminUnitRoleId").IsEqual(QueryParameter.Guid("RoleId"))
					/* AND AU.SysAdminUnitTypeValue IN (User, SelfServicePortalUser) */
				.And("AU", "SysAdminUnitTypeValue").In(Column.Parameters(
					SysAdminUnitType.User,
					SysAdminUnitType.SelfServicePortalUser))
				.AsCached();
		}
		
		/// <summary>
		/// Joins Employee to itself on ManagerId, so the result is the manager's contact and not
		/// the employee's.
		/// </summary>
		private static CachedQuery GetUserWhereIsManagerSelect(UserConnection userConnection) {
			return new Select(userConnection)
				/* NOLOCK */
				.Column("Manager", "ContactId")
				.From("Employee").As("Manager")
				.WithHints(Hints.NoLock)
				.InnerJoin("Employee").As("Employee")
				/* NO LOCK */
				.WithHints(Hints.NoLock)
				.On("Employee", "ManagerId").IsEqual("Manager", "Id")
				.Where("Employee", "ContactId").IsEqual(QueryParameter.Guid("ContactId"))
				.AsCached();
		}
		
		private static string GetUserKey(Guid contactId) {
			return UsersInfoCacheKey + contactId;
		}

		/// <summary>
		/// Always clears the role dictionary. The user entry is removed only for a non-empty
		/// contact, because a deleted unit without ContactId arrives here as Guid.Empty.
		/// </summary>
		private void RemoveUserInfoCache(Guid contactId) {
			_rolesCache.Remove(RolesInfoCacheKey);
			if (contactId.IsNotEmpty()) {
				string key = GetUserKey(contactId);
				_applicationCache.Remove(key);
			}
		}

		/// <summary>
		/// A cache hit returns at once. Otherwise the query runs, and if several rows match, the
		/// last row read wins because each callback overwrites userInfo. A miss is not cached, so
		/// every lookup of an unknown contact queries again.
		/// </summary>
		private UserInfo FindOrInitUser(Guid contactId) {
			string key = GetUserKey(contactId);
			var userInfo = (UserInfo)_applicationCache[key];
			if (userInfo != null) {
				return userInfo;
			}
			QueryParameterCollection parameters = _userQuery.GetParameters();
			parameters.GetByName("ContactId").Value = contactId;
			_userQuery.Execute(parameters, reader => {
				userInfo = new UserInfo {
					Id = reader.GetColumnValue<Guid>("Id"),
					ContactId = reader.GetColumnValue<Guid>("ContactId"),
					CultureName = reader.GetColumnValue<string>("CultureName"),
				};
			});
			if (userInfo != null) {
				_applicationCache[key] = userInfo;
			}
			return userInfo;
		}

		/// <summary>
		/// Role cultures are derived from member cultures, so changing a user's entry also drops
		/// the role dictionary.
		/// </summary>
		private void ActualizeUserInfoCache(UserInfo userInfo) {
			string key = GetUserKey(userInfo.ContactId);
			_applicationCache[key] = userInfo;
			_rolesCache.Remove(RolesInfoCacheKey);
		}

		/// <summary>
		/// On concurrent first access to the same role, ConcurrentDictionary.GetOrAdd may run
		/// ReadRoleInfo more than once, but it stores only one result.
		/// </summary>
		private RoleInfo GetRoleInfo(Guid roleId) {
			return CachedRoles.GetOrAdd(roleId, ReadRoleInfo);
		}

		private RoleInfo ReadRoleInfo(Guid roleId) {
			QueryParameterCollection parameters = _roleInfoQuery.GetParameters();
			parameters.GetByName("RoleId").Value = roleId;
			var usersInRole = new List<Guid>();
			// The comparison ignores case, so "en-US" and "en-us" count as one culture.
			var cultureNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			_roleInfoQuery.Execute(parameters, reader => {
				usersInRole.Add(reader.GetColumnValue<Guid>("Id"));
				// A null culture name from the left join is added too, so a role with one en-US
				// user and one user without a culture holds two entries.
				cultureNames.Add(reader.GetColumnValue<string>("CultureName"));
			});
			return new RoleInfo {
				Id = roleId,
				Culture = CalculateRoleCulture(cultureNames),
				UsersInRole = usersInRole
			};
		}

		/// <summary>
		/// Example: {"en-US"} yields that culture when FindCulture knows it, otherwise the default.
		/// An empty set (no members) or {"en-US", "ru-RU"} yields DefCulture.
		/// </summary>
		private CultureInfo CalculateRoleCulture(HashSet<string> cultureNames) {
			if (cultureNames.Count == 1) {
				return GeneralResourceStorage.FindCulture(cultureNames.First()) ?? GeneralResourceStorage.DefCulture;
			} else {
				return GeneralResourceStorage.DefCulture;
			}
		}

		/// <summary>
		/// Builds the entry from the changed entity instead of re-running the query. CultureName
		/// stays null when SysCultureId is not among the cultures GetSysCultures returns.
		/// </summary>
		private UserInfo ActualizeUserInfoCache(AdminUnitChangedEvent notification) {
			Entity entity = notification.Entity;
			var userInfo = new UserInfo {
				Id = entity.GetOrFetchColumnValue<Guid>("Id"),
				ContactId = entity.GetOrFetchColumnValue<Guid>("ContactId")
			};
			Dictionary<Guid, string> cultures = SysCulture.GetSysCultures(_systemUserConnection);
			Guid cultureId = entity.GetOrFetchColumnValue<Guid>("SysCultureId");
			if (cultures.TryGetValue(cultureId, out string cultureName)) {
				userInfo.CultureName = cultureName;
			}
			return userInfo;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает идентификатор участника безопасности с указанной контактной
		/// информацией или пустой идентификатор, если участник не найден.
		/// </summary> 
		/// <param name="contactId">Идентификатор контактной информации участника
		/// безопасности.</param>
		/// <returns>Идентификатор участника безопасности.</returns>
		public Guid GetAdminUnitIdByContactId(Guid contactId) {
			// Guid.Empty covers both an unknown contact and a user row that was not found.
			return FindOrInitUser(contactId)?.Id ?? Guid.Empty;
		}

		/// <summary>
		/// Возвращает идентификаторы участников безопасности, обладающих указанной ролью.
		/// </summary>
		/// <param name="roleId">Идентификатор роли.</param>
		/// <returns>Коллекция идентификаторов участников безопасности.</returns>
		public IList<Guid> GetAdminUnitIdsByRoleId(Guid roleId) {
			// Returns the cached list itself, so a caller that changes it changes the cached role
			// entry.
			return GetRoleInfo(roleId).UsersInRole;
		}

		/// <summary>
		/// Возвращает идентификатор контакта, являющегося менеджером сотрудника с указанным
		/// контактом. Если менеджер не найден, генерируется исключение
		/// <see cref="ManagerIsNotFoundException"/>.
		/// </summary>
		/// <param name="contactId">Идентификатор контакта сотрудника, для которого необходимо
		/// получить идентификатор контакта менеджера.</param>
		/// <returns>Идентификатор контакта менеджера.</returns>
		/// <exception cref="ManagerIsNotFoundException">Менеджер не найден.</exception>
		public Guid GetManagerContactId(Guid contactId) {
			// An empty contact id skips the query. Like an empty result, it ends in
			// ManagerIsNotFoundException.
			Guid result = contactId.IsEmpty()
				? Guid.Empty
				: _userWhereIsManagerQuery.ExecuteScalar<Guid>(new { contactId });
			if (result.IsNotEmpty()) {
				return result;
			}
			throw new ManagerIsNotFoundException(contactId);
		}
		#region CheckCulture
		/// <summary>
		/// Возвращает <see cref="CultureInfo"/> запись пользователя по <paramref name="contactId"/>. 
		/// </summary>
		/// <param name="contactId">Идентификатор контакта.</param>
		/// <returns><see cref="CultureInfo"/>, <see langword="null"/> в случае отсутствия пользователя.</returns>
		public CultureInfo FindCultureByContactId(Guid contactId) {
			// Returns null when there is no user or the user has no culture name. FindCulture may
			// also return null for an unknown name.
			UserInfo userInfo = FindOrInitUser(contactId);
			if (userInfo != null && !userInfo.CultureName.IsNullOrEmpty()) {
				return GeneralResourceStorage.FindCulture(userInfo.CultureName);
			}
			return null;
		}
		/// <summary>
		/// Возвращает <see cref="CultureInfo"/> запись пользователя по <paramref name="roleId"/>. 
		/// </summary>
		/// <param name="roleId">Идентификатор роли.</param>
		/// <returns><see cref="CultureInfo"/>, <see langword="null"/> в случае отсутствия пользователя.</returns>
		public CultureInfo FindCultureByRoleId(Guid roleId) {
			// Never falls to null for a missing or mixed culture, because CalculateRoleCulture
			// substitutes DefCulture.
			return GetRoleInfo(roleId).Culture;
		}
		#endregion

		/// <inheritdoc/>
		public Task HandleAsync(AdminUnitChangedEvent notification, CancellationToken cancellationToken) {
			EntityChangeType changeType = notification.ChangeType;
			// An update touches the caches only when ContactId or SysCultureId changed. Edits to
			// other columns leave them as they are.
			if (changeType == EntityChangeType.Updated) {
				bool isUpdated = notification.ModifiedColumnValues.Any(cv =>
					cv.Name == "ContactId" || cv.Name == "SysCultureId");
				if (isUpdated) {
					// The entry of the contact the user had before is dropped, so it no longer
					// finds this user.
					if (notification.ModifiedColumnValues.FindByName("ContactId")?.OldValue is Guid oldContactId) {
						RemoveUserInfoCache(oldContactId);
					}
					// The entry is built first and then stored. Storing it under the new contact
					// key also drops the role dictionary.
					UserInfo userInfo = ActualizeUserInfoCache(notification);
					ActualizeUserInfoCache(userInfo);
				}
			} else if (changeType == EntityChangeType.Deleted) {
				// The event is raised from OnDeleting, so the entity still carries ContactId. When
				// the value is missing, Guid.Empty is used and only the role dictionary is
				// cleared.
				Guid contactId = notification.Entity.SafeGetColumnValue("ContactId", Guid.Empty);
				RemoveUserInfoCache(contactId);
			}
			return Task.CompletedTask;
		}

		/// <inheritdoc/>
		public Task HandleAsync(OrgStructureChangedEvent notification, CancellationToken cancellationToken) {
			// Only the listed groups are pruned. The same dictionary is then written back under
			// its key through Update.
			if (notification.ChangedGroupIds != null) {
				ConcurrentDictionary<Guid, RoleInfo> rolesCache = CachedRoles;
				foreach (Guid id in notification.ChangedGroupIds) {
					rolesCache.TryRemove(id, out _);
				}
				_rolesCache.Update(RolesInfoCacheKey, rolesCache);
			} else {
				// Without a list of changed groups, every cached role is discarded.
				_rolesCache.Remove(RolesInfoCacheKey);
			}
			return Task.CompletedTask;
		}
		#endregion
	}
}
