/*
 * Keeps the application's license data in the database and keeps each user's license helper in
 * step with it. LoadLicense reads a license response, decrypts its data and, in one transaction,
 * replaces all SysLic rows and updates SysLicPackage rows. CreateLicenseRequest writes the
 * matching encrypted request. The public add and delete methods write SysLicUser rows, check the
 * CanManageLicUsers right and clear the affected users' cached LicHelper objects. Helpers are
 * cached per instance by user id and in shared application data with a modification time stamp; a
 * local copy counts only while its actualization time is later than that stamp.
 * RedistributeUserLicenses moves or removes a user's licenses under a static lock.
 */
namespace DorraVex.Core
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using System.IO;
	using System.Data;
	using System.Globalization;
	using System.Text;
	using System.Threading.Tasks;

	using System.Linq;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Store;
	using global::Common.Logging;

	#endregion

	#region Class: LicManager

	/// <summary>
	/// Provides management to the end-user license agreement file contents.
	/// </summary>
	public class LicManager : Manager<LicManagerItem, LicData>, ILicManager
	{

		#region Fields: Private

		/// <summary>
		/// Operation token: a package whose Operations text contains this substring is saved with
		/// IsSsp set, through IsSspLicense.
		/// </summary>
		private const string SSPLoginOperation = "SSPLogin";

		/// <summary>
		/// Backing field for QueryExecutor. It stays null until the first read creates an executor,
		/// unless the setter assigned one before that.
		/// </summary>
		private DB.IQueryExecutor _queryExecutor;

		private static readonly ILog _log = LogManager.GetLogger(typeof(LicManager));

		/// <summary>
		/// Static, so redistribution is serialized across every LicManager instance in the process,
		/// not only within one.
		/// </summary>
		private static readonly object _userLicenseRedistributionLock = new object();
		/// <summary>
		/// The <see cref="AppConnection"/> application connection.
		/// </summary>
		private readonly AppConnection _appConnection;
		/// <summary>
		/// The <see cref="ConcurrentDictionary{TKey,TValue}"/> license helper dictionary.
		/// </summary>
		private readonly ConcurrentDictionary<string, LicHelper> _licHelpers = new ConcurrentDictionary<string, LicHelper>();
		/// <summary>
		/// The <see cref="ConcurrentDictionary{TKey,TValue}"/> last license helper actualization times dictionary.
		/// </summary>
		private readonly ConcurrentDictionary<string, DateTime> _licHelpersActualizationDates = new ConcurrentDictionary<string, DateTime>();
		/// <summary>
		/// System administrators role identifier.
		/// </summary>
		private readonly Guid _systemAdministratorsId = new Guid("83A43EBC-F36B-1410-298D-001E8C82BCAD");

		/// <summary>
		/// The key prefix of cache LicHelper object.
		/// </summary>
		private readonly string _cacheKeyPrefix = "LicHelper_";

		/// <summary>
		/// The key prefix of cache LicHelper last change time object.
		/// </summary>
		private readonly string _cacheModificationKeyPrefix;

		/// <summary>
		/// The key of cache IsDemoMode value.
		/// </summary>
		private readonly string _isDemoModeKey = "IsDemoMode";

		#endregion

		#region Fields: Internal

		/// <summary>
		/// Right checked through DBSecurityEngine on the caller's connection before any public
		/// grant or revoke of user licenses and before DeleteLicenses.
		/// </summary>
		private const string ManageLicUsersOperationName = "CanManageLicUsers";
		/// <summary>
		/// Row limit that GetUsedLicensesSelect applies through Top, so a used-licenses listing
		/// returns at most 100 users.
		/// </summary>
		internal readonly int MaxSelectRowCount = 100;
		/// <summary>
		/// Largest number of user ids bound as query parameters in one chunk by
		/// AddLicPackagesForUsers and DeleteLicPackagesForUsers; for example, 4500 users run as
		/// chunks of 2000, 2000 and 500.
		/// </summary>
		private const int MaxQueryParamsCount = 2000;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates an instance of the <see cref="LicManager"/>.
		/// </summary>
		/// <param name="appConnection">The current application connection.</param>
		public LicManager(AppConnection appConnection)
		{
			// Throws for a null connection, so every member can rely on _appConnection and its
			// SystemUserConnection.
			ValidateUtilities.CheckArgumentNull(appConnection, "appConnection");
			_appConnection = appConnection;
			// Derived from the helper prefix, so a stamp key reads "LicHelper_Modified_" plus the
			// 32-digit id. It also starts with "LicHelper_", which lets ClearAllUserLicenseCache
			// drop helpers and stamps together.
			_cacheModificationKeyPrefix = _cacheKeyPrefix + "Modified_";
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Returns system user connection.
		/// </summary>
		private UserConnection SystemUserConnection => _appConnection.SystemUserConnection;

		/// <summary>
		/// Shared store that holds the cached LicHelper objects, their modification stamps and the
		/// cached demo-mode flag, so every LicManager instance on this application connection sees
		/// the same entries.
		/// </summary>
		private IDataStore ApplicationData => _appConnection.SystemUserConnection.ApplicationData;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Whether the work without a license is enabled.
		/// </summary>
		internal bool IsDemoMode => GetIsDemoMode();

		/// <summary>
		/// Get / Set query executor.
		/// </summary>
		internal DB.IQueryExecutor QueryExecutor
		{
			// Built lazily on the system connection. The redistribution queries and the
			// single-user insert and delete go through this executor, so replacing it through the
			// setter changes how all of them run.
			get => _queryExecutor ?? (_queryExecutor = new QueryExecutor(SystemUserConnection));
			set => _queryExecutor = value;
		}

		/// <summary>
		/// Gets or sets the application customer identifier.
		/// </summary>
		public string CustomerId
		{
			// Read through GetCustomerIdFromSysSetting on every access, so CheckCustomerId always
			// compares against the current stored value.
			get => GetCustomerIdFromSysSetting();
			internal set => SetCustomerIdToSysSetting(value);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Creates licenses helper.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="throwLicExceptions">Flag for disable the generating of license exception.</param>
		/// <returns>Returns initialized license helper.</returns>
		internal LicHelper CreateLicHelper(UserConnection userConnection, bool throwLicExceptions)
		{
			// Builds a helper on the caller's connection and initializes it at once;
			// GetInitializedLicHelper calls this only when no shared helper exists for the user.
			var licHelper = new LicHelper(userConnection);
			licHelper.Initialize(throwLicExceptions);
			return licHelper;
		}

		/// <summary>
		/// Gets the license helper if the license is initialized. In another case license helper will be initialized.
		/// </summary>
		/// <param name="userConnection">Working user connection.</param>
		/// <param name="throwLicExceptions">Flag for disable the generating of license exception.</param>
		/// <returns>Returns license helper.</returns>
		internal LicHelper GetInitializedLicHelper(UserConnection userConnection, bool throwLicExceptions)
		{
			// The user id in "N" format (32 hex digits) keys both local dictionaries and the
			// suffix of the shared cache keys.
			Guid userId = userConnection.CurrentUser.Id;
			string licHelperUserKey = userId.ToString("N");
			// The local copy is used only if the shared modification stamp still exists and the
			// local actualization time is strictly later. Any change that clears or re-stamps the
			// shared entry makes every instance fall through and reload.
			if (_licHelpers.ContainsKey(licHelperUserKey) && GetIsUserLicHelperActual(licHelperUserKey))
			{
				return _licHelpers[licHelperUserKey];
			}
			// Second tier: a helper another instance stored in shared application data.
			LicHelper licHelper = GetLicHelper(userId);
			if (licHelper == null)
			{
				// No shared helper exists, so a new one is built and published; SetLicHelper also
				// writes a fresh modification stamp.
				licHelper = CreateLicHelper(userConnection, throwLicExceptions);
				SetLicHelper(userId, licHelper);
			}
			else
			{
				// The shared helper is rebound to the caller's connection before it is handed
				// back.
				licHelper.UserConnection = userConnection;
				// A helper that holds no operations is initialized again, except in demo mode,
				// where no license rows are expected.
				if (licHelper.LicOperations.Count == 0 && !IsDemoMode)
				{
					licHelper.Initialize(throwLicExceptions);
				}
			}
			// Records the local copy and then its actualization time. Both are taken after any
			// SetLicHelper stamp, so the next call can normally return the local copy directly.
			_licHelpers[licHelperUserKey] = licHelper;
			_licHelpersActualizationDates[licHelperUserKey] = DateTime.UtcNow;
			return licHelper;
		}

		/// <summary>
		/// Clears isDemoMode cache.
		/// </summary>
		internal void ActualizeIsDemoMode()
		{
			// Drops only the cached flag; the next IsDemoMode read recomputes it from the due date
			// or the SysLic row count.
			ApplicationData.Remove(_isDemoModeKey);
		}

		/// <summary>
		/// Clear load license helper <see cref="LicHelper"/> from application cache by user.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		internal void ClearUserLicenseCache(Guid userId) 
		{
			// Removes the shared helper of the user.
			var cacheKey = _cacheKeyPrefix + userId.ToString("N");
			ApplicationData.Remove(cacheKey);

			// Also removes the stamp; without it GetIsUserLicHelperActual returns false in every
			// instance, so each one reloads the helper on its next call.
			var modificationCacheKey = userId.ToString("N");
			ApplicationData.Remove(_cacheModificationKeyPrefix + modificationCacheKey);
		}

		/// <summary>
		/// Gets load license helper <see cref="LicHelper"/> from application cache by user.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <returns><see cref="LicHelper"/>Found.</returns>
		internal LicHelper GetLicHelper(Guid userId) 
		{
			var cacheKey = _cacheKeyPrefix + userId.ToString("N");
			// The "as" cast yields null for a missing entry or one of another type, which
			// GetInitializedLicHelper treats as a cache miss.
			return ApplicationData[cacheKey] as LicHelper;
		}

		/// <summary>
		/// Save load license helper <see cref="LicHelper"/> to application cache by user.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="licHelper"><see cref="LicHelper"/>Saved.</param>
		internal void SetLicHelper(Guid userId, LicHelper licHelper) {
		// Stores the helper and stamps its modification time with UtcNow; local copies actualized
		// before this moment then stop counting as current.
		var cacheKey = _cacheKeyPrefix + userId.ToString("N");
		ApplicationData[cacheKey] = licHelper;
		ApplicationData[_cacheModificationKeyPrefix + userId.ToString("N")] = DateTime.UtcNow;
	}

		/// <summary>
		/// Returns <see cref="DB.Select"/> to get user licenses.
		/// </summary>
		/// <param name="sysLicInfoList"> Used <see cref="SysLicInfo"/> rows</param>
		/// <param name="searchContactName">Search contact name</param>
		/// <param name="searchProductId">Search data in package</param>
		/// <param name="showOnlyLicensedUsers">Indicates if only licensed users should be retrieved</param>
		/// <returns><see cref="DB.Select"/> to get user licenses.</returns>
		internal DB.Select GetUsedLicensesSelect(
			List<SysLicInfo> sysLicInfoList, bool showOnlyLicensedUsers,
			string searchContactName = null, Guid searchProductId = default)
		{
			// Lists active User-type units with contact, account and department names, limited to
			// MaxSelectRowCount rows.
			var select = new DB.Select(SystemUserConnection)
				.Top(MaxSelectRowCount);

			AddColumnsBlockToUsedLicensesSelect(select);

			var sysLicPackageIds = new List<Guid>(sysLicInfoList.Count);

			// Adds one boolean column per package, true when a SysLicUser row links the package to
			// the row's user. Its alias is a hex hash of the package's cleaned item name. When
			// showOnlyLicensedUsers is set, the call also collects the package ids.
			foreach (var sysLicInfo in sysLicInfoList)
			{
				var query = GetLicensePackageQuery(sysLicInfo, sysLicPackageIds, showOnlyLicensedUsers);
				var queryAlias = StringUtilities.GetHexHashCode(sysLicInfo.GetCleanItemName());
				select.Column(query).As(queryAlias);
			}

			AddFromBlockToUsedLicensesSelect(select);
			AddWhereBlockToUsedLicensesSelect(select);

			if (!string.IsNullOrWhiteSpace(searchContactName))
			{
				AddContactNameFilter(select, searchContactName);
			}

			// A specific product replaces the collected ids, so the licensed-users filter then
			// narrows to that one package.
			if (GuidUtilities.IsNotEmpty(searchProductId))
			{
				sysLicPackageIds.Clear();
				sysLicPackageIds.Add(searchProductId);
			}

			// The filter applies when only licensed users are wanted and at least one package id
			// was collected, or when a product is given. For example, showOnlyLicensedUsers false
			// with product X still filters to holders of X.
			if ((showOnlyLicensedUsers && sysLicPackageIds.Count > 0) || GuidUtilities.IsNotEmpty(searchProductId))
			{
				AddOnlyLicensedUsersFilter(select, sysLicPackageIds);
			}

			return select;
		}

		/// <summary>
		/// Returns the (product, user) pairs whose personal licenses were taken away. It reads the
		/// candidates once without the lock and returns an empty collection when there are none.
		/// </summary>
		internal virtual Collection<(string ProductName, string UserName)> RedistributeUserLicenses(Guid userId)
		{
			IList<UserLicenseRedistributionDto> dtos = GetUserLicensesRedistributions(userId);
			Collection<(string ProductName, string UserName)> userProductRedistributionName =
				new Collection<(string ProductName, string UserName)>();
			if (dtos.Count > 0)
			{
				lock(_userLicenseRedistributionLock)
				{
					// Re-read under the lock, because another thread may have redistributed the
					// same packages between the first read and taking the lock.
					dtos = GetUserLicensesRedistributions(userId);
					foreach (UserLicenseRedistributionDto dto in dtos)
					{
						// Number of licenses freed on the current package by moving users to the
						// renamed package; it stays 0 when no move is possible.
						int countFreeLicences = 0;
						if (CanMoveToNewFreeUserLicense(dto))
						{
							countFreeLicences = MoveToNewFreeUserLicense(dto);
						}
						// Кол-во занятых пользователем лиц. после перехода на продукт с большим кол-вом беспл. лиц.
						dto.DistributedLicCount -= countFreeLicences;
						// Only personal licenses still over the paid count lead to removal, and
						// the removed users are added to the result.
						if (IsPersonalLicCountExceed(dto))
						{
							userProductRedistributionName.AddRange(DeleteUsersLicensesByPriority(dto));
						}
					}
				}
			}
			return userProductRedistributionName;
		}

		/// <summary>
		/// For a personal new package, a move is possible while it has unused seats: paid above
		/// distributed. Otherwise the current package must have no paid licenses and the new
		/// package must have some, as in the second case of the redistribution query.
		/// </summary>
		private bool CanMoveToNewFreeUserLicense(UserLicenseRedistributionDto dto)
		{
			if (dto.NewLicIsPersonal)
			{
				return dto.NewPaidLicCount > dto.NewDistributedLicCount;
			}
			var currProductFreeLicExist = dto.PaidLicCount == 0;
			var newProductFreeLicExist = dto.NewPaidLicCount > 0;
			return currProductFreeLicExist && newProductFreeLicExist;
		}

		/// <summary>
		/// Over-distribution counts only for personal licenses; for example, 11 distributed and 10
		/// paid gives true.
		/// </summary>
		private bool IsPersonalLicCountExceed(UserLicenseRedistributionDto dto) =>
			dto.LicIsPersonal && dto.DistributedLicCount > dto.PaidLicCount;

		/// <summary>
		/// Runs the redistribution query for the user and maps each row to a DTO; each row is one
		/// active package of the user joined with its renamed package, if any.
		/// </summary>
		private IList<UserLicenseRedistributionDto> GetUserLicensesRedistributions(Guid userId)
		{
			var select = GetUserLicenseRedistributionSelect(userId);
			IList<UserLicenseRedistributionDto> dtos = new List<UserLicenseRedistributionDto>();
			
			QueryExecutor.ExecuteReader(select, (IDataReader dataReader) =>
			{
				while(dataReader.Read())
				{
					dtos.Add(new UserLicenseRedistributionDto()
					{
						LicPackageId = dataReader.GetColumnValue<Guid>("LicPackageId"),
						LicPackageName = dataReader.GetColumnValue<string>("LicPackageName"),
						PaidLicCount = dataReader.GetColumnValue<int>("PaidLicCount"),
						DistributedLicCount = dataReader.GetColumnValue<int>("DistributedLicCount"),
						LicIsPersonal = dataReader.GetColumnValue<bool>("LicIsPersonal"),
						NewPaidLicCount = dataReader.GetColumnValue<int>("NewPaidLicCount"),
						NewLicIsPersonal = dataReader.GetColumnValue<bool>("NewLicIsPersonal"),
						NewLicPackageId = dataReader.GetColumnValue<Guid>("NewLicPackageId"),
						NewLicPackageName = dataReader.GetColumnValue<string>("NewLicPackageName"),
						NewDistributedLicCount = dataReader.GetColumnValue<int>("NewDistributedLicCount"),
						UserId = userId
					});
				}
			});
			// Logs how many package rows qualified for this user.
			_log.Info($"Redistribution: package count = {dtos.Count}, userId={userId}");
			return dtos;
		}

		/// <summary>
		/// Chooses the move strategy by the new package's licensing type.
		/// </summary>
		private int MoveToNewFreeUserLicense(UserLicenseRedistributionDto userLicenseDto)
		{
			if (userLicenseDto.NewLicIsPersonal)
			{
				return MoveToNewFreeUserPersonalLicense(userLicenseDto);
			}
			return MoveToNewFreeUserConcurrentLicense(userLicenseDto);
		}

		/// <summary>
		/// Moves users from the old package to the personal new package, up to the number of its
		/// free seats. Each user moves in a transaction of its own, and the method returns how many
		/// users were selected.
		/// </summary>
		private int MoveToNewFreeUserPersonalLicense(UserLicenseRedistributionDto userLicenseDto)
		{
			_log.Warn(string.Format(
				(string)new LocalizableString("DorraVex.Core", "LicManager.Message.PersonalLicensesExceed"),
				userLicenseDto.LicPackageName));
			// Example: 10 paid and 7 distributed on the new package gives 3 users to move.
			int freeLicenseCount = userLicenseDto.NewPaidLicCount - userLicenseDto.NewDistributedLicCount;
			// Administrators and the most recently active users come first; users who already hold
			// the new package are excluded.
			Collection<SysLicUserDto> usersForLicRedistribute = GetPrioritizedLicUsers(
				freeLicenseCount, userLicenseDto.LicPackageId, userLicenseDto.NewLicPackageId, true);
			foreach (SysLicUserDto user in usersForLicRedistribute)
			{
				using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection())
				{
					try
					{
						dbExecutor.StartTransaction();
						// Add runs before delete, so a failure in between rolls back and leaves
						// the user on the old package. Both calls check CanManageLicUsers on the
						// system connection and clear the user's cache.
						AddUserLicense(SystemUserConnection, user.Id, userLicenseDto.NewLicPackageId);
						DeleteUserLicense(SystemUserConnection, user.Id, userLicenseDto.LicPackageId);
						dbExecutor.CommitTransaction();
						_log.Warn(string.Format(
							(string)new LocalizableString("DorraVex.Core", "LicManager.Message.AddPersonalLicense"),
							userLicenseDto.NewLicPackageName, user.Name));
						_log.Warn(string.Format(
							(string)new LocalizableString("DorraVex.Core", "LicManager.Message.PersonalLicensesTakenAway"),
							userLicenseDto.LicPackageName, user.Name));
					}
					catch
					{
						// The failure is rolled back and not rethrown, so the loop goes on with
						// the next user.
						dbExecutor.RollbackTransaction();
					}
				}
			}
			return usersForLicRedistribute.Count;
		}

		/// <summary>
		/// In one transaction, copies every active holder of the old package to the new concurrent
		/// package and then deletes all active rows of the old package. It returns the number
		/// deleted, or 0 when the transaction fails and is rolled back.
		/// </summary>
		private int MoveToNewFreeUserConcurrentLicense(UserLicenseRedistributionDto userLicenseDto)
		{
			_log.Warn(string.Format(
				(string)new LocalizableString("DorraVex.Core", "LicManager.Message.ConcurrentLicensesExceed"),
				userLicenseDto.LicPackageName));
			using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection())
			{
				try
				{
					dbExecutor.StartTransaction();
					// Inserting first means that holders are never without either package if the
					// delete fails.
					int addedUsersLicenses = AddUsersLicensesOnNewPackage(userLicenseDto);
					int userlicensesCountOnInnitialPackage = DeleteUserLicensesOnNotPaidPackage(userLicenseDto);
					dbExecutor.CommitTransaction();
					_log.Warn(string.Format(
						(string)new LocalizableString("DorraVex.Core", "LicManager.Message.AddConcurrentLicenses"),
						userLicenseDto.NewLicPackageName, addedUsersLicenses));
					_log.Warn(string.Format(
						(string)new LocalizableString("DorraVex.Core", "LicManager.Message.ConcurrentLicensesTakenAway"),
						userLicenseDto.LicPackageName, userlicensesCountOnInnitialPackage));
					return userlicensesCountOnInnitialPackage;
				}
				catch
				{
					dbExecutor.RollbackTransaction();
				}
			}
			return 0;
		}

		/// <summary>
		/// Picks up to userCount holders of licPackageId in priority order. The inner query gives
		/// each holder an admin-role count and the start of their latest session. With adminsFirst,
		/// administrators and then recent sessions lead. Without it, non-administrators and users
		/// with no or the oldest session lead; that is the order in which licenses are taken away.
		/// </summary>
		private Collection<SysLicUserDto> GetPrioritizedLicUsers(int userCount, Guid licPackageId, Guid excludingLicPackageId,
				bool adminsFirst)
		{
			// Same role id as _systemAdministratorsId; it is counted per user as IsAdmin.
			var systemAdministrators = new Guid("83A43EBC-F36B-1410-298D-001E8C82BCAD");
			var result = new Collection<SysLicUserDto>();
			// список пользователей из текущего пакета в отсортированном порядке
			var sysAdminUnitsSubSelect = new Select(SystemUserConnection).Distinct().Column("SA", "Id"). 
				Column("SA", "Name").
				Column(
					new Select(SystemUserConnection).Column(Func.Count(Column.Asterisk())).As("IsAdmin")
					.From("SysAdminUnitInRole")
					.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual("SA", "Id")
					.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(Column.Parameter(systemAdministrators)))
					.As("IsAdmin")
				.Column(
					new Select(SystemUserConnection).Column(Func.Max("SessionStartDate")).As("MaxSessionStartDate")
					.From("SysUserSession")
					.Where("SysUserSession", "SysUserId").IsEqual("SA", "Id"))
					.As("MaxSessionDate")
				.From("SysAdminUnit").As("SA")
				.InnerJoin("SysLicUser").On("SysLicUser", "SysUserId").IsEqual("SA", "Id")
				.Where("SysLicUser", "SysLicPackageId").IsEqual(Column.Parameter(licPackageId)) as Select;
			// Guid.Empty turns off the exclusion, as DeleteUsersLicensesByPriority uses it.
			if (GuidUtilities.IsNotEmpty(excludingLicPackageId))
			{
				// исключить пользователей из licPackageName, которых уже имеют лиц. в продукте с большим кол-вом беспл. лиц.
				sysAdminUnitsSubSelect.And().Not().Exists(new Select(SystemUserConnection).
					Column("Id").From("SysLicUser")
					.Where("SysLicUser", "SysLicPackageId").IsEqual(Column.Parameter(excludingLicPackageId))
					.And("SA", "Id").IsEqual("SysLicUser", "SysUserId"));
			}
			// Both sort keys use the same direction, so admins-first also means
			// most-recent-session-first.
			var orderDirection = adminsFirst ? OrderDirectionStrict.Descending : OrderDirectionStrict.Ascending;
			var select = new Select(SystemUserConnection).Top(userCount)
				.Column("Id").Column("Name")
				.From(sysAdminUnitsSubSelect).As("Users")
				.OrderBy(orderDirection, "IsAdmin")
				.OrderBy(orderDirection,
					Func.IsNull(Column.SourceColumn("MaxSessionDate"), Column.Parameter(DateTime.MinValue)))
				as Select;
			QueryExecutor.ExecuteReader(select, (IDataReader dataReader) =>
			{
				while(dataReader.Read())
				{
					result.Add(new SysLicUserDto()
					{
						Id = dataReader.GetColumnValue<Guid>("Id"),
						Name = dataReader.GetColumnValue<string>("Name")
					});
				}
			});
			return result;
		}

		/// <summary>
		/// Removes personal licenses of the package beyond its paid count, non-administrators with
		/// the oldest or no sessions first, and returns the (package, user) pairs removed. Each
		/// delete runs on its own, without a shared transaction.
		/// </summary>
		private Collection<(string ProductName, string UserName)> DeleteUsersLicensesByPriority(
			UserLicenseRedistributionDto userLicenseDto)
		{
			// Example: 12 distributed and 10 paid means 2 users lose the license.
			int exceessLicCount = userLicenseDto.DistributedLicCount - userLicenseDto.PaidLicCount;
			_log.Warn(string.Format(
				(string)new LocalizableString("DorraVex.Core", "LicManager.Message.PersonalLicensesExceed"),
				userLicenseDto.LicPackageName));
			Collection<SysLicUserDto> usersForDeleteLic =
				GetPrioritizedLicUsers(exceessLicCount, userLicenseDto.LicPackageId, Guid.Empty, false);
			var userProductRedistributionName = new Collection<(string ProductName, string UserName)>();
			foreach (SysLicUserDto user in usersForDeleteLic)
			{
				DeleteUserLicense(SystemUserConnection, user.Id, userLicenseDto.LicPackageId);
				userProductRedistributionName.Add((userLicenseDto.LicPackageName, user.Name));
				_log.Warn(string.Format(
					(string)new LocalizableString("DorraVex.Core", "LicManager.Message.PersonalLicensesTakenAway"),
					userLicenseDto.LicPackageName, user.Name));
			}
			return userProductRedistributionName;
		}

		/// <summary>
		/// Copies every active holder of the old package into the new package through one INSERT …
		/// SELECT, skipping users already active there, and returns the number of rows inserted.
		/// </summary>
		private int AddUsersLicensesOnNewPackage(UserLicenseRedistributionDto userLicenseDto)
		{
			// Empty ids would make the insert match nothing or insert rows without a package, so
			// they are rejected first.
			ValidateUtilities.CheckArgumentEmpty(userLicenseDto.UserId, nameof(userLicenseDto.UserId));
			ValidateUtilities.CheckArgumentEmpty(userLicenseDto.LicPackageId, nameof(userLicenseDto.LicPackageId));
			ValidateUtilities.CheckArgumentEmpty(userLicenseDto.NewLicPackageId, nameof(userLicenseDto.NewLicPackageId));

			var querySelect = new Select(SystemUserConnection)
				.Column(Column.Parameter(userLicenseDto.NewLicPackageId)).As("SysLicPackageId")
				.Column("slu", "SysUserId")
				.Column(Column.Parameter(true)).As("Active")
				.From("SysLicUser").As("slu")
				.Where("slu", "SysLicPackageId").IsEqual(Column.Parameter(userLicenseDto.LicPackageId))
				.And("slu", "Active").IsEqual(Column.Parameter(true))
				.And().Not().Exists(new Select(SystemUserConnection)
					.Column(Column.Parameter(1)).As("ex")
					.From("SysLicUser").As("user")
					.Where("user", "SysUserId").IsEqual("slu", "SysUserId")
					.And("user", "SysLicPackageId").IsEqual(Column.Parameter(userLicenseDto.NewLicPackageId))
					.And("user", "Active").IsEqual(Column.Parameter(true))
			) as Select;
			DB.InsertSelect insertSelect = new DB.InsertSelect(SystemUserConnection)
				.Into("SysLicUser").Set("SysLicPackageId", "SysUserId", "Active").FromSelect(querySelect);
			return QueryExecutor.Execute(insertSelect);
		}

		/// <summary>
		/// Deletes every active row of the old package, not only the current user's, and returns
		/// the number of rows deleted.
		/// </summary>
		private int DeleteUserLicensesOnNotPaidPackage(UserLicenseRedistributionDto userLicenseDto)
		{
			ValidateUtilities.CheckArgumentEmpty(userLicenseDto.LicPackageId, nameof(userLicenseDto.LicPackageId));
			var deleteSelect = new DB.Delete(SystemUserConnection)
				.From("SysLicUser")
				.Where("SysLicUser", "SysLicPackageId").IsEqual(Column.Parameter(userLicenseDto.LicPackageId))
				.And("SysLicUser", "Active").IsEqual(Column.Parameter(true)) as DB.Delete;
			return QueryExecutor.Execute(deleteSelect);
		}

		#endregion

		#region Methods: Private

		/// <inheritdoc cref="Manager{T,V}.InitializeInstance"/>
		protected override LicData InitializeInstance(LicManagerItem item) => item.Instance;


		/// <inheritdoc cref="Manager{T,V}.InitializeSafeInstance"/>
		protected override LicData InitializeSafeInstance(LicManagerItem item) => item.Instance;


		/// <inheritdoc cref="Manager{T,V}.CreateItemCollection"/>
		protected override IManagerItemCollection<IManagerItem> CreateItemCollection() => new LicManagerItemCollection();


		internal static bool GetIsLicVersionGreaterThanCoreVersion(string licVersion)
		{
			Version coreVersion = AssemblyUtilities.GetExecutingAssemblyVersion();
			if (Version.TryParse(licVersion, out Version licVersionParsed))
			{
				if (licVersionParsed.Major > coreVersion.Major)
				{
					return true;
				}
				if (licVersionParsed.Major == coreVersion.Major && licVersionParsed.Minor > coreVersion.Minor)
				{
					return true;
				}
				if (licVersionParsed.Major == coreVersion.Major && licVersionParsed.Minor == coreVersion.Minor
					&& licVersionParsed.Build >= coreVersion.Build)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Before the configured due date this always returns true without touching the database.
		/// After it, the cached flag is used, or the flag is computed once and cached until
		/// ActualizeIsDemoMode clears it.
		/// </summary>
		private bool GetIsDemoMode()
		{
			if (DateTime.UtcNow < GlobalAppSettings.DemoModeWithoutRestrictionsDueDate)
			{
				return true;
			}
			var applicationData = ApplicationData;
			object isDemoMode = applicationData[_isDemoModeKey];
			if (isDemoMode != null)
			{
				return (bool)isDemoMode;
			}
			bool isDemoModeFromDb = GetIsDemoModeFromDb();
			applicationData[_isDemoModeKey] = isDemoModeFromDb;
			return isDemoModeFromDb;
		}

		/// <summary>
		/// Demo mode means the SysLic table has no rows at all.
		/// </summary>
		private bool GetIsDemoModeFromDb()
		{
			int licCount = (int)new Select(SystemUserConnection)
				.Column(Func.Count(Column.Asterisk())).From("SysLic")
				.ExecuteScalar<int>();
			return licCount == 0;
		}

		/// <summary>
		/// Writes the plain inner request; CreateLicenseRequest encrypts this text before wrapping
		/// it.
		/// </summary>
		private static void CreateLicenseRequestString(TextWriter writer, string url, string customerId, string version)
		{
			using (var xmlDataWriter = new XmlDataWriter(new XmlDataWriterSettings(), writer))
			{
				xmlDataWriter.WriteStartObject("Licenses");
				xmlDataWriter.WriteValue("CustomerId", customerId);
				xmlDataWriter.WriteValue("FileVersion", version);
				xmlDataWriter.WriteValue("ServerUniqueId", string.Empty, "stringValue");
				xmlDataWriter.WriteValue("Url", url);
				xmlDataWriter.WriteFinishObject();
			}
		}

		/// <summary>
		/// Plain substring test on the package's Operations text.
		/// </summary>
		private static bool IsSspLicense(string operations)
		{
			return operations.Contains(SSPLoginOperation);
		}

		/// <summary>
		/// Wraps the encrypted payload with Direction "Request"; LoadLicense accepts only a file
		/// whose Direction is "Response".
		/// </summary>
		private static void CreateResultLicenseRequestString(Stream innerStream, string encryptedRequest, string customerId, string version)
		{
			using (var ms = new XmlDataWriter(new XmlDataWriterSettings(), innerStream))
			{
				ms.WriteStartObject("Licenses");
				ms.WriteValue("Direction", "Request");
				ms.WriteValue("CustomerId", customerId);
				ms.WriteValue("FileVersion", version);
				ms.WriteValue("Data", encryptedRequest);
				ms.WriteFinishObject();
			}
		}

		/// <summary>
		/// Wraps the text in % on both sides, so "ann" matches any contact name containing it.
		/// </summary>
		private static void AddContactNameFilter(DB.Query select, string searchContactName)
		{
			select.And("Contact", "Name")
				.IsLike(Column.Parameter($"{'%'}{searchContactName}{'%'}"));
		}

		/// <summary>
		/// Selects the unit id and the contact, account and department names; the joins in
		/// AddFromBlockToUsedLicensesSelect supply the aliases.
		/// </summary>
		private static void AddColumnsBlockToUsedLicensesSelect(Select select)
		{
			select
				.Column("SysAdminUnit", "Id").As("Id")
				.Column("Contact", "Name").As("SysUserName")
				.Column("Account", "Name").As("AccountName")
				.Column("Department", "Name").As("DepartmentName");
		}

		/// <summary>
		/// Outer joins keep users that have no contact, account or department; their name columns
		/// come back null.
		/// </summary>
		private static void AddFromBlockToUsedLicensesSelect(Select select)
		{
			select.From("SysAdminUnit")
				.LeftOuterJoin("Contact").As("Contact")
				.On("Contact", "Id").IsEqual("SysAdminUnit", "ContactId")
				.LeftOuterJoin("Account").As("Account")
				.On("Account", "Id").IsEqual("Contact", "AccountId")
				.LeftOuterJoin("Department")
				.On("Department", "Id").IsEqual("Contact", "DepartmentId");
		}

		/// <summary>
		/// Restricts the list to active units of the User type.
		/// </summary>
		private static void AddWhereBlockToUsedLicensesSelect(Select select)
		{
			select.Where("SysAdminUnit", "SysAdminUnitTypeValue")
				.IsEqual(Column.Parameter(SysAdminUnitType.User))
				.And("SysAdminUnit", "Active")
				.IsEqual(Column.Parameter(true));
		}

		/// <summary>
		/// Rejects a license file whose version is older than the running core.
		/// </summary>
		private static void CheckAssemblyVersion(string fileVersion)
		{
			bool isLicVersionCorrect = GetIsLicVersionGreaterThanCoreVersion(fileVersion);
			if (!isLicVersionCorrect)
			{
				throw new LicException(
					(string)new LocalizableString("DorraVex.Core", "LicHelper.Exception.InvalidResponseFormat"));
			}
		}

		/// <summary>
		/// Yields one (package id, user id, true) row per package with that name, as the insert
		/// source that gives the current user a license.
		/// </summary>
		private static Select GetCurrentUserLicenseSelect(
			string licPackageName, Guid currentUserId, UserConnection userConnection)
		{
			var select = new Select(userConnection)
				.Column("SysLicPackage", "Id")
				.Column(Column.Parameter(currentUserId))
				.Column(Column.Parameter(true))
				.From("SysLicPackage")
					.Where("SysLicPackage", "Name").IsEqual(Column.Parameter(licPackageName))
				as Select;
			return select;
		}

		/// <summary>
		/// Splits the items into chunks and runs at most three chunks at a time. Each chunk gets
		/// its own DBExecutor from the factory, because parallel chunks cannot share one executor.
		/// Parallel.ForEach collects exceptions from the chunks into an AggregateException.
		/// </summary>
		private void ProcessByChunks<T>(IEnumerable<T> collection, int chunkSize, Action<IEnumerable<T>, DBExecutor> chunkAction)
		{
			IEnumerable<IEnumerable<T>> chunks = collection.SplitOnChunks(chunkSize);
			Func<DBExecutor> dbExecutorFactory = SystemUserConnection.DbExecutorFactory;
			var options = new ParallelOptions { MaxDegreeOfParallelism = 3 };
			Parallel.ForEach(chunks, options, (chunk) =>
			{
				using (var dBExecutor = dbExecutorFactory())
				{
					chunkAction(chunk, dBExecutor);
				}
			});
		}

		/// <summary>
		/// With the sys-settings engine feature on, only the default value is read; otherwise the
		/// value is resolved for the system user connection.
		/// </summary>
		private string GetCustomerIdFromSysSetting()
		{
			if (!GlobalAppSettings.FeatureUseSysSettingsEngine)
			{
				return SysSettings.GetValue(SystemUserConnection, "CustomerId", string.Empty);
			}
			return SysSettings.GetDefValue(SystemUserConnection, "CustomerId", string.Empty);
		}

		/// <summary>
		/// Special characters are stripped before storing. With the engine on, only the default
		/// value is written. Otherwise the value is written for the root admin group, for the SSP
		/// root group when one exists, and as the default.
		/// </summary>
		private void SetCustomerIdToSysSetting(string customerId)
		{
			var customerIdClear = customerId.RemoveSpecialCharacters();
			if (GlobalAppSettings.FeatureUseSysSettingsEngine)
			{
				SysSettings.SetDefValue(SystemUserConnection, "CustomerId", customerIdClear);
				return;
			}
			SysSettings.SetValue(SystemUserConnection, SystemUserConnection.RootAdminUnitGroupId, "CustomerId", customerIdClear);
			if (!SystemUserConnection.RootSSPAdminUnitGroupId.IsEmpty())
			{
				SysSettings.SetValue(SystemUserConnection, SystemUserConnection.RootSSPAdminUnitGroupId, "CustomerId", customerIdClear);
			}
			SysSettings.SetDefValue(SystemUserConnection, "CustomerId", customerIdClear);
		}

		/// <summary>
		/// Exact string comparison with the currently stored customer id; a mismatch is reported as
		/// an invalid response format.
		/// </summary>
		private void CheckCustomerId(string customerId)
		{
			if (!customerId.Equals(CustomerId))
			{
				throw new LicException(
					(string)new LocalizableString("DorraVex.Core", "LicHelper.Exception.InvalidResponseFormat"));
			}
		}

		/// <summary>
		/// Removes every shared key starting with the helper prefix, which includes the
		/// modification stamps, so every user's helper reloads on next use.
		/// </summary>
		private void ClearAllUserLicenseCache()
		{
			foreach (string key in ApplicationData.Keys)
			{
				if (key.StartsWith(_cacheKeyPrefix))
				{
					ApplicationData.Remove(key);
				}
			}
		}

		/// <summary>
		/// Reads the child elements of a SysLic element into the entity until the reader reports an
		/// empty name, then steps out. Unknown elements are skipped. Dates pass through the
		/// DateTime value type's load conversion, and LicType is cast from its integer value.
		/// </summary>
		private void ReadSysLicInfo(DataReader xmlReader, SysLic lic)
		{
			xmlReader.ReadInto();
			DataValueType dateTimeDataValueType = SystemUserConnection.DataValueTypeManager.GetInstanceByName("DateTime");
			while (xmlReader.CurrentName != string.Empty)
			{
				switch (xmlReader.CurrentName)
				{
					case "Count":
					case "SSPSchemaCount":
					case "SSPAdministratedSchemaCount":
						lic.SetColumnValue(xmlReader.CurrentName, xmlReader.GetIntValue());
						break;
					case "Key":
					case "LicVersion":
						lic.SetColumnValue(xmlReader.CurrentName, xmlReader.GetStringValue());
						break;
					case "StartDate":
					case "DueDate":
						lic.SetColumnValue(xmlReader.CurrentName,
							dateTimeDataValueType.GetValueForLoad(SystemUserConnection, xmlReader.GetDateTimeValue()));
						break;
					case "LicType":
						lic.SetColumnValue(xmlReader.CurrentName, (SysLicType)xmlReader.GetIntValue());
						break;
				}
				xmlReader.Read();
			}
			xmlReader.ReadOut();
		}

		/// <summary>
		/// Collects the package fields and its SysLic children, upserts the package by Name and
		/// then saves each license. The &amp;&amp; chain short-circuits, so after the first failed
		/// save the remaining licenses are not saved and false is returned.
		/// </summary>
		private bool SaveSysPackageInfo(DataReader xmlReader)
		{
			xmlReader.ReadInto();
			string name = string.Empty;
			string publicKey = string.Empty;
			string operations = string.Empty;
			string key = string.Empty;
			var licenses = new EntityCollection(SystemUserConnection, "SysLic", "SystemEntitySchemaManager");
			while (xmlReader.CurrentName != string.Empty)
			{
				switch (xmlReader.CurrentName)
				{
					case "Name":
						name = xmlReader.GetStringValue();
						break;
					case "PublicKey":
						publicKey = xmlReader.GetStringValue();
						break;
					case "Operations":
						operations = xmlReader.GetStringValue();
						break;
					case "Key":
						key = xmlReader.GetStringValue();
						break;
					case "SysLic":
						// Personal unless the element carries its own LicType value.
						var lic = new SysLic(SystemUserConnection) { LicType = SysLicType.Personal };
						ReadSysLicInfo(xmlReader, lic);
						licenses.Add(lic);
						break;
				}
				xmlReader.Read();
			}
			xmlReader.ReadOut();
			var licPackage = new SysLicPackage(SystemUserConnection);
			var columnsToFetch = new List<string> { "Id", "Name" };
			// Reuses the id of an existing package with the same name; otherwise a new id makes
			// Save insert a new row.
			if (!licPackage.FetchFromDB("Name", name, columnsToFetch, true))
			{
				licPackage.Id = Guid.NewGuid();
			}
			licPackage.Name = name;
			licPackage.PublicKey = publicKey;
			licPackage.Operations = operations;
			licPackage.Key = key;
			licPackage.IsSsp = IsSspLicense(operations);
			bool isSaved = licPackage.Save(true, true);
			foreach (SysLic lic in licenses)
			{
				// Links the license to the package id, whether found or new, before matching.
				lic.SysLicPackageId = licPackage.Id;
				var existingLic = new SysLic(SystemUserConnection);
				var conditions = new Dictionary<string, object>
				{
					{ "SysLicPackage", lic.SysLicPackageId },
					{ "DueDate", lic.DueDate }
				};
				// A license with the same package and due date is updated with only the columns
				// read from the file; otherwise the new row is inserted.
				if (existingLic.FetchFromDB(conditions, true))
				{
					foreach (EntityColumnValue columnValue in lic.ColumnValues)
					{
						if (columnValue.IsLoaded)
						{
							existingLic.SetColumnValue(columnValue.Name, columnValue.Value);
						}
					}
					isSaved = isSaved && existingLic.Save(true, true);
				}
				else
				{
					isSaved = isSaved && lic.Save(true, true);
				}
			}
			return isSaved;
		}

		/// <summary>
		/// Decrypts the data, decodes it from Base64 as ASCII and reads a SysPackages document. In
		/// one transaction it deletes all SysLic rows and then saves each package. An exception
		/// rolls back and is rethrown; a false save rolls back and returns false.
		/// </summary>
		private bool LoadLicenseInfo(string licenseResponse)
		{
			licenseResponse = new DESCryptoServiceProvider().Decrypt(licenseResponse);
			licenseResponse = Encoding.ASCII.GetString(Convert.FromBase64String(licenseResponse));
			using (var stringReader = new StringReader(licenseResponse))
			using (var xmlReader = new XmlDataReader(stringReader))
			{
				xmlReader.Read();
				if (xmlReader.CurrentName != "SysPackages")
				{
					throw new LicException(
						(string)new LocalizableString("DorraVex.Core", "LicHelper.Exception.InvalidResponseFormat"));
				}
				xmlReader.ReadInto();
				using (DBExecutor dbExecutor = SystemUserConnection.EnsureDBConnection())
				{
					dbExecutor.StartTransaction();
					// DeleteLicenses also clears the demo flag and every cached helper, and it
					// checks CanManageLicUsers on the system connection.
					DeleteLicenses(SystemUserConnection);
					try
					{
						bool isSaved = true;
						while (xmlReader.CurrentName != string.Empty)
						{
							switch (xmlReader.CurrentName)
							{
								case "CustomerId":
									// A mismatch throws inside the try, so the deletion above is
									// rolled back as well.
									CheckCustomerId(xmlReader.GetStringValue());
									break;
								case "FileVersion":
									CheckAssemblyVersion(xmlReader.GetStringValue());
									break;
								case "SysPackage":
									// Once a package fails to save, later packages are skipped by
									// short-circuit.
									isSaved = isSaved && SaveSysPackageInfo(xmlReader);
									break;
							}
							xmlReader.Read();
						}
						if (isSaved)
						{
							dbExecutor.CommitTransaction();
							return true;
						}
						dbExecutor.RollbackTransaction();
						return false;
					}
					catch
					{
						dbExecutor.RollbackTransaction();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Builds CASE WHEN EXISTS(a SysLicUser row for this package and the outer unit) THEN true
		/// ELSE false. The test ignores the Active flag. The package id is collected as a side
		/// effect only when the list is to be filtered.
		/// </summary>
		private QueryCase GetLicensePackageQuery(SysLicInfo sysLicInfo, List<Guid> sysLicPackageIds,
				bool showOnlyLicensedUsers)
		{
			Guid sysLicPackageId = sysLicInfo.SysLicPackageId;
			if (showOnlyLicensedUsers)
			{
				sysLicPackageIds.Add(sysLicPackageId);
			}
			var queryCase = new QueryCase();
			var existsCondition = new QueryCondition(DB.QueryConditionType.Exist);
			var licUserExpression = new QueryColumnExpression(new Select(SystemUserConnection)
				.Column("Id").From("SysLicUser")
				.Where("SysLicPackageId").IsEqual(Column.Parameter(sysLicPackageId))
				.And("SysUserId").IsEqual("SysAdminUnit", "Id"));
			existsCondition.RightExpressions.Add(licUserExpression);
			queryCase.AddWhenItem(existsCondition, Column.Parameter(true));
			queryCase.ElseExpression = Column.Parameter(false);
			return queryCase;
		}

		/// <summary>
		/// Keeps only users holding an active license for at least one of the given packages.
		/// </summary>
		private void AddOnlyLicensedUsersFilter(DB.Query select, List<Guid> sysLicPackageIds)
		{
			DB.Query licensedUsersSelect = new Select(SystemUserConnection)
				.Column("Id").From("SysLicUser")
				.Where("SysLicUser", "SysUserId").IsEqual("SysAdminUnit", "Id")
				.And("SysLicUser", "Active").IsEqual(Column.Parameter(true))
				.And("SysLicUser", "SysLicPackageId").In(Column.Parameters(sysLicPackageIds));
			select.And().Exists(licensedUsersSelect);
		}

		/// <summary>
		/// Sums the counts of the package's licenses valid today, but only while no SysLicUser row
		/// exists for the package at all. Once any user holds it, no row qualifies and the result
		/// is 0.
		/// </summary>
		private int GetAvailableLicenseCount(string licPackageName)
		{
			UserConnection userConnection = _appConnection.SystemUserConnection;
			var select = new Select(userConnection)
				.Column(Func.Sum("SysLic", "Count")).As("LicCount")
				.From("SysLic")
				.InnerJoin("SysLicPackage").On("SysLicPackage", "Id").IsEqual("SysLic", "SysLicPackageId")
				.Where("SysLicPackage", "Name").IsEqual(Column.Parameter(licPackageName))
				.And(new QueryParameter(DateTime.Now.Date)).IsBetween("StartDate").And("DueDate")
				.And().Not().Exists(new Select(userConnection)
					.Column(Column.Const(1)).From("SysLicUser")
					.Where("SysLicUser", "SysLicPackageId").IsEqual("SysLic", "SysLicPackageId")) as Select;
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			{
				using (IDataReader reader = select.ExecuteReader(dbExecutor))
				{
					if (reader.Read())
					{
						return reader.GetColumnValue<int>("LicCount");
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Takes up to licenseCount active system administrators other than the current user, most
		/// recent session first. The first column looks up the package id by name for the insert.
		/// </summary>
		private Select GetSystemAdministratorsLicenseSelect(int licenseCount, string licPackageName, Guid currentUserId,
				UserConnection userConnection)
		{
			return new Select(userConnection).Top(licenseCount)
				.Column(new Select(userConnection).Top(1)
					.Column("SysLicPackage", "Id").From("SysLicPackage")
					.Where("SysLicPackage", "Name").IsEqual(Column.Parameter(licPackageName)))
				.Column("SysAdminUnit", "Id")
				.Column(Column.Parameter(true))
				.From("SysAdminUnit")
				.InnerJoin("SysAdminUnitInRole").On("SysAdminUnitInRole", "SysAdminUnitId").IsEqual("SysAdminUnit", "Id")
				.LeftOuterJoin("SysUserSession").On("SysUserSession", "SysUserId").IsEqual("SysAdminUnit", "Id")
				.Where("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(Column.Parameter(_systemAdministratorsId))
				.And("SysAdminUnit", "Id").IsNotEqual(Column.Parameter(currentUserId))
				.And("SysAdminUnit", "Active").IsEqual(Column.Parameter(true))
				.GroupBy("SysAdminUnit", "Id")
				.OrderByDesc(Func.Max("SysUserSession", "SessionStartDate")) as Select;
		}

		/// <summary>
		/// Takes up to licenseCount active User or self-service portal users without the
		/// administrators role; the outer join on the role plus the IsNull test excludes
		/// administrators. Most recent session comes first, then ascending ConnectionType.
		/// </summary>
		private Select GetUserLicenseSelect(int licenseCount, string licPackageName, Guid currentUserId,
				UserConnection userConnection)
		{
			return new Select(userConnection).Top(licenseCount)
				.Column(new Select(userConnection).Top(1)
					.Column("SysLicPackage", "Id").From("SysLicPackage")
					.Where("SysLicPackage", "Name").IsEqual(Column.Parameter(licPackageName)))
				.Column("SysAdminUnit", "Id")
				.Column(Column.Parameter(true))
				.From("SysAdminUnit")
				.LeftOuterJoin("SysAdminUnitInRole").On()
					.OpenBlock("SysAdminUnit", "Id").IsEqual("SysAdminUnitInRole", "SysAdminUnitId")
					.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(Column.Parameter(_systemAdministratorsId))
				.CloseBlock()
				.LeftOuterJoin("SysUserSession").On("SysUserSession", "SysUserId").IsEqual("SysAdminUnit", "Id")
				.Where("SysAdminUnitInRole", "SysAdminUnitRoleId").IsNull()
				.And("SysAdminUnit", "Id").IsNotEqual(Column.Parameter(currentUserId))
				.And("SysAdminUnit", "Active").IsEqual(Column.Parameter(true))
				.And("SysAdminUnit", "SysAdminUnitTypeValue").In(new QueryColumnExpression[] {
					Column.Parameter(SysAdminUnitType.User),
					Column.Parameter(SysAdminUnitType.SelfServicePortalUser)
				})
				.GroupBy("SysAdminUnit", "Id")
				.GroupBy("SysAdminUnit", "ConnectionType")
				.OrderByDesc(Func.Max("SysUserSession", "SessionStartDate"))
				.OrderByAsc("SysAdminUnit", "ConnectionType") as Select;
		}

		/// <summary>
		/// Returns the number of rows inserted, which AddLicensesToActiveUsers subtracts from the
		/// remaining count.
		/// </summary>
		private int ExecuteUserLicenseInsert(Select usersSelect, UserConnection userConnection)
		{
			return new InsertSelect(userConnection).Into("SysLicUser")
				.Set("SysLicPackageId", "SysUserId", "Active")
				.FromSelect(usersSelect)
				.Execute();
		}

		/// <summary>
		/// Current only when this instance has an actualization time and the shared stamp exists,
		/// and the local time is strictly later than the stamp.
		/// </summary>
		private bool GetIsUserLicHelperActual(string userKey)
		{
			var ad = ApplicationData;
			var expiryDate = ad[$"{_cacheModificationKeyPrefix}{userKey}"];
			if (!_licHelpersActualizationDates.ContainsKey(userKey) || expiryDate == null)
			{
				return false;
			}
			return _licHelpersActualizationDates[userKey] > (DateTime)expiryDate;
		}

		/// <summary>
		/// Loads all inactive User-type ids and drops them from the input; ids of other types or
		/// with no SysAdminUnit row pass through.
		/// </summary>
		private Guid[] FilterUsersByIsActive(IEnumerable<Guid> userIds)
		{
			var inactiveUserIds = new List<Guid>();
			var select = new Select(SystemUserConnection).Column("Id").From("SysAdminUnit")
				.Where("SysAdminUnitTypeValue").IsEqual(Column.Parameter(SysAdminUnitType.User))
				.And("Active").IsEqual(Column.Parameter(false)) as Select;
			select.ExecuteReader(reader =>
				inactiveUserIds.Add(reader.GetColumnValue<Guid>("Id")));
			return userIds.Where(userId => !inactiveUserIds.Contains(userId)).ToArray();
		}

		/// <summary>
		/// Returns users holding an active license of the package whose own account is also active.
		/// </summary>
		private Guid[] GetLicensedUsers(Guid packageId)
		{
			var userIds = new List<Guid>();
			var select = new Select(SystemUserConnection).Column("SysUserId")
				.From("SysLicUser")
				.InnerJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysLicUser", "SysUserId")
				.Where("SysLicPackageId").IsEqual(Column.Parameter(packageId))
				.And("SysLicUser", "Active").IsEqual(Column.Parameter(true))
				.And("SysAdminUnit", "Active").IsEqual(Column.Parameter(true)) as Select;

			select.ExecuteReader(reader => userIds.Add(reader.GetColumnValue<Guid>("SysUserId")));

			return userIds.ToArray();
		}

		/// <summary>
		/// Maps package ids to names and throws for the first requested id that has no
		/// SysLicPackage row.
		/// </summary>
		private Dictionary<Guid, string> GetPackageNames(IEnumerable<Guid> packageIds)
		{
			var result = new Dictionary<Guid, string>();
			var select = new Select(SystemUserConnection).Column("Id").Column("Name")
				.From("SysLicPackage").Where("Id").In(Column.Parameters(packageIds)) as Select;
			select.ExecuteReader(reader => result.Add(reader.GetColumnValue<Guid>("Id"), reader.GetColumnValue<string>("Name")));
			// When all ids are found, FirstOrDefault yields Guid.Empty, which fails the IsNotEmpty
			// test.
			var notFound = packageIds.FirstOrDefault(packageId => !result.ContainsKey(packageId));
			if (notFound.IsNotEmpty())
			{
				throw new LicException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "LicHelper.Exception.SysLicPackageNotFound"), notFound));
			}
			return result;
		}

		/// <summary>
		/// Writes one "- " line per failed package with its name, available and required counts,
		/// joined by CRLF, inside the insufficient-licenses message.
		/// </summary>
		private string CreateNotEnoughLicensesErrorMessage(Dictionary<Guid, (int Available, int Required)> packages)
		{
			var packageNames = GetPackageNames(packages.Keys);

			string packagesString = string.Join(
				"\r\n",
				packages.Select(package => "- " + string.Format(
					(string)new LocalizableString("DorraVex.Core", "LicManager.Message.AvailableLicensesOutOfRequired"),
					packageNames[package.Key], package.Value.Available, package.Value.Required)));

			return string.Format(
				(string)new LocalizableString("DorraVex.Core", "LicManager.Exception.InsufficientLicensesForUsers"),
				packagesString);
		}

		/// <summary>
		/// A package whose operations mark it as a server package counts as Server, whatever the
		/// stored LicType says.
		/// </summary>
		private SysLicType GetSysLicTypeFromEntity(Entity entity)
		{
			if (LicHelper.GetIsServerLicPackage(entity.GetTypedColumnValue<string>("Operations")))
			{
				return SysLicType.Server;
			}
			return entity.GetTypedColumnValue<SysLicType>("LicType");
		}

		/// <summary>
		/// Throws one LicException that lists every package without enough free licenses for the
		/// users. Because &amp;&amp; binds tighter than ||, a package passes when its known free
		/// count covers all users, or when it is Competitive or Server.
		/// </summary>
		private void CheckArePackagesAvailableForUsers(Guid[] packageIds, Guid[] userIds)
		{
			var licenses = SystemUserConnection.LicHelper.GetAvailablePackages()
				.Select(lic => new
				{
					PackageId = lic.GetTypedColumnValue<Guid>("SysLicPackageId"),
					Name = lic.GetTypedColumnValue<string>("SysPackageName"),
					TotalCount = lic.GetTypedColumnValue<int>("Count"),
					Type = GetSysLicTypeFromEntity(lic),
					UsedCount = lic.GetTypedColumnValue<int>("PersonalLicCount")
				})
				.Where(lic => packageIds.Contains(lic.PackageId)).ToArray();

			// A package can have several license rows; their counts are summed per package. A
			// package with no available license sums to 0.
			var availableAmountOfLicensesPerPackage = packageIds.ToDictionary(
				packageId => packageId, packageId => licenses.Where(lic => lic.PackageId == packageId).Sum(lic => lic.TotalCount));

			var failedPackages = new Dictionary<Guid, (int, int)>();

			foreach (var packageId in packageIds)
			{
				var amountOfLicensesInPackage = availableAmountOfLicensesPerPackage[packageId];
				var packageLicense = licenses.FirstOrDefault(lic => lic.PackageId == packageId);
				// Type and used count come from the first license row of the package; both are
				// null when the package has none.
				var packageType = packageLicense?.Type;
				var usedCount = packageLicense?.UsedCount;
				if (usedCount != null && amountOfLicensesInPackage - usedCount >= userIds.Length
					|| packageType == SysLicType.Competitive || packageType == SysLicType.Server)
				{
					continue;
				}

				// A package with no licenses skips the query, so every requested user counts as
				// lacking it.
				Guid[] licensedUsers = amountOfLicensesInPackage == 0
					? new Guid[] {}
					: GetLicensedUsers(packageId);
				// Example: 10 licenses, 9 holders of whom 1 is among 3 requested users: 2 users
				// need licenses and 10 - 9 = 1 can be given, so the package fails with (1, 2).
				var userCountWithoutLicense = userIds.Count(userId => !licensedUsers.Contains(userId));
				var licCountToBuy = amountOfLicensesInPackage - licensedUsers.Length;

				if (userCountWithoutLicense > 0 && licCountToBuy < userCountWithoutLicense)
				{
					failedPackages.Add(packageId,
						(licCountToBuy, userCountWithoutLicense));
				}
			}

			if (failedPackages.Count > 0)
			{
				throw new LicException(CreateNotEnoughLicensesErrorMessage(failedPackages));
			}
		}

		/// <summary>
		/// Processes packages one after another and user ids in parallel chunks. Each insert adds
		/// only active User-type ids that do not already hold an active license of the package, so
		/// repeated calls add no duplicates.
		/// </summary>
		private void AddLicPackagesForUsers(Guid[] packageIds, Guid[] userIds)
		{
			UserConnection userConnection = SystemUserConnection;
			packageIds.ForEach(packageId =>
			{
				ProcessByChunks(userIds, MaxQueryParamsCount, (userIdsChunk, dBExecutor) =>
				{
					new InsertSelect(userConnection).Into("SysLicUser").Set("SysUserId", "SysLicPackageId", "Active")
					.FromSelect(new Select(userConnection)
						.Column("Id").Column(Column.Parameter(packageId)).Column(Column.Parameter(true))
						.From("SysAdminUnit").Where("SysAdminUnitTypeValue")
						.IsEqual(Column.Parameter(SysAdminUnitType.User))
						.And("Active").IsEqual(Column.Parameter(true))
						.And("Id").In(Column.Parameters(userIdsChunk))
						.And("Id").Not().In(new Select(userConnection)
							.Column("SysUserId").From("SysLicUser").As("ExistingSysLicUser")
							.WithHints(Hints.NoLock)
							.Where("ExistingSysLicUser", "SysLicPackageId").IsEqual(Column.Parameter(packageId))
							.And("ExistingSysLicUser", "Active").IsEqual(Column.Parameter(true))))
					.Execute(dBExecutor);
				});
			});
		}

		/// <summary>
		/// Deletes the rows of each chunk's users for all given packages, active or not, in
		/// parallel chunks of up to MaxQueryParamsCount users.
		/// </summary>
		private void DeleteLicPackagesForUsers(IEnumerable<Guid> userIds, IEnumerable<Guid> packageIds)
		{
			UserConnection userConnection = SystemUserConnection;
			var packageIdsArray = packageIds.ToArray();
			ProcessByChunks(userIds, MaxQueryParamsCount, (userIdsChunk, dBExecutor) =>
			{
				new Delete(userConnection).From("SysLicUser")
					.Where("SysUserId").In(Column.Parameters(userIdsChunk))
					.And("SysLicPackageId").In(Column.Parameters(packageIdsArray))
					.Execute(dBExecutor);
			});
		}

		/// <summary>
		/// Clears both shared cache entries for each user, so their helpers reload on next use.
		/// </summary>
		private void ClearUserLicenseCaches(IEnumerable<Guid> userIds)
		{
			foreach (Guid userId in userIds)
			{
				ClearUserLicenseCache(userId);
			}
		}

		/// <summary>
		/// Builds one row per active package of the user, with the package's currently valid
		/// license and the license of the package it is renamed to through SysLicPackageNames. Each
		/// side carries paid and distributed counts and a personal flag. The personal flag is 1 for
		/// the Personal type when Operations is null or does not contain IsServerLicPackage.
		/// </summary>
		private Select GetUserLicenseRedistributionSelect(Guid currentUserId)
		{
			// Licenses valid on the local current date; both sides join this same subquery.
			var allLicensesSubSelect = new Select(SystemUserConnection).Column(Column.Asterisk()).From("SysLic")
				.Where(new QueryParameter(DateTime.Now.Date)).IsBetween("SysLic", "StartDate").And("SysLic", "DueDate");

			var licensesSubSelect = new Select(SystemUserConnection)
				.Column("Package", "Id").As("LicPackageId")
				.Column("Package", "Name").As("LicPackageName")
				.Column(Func.IsNull(Column.SourceColumn("Lic", "Count"), Column.Const(0))).As("PaidLicCount")
				.Column(new Select(SystemUserConnection)
					.Column(Func.Count(Column.Const(1))).From("SysLicUser").InnerJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysLicUser", "SysUserId")
					.Where("SysAdminUnit", "Active").IsEqual(Column.Const(true))
					.And("SysLicUser", "Active").IsEqual(Column.Const(true))
					.And("SysLicPackageId").IsEqual("Package", "Id"))
				.As("DistributedLicCount")
				.Column(Func.IsNull(Column.SubSelect(
					new Select(SystemUserConnection)
						.Column(Column.Const(1)).From("SysOneRecord")
						.Where("Lic", "LicType").IsEqual(Column.Parameter(SysLicType.Personal)).And()
						.OpenBlock("Package", "Operations").Not().IsLike(Column.Const("%IsServerLicPackage%"))
						.Or("Package", "Operations").IsNull()
				), Column.Const(0))).As("LicIsPersonal")
				.Column("Lic", "DueDate").As("LicDueDate")
				.Column(new Select(SystemUserConnection)
					.Column(Func.Max("DueDate")).From("SysLic")
					.Where("SysLic", "SysLicPackageId").IsEqual("Package", "Id")
					.And(new QueryParameter(DateTime.Now.Date)).IsBetween("SysLic", "StartDate").And("SysLic", "DueDate"))
				.As("LicMaxDueDate")
				.Column("NewPackage", "Name").As("NewLicPackageName")
				.Column("NewPackage", "Id").As("NewLicPackageId")
				.Column(Func.IsNull(Column.SourceColumn("NewNameLic", "Count"), Column.Const(0))).As("NewPaidLicCount")
				.Column("NewNameLic", "DueDate").As("NewLicDueDate")
				.Column(new Select(SystemUserConnection)
					.Column(Func.Count(Column.Const(1))).From("SysLicUser").InnerJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysLicUser", "SysUserId")
					.Where("SysAdminUnit", "Active").IsEqual(Column.Const(true))
					.And("SysLicUser", "Active").IsEqual(Column.Const(true))
					.And("SysLicPackageId").IsEqual("NewPackage", "Id"))
				.As("NewDistributedLicCount")
				.Column(Func.IsNull(Column.SubSelect(
						new Select(SystemUserConnection).Column(Column.Const(1)).From("SysOneRecord")
							.Where("NewNameLic", "LicType").IsEqual(Column.Parameter(SysLicType.Personal)).And()
							.OpenBlock("NewPackage", "Operations").Not().IsLike(Column.Const("%IsServerLicPackage%"))
							.Or("NewPackage", "Operations").IsNull()
					), Column.Const(0))).As("NewLicIsPersonal")
				.Column(new Select(SystemUserConnection)
					.Column(Func.Max("DueDate")).From("SysLic")
					.Where("SysLic", "SysLicPackageId").IsEqual("NewPackage", "Id")
					.And(new QueryParameter(DateTime.Now.Date)).IsBetween("SysLic", "StartDate").And("SysLic", "DueDate"))
					.As("NewLicMaxDueDate")
				.From("SysLicUser")
				.InnerJoin("SysLicPackage").As("Package").On("Package", "Id").IsEqual("SysLicUser", "SysLicPackageId")
				.LeftOuterJoin(allLicensesSubSelect).As("Lic").On("Lic", "SysLicPackageId").IsEqual("SysLicUser", "SysLicPackageId")
				.LeftOuterJoin("SysLicPackageNames").On("Package", "Name").IsEqual("SysLicPackageNames", "OldPackageName")
				.LeftOuterJoin("SysLicPackage").As("NewPackage").On("NewPackage", "Name").IsEqual("SysLicPackageNames", "NewPackageName")
				.LeftOuterJoin(allLicensesSubSelect).As("NewNameLic").On("NewNameLic", "SysLicPackageId").IsEqual("NewPackage", "Id")
				.Where("SysLicUser", "SysUserId").IsEqual(Column.Parameter(currentUserId))
				.And("SysLicUser", "Active").IsEqual(Column.Parameter(true)) as Select;
			// Keeps only rows whose license due dates are the latest valid ones (or both null), so
			// a package with several license rows appears once. It also keeps only the three cases
			// that RedistributeUserLicenses acts on: over-distributed personal paid licenses, an
			// unpaid package with a paid concurrent new package, and an unpaid package with a
			// personal new package that has free seats.
			return new Select(SystemUserConnection)
				.Column(Column.Asterisk()).From(licensesSubSelect).As("SubSelect").Where()
					.OpenBlock("NewLicDueDate").IsEqual("NewLicMaxDueDate")
						.Or("NewLicDueDate").IsNull().And("NewLicMaxDueDate").IsNull()
					.CloseBlock().And().OpenBlock("LicDueDate").IsEqual("LicMaxDueDate")
						.Or("LicDueDate").IsNull().And("LicMaxDueDate").IsNull()
					.CloseBlock().And().OpenBlock()
						.OpenBlock("PaidLicCount").IsGreater(Column.Const(0))
							.And("DistributedLicCount").IsGreater("PaidLicCount")
							.And("LicIsPersonal").IsEqual(Column.Const(1))
						.CloseBlock()
						.Or().OpenBlock("PaidLicCount").IsEqual(Column.Const(0))
							.And("NewPaidLicCount").IsGreater(Column.Const(0))
							.And("NewLicIsPersonal").IsEqual(Column.Const(0))
						.CloseBlock()
						.Or().OpenBlock("PaidLicCount").IsEqual(Column.Const(0))
							.And("NewPaidLicCount").IsGreater("NewDistributedLicCount")
							.And("NewLicIsPersonal").IsEqual(Column.Const(1))
		.CloseBlock().CloseBlock() as Select;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the encrypted license request to the stream.
		/// </summary>
		/// <param name="stream">Target stream.</param>
		/// <param name="url">Application url.</param>
		/// <param name="customerId">Customer identifier.</param>
		/// <param name="version">File version.</param>
		public static void CreateLicenseRequest(Stream stream, string url, string customerId, string version)
		{
			// Builds the inner XML, encrypts its text, wraps it in an outer Licenses document and
			// copies the result to the caller's stream, which is left open and positioned after
			// the written data.
			using (var writer = new StringWriterWithEncoding(CultureInfo.InvariantCulture, Encoding.UTF8))
			{
				CreateLicenseRequestString(writer, url, customerId, version);
				using (var memoryStream = new MemoryStream())
				{
					string encryptedRequest = new DESCryptoServiceProvider().Encrypt(writer.ToString());
					CreateResultLicenseRequestString(memoryStream, encryptedRequest, customerId, version);
					memoryStream.Position = 0;
					memoryStream.CopyTo(stream);
				}
			}
		}

		/// <summary>
		/// Returns the identifier of the customer account.
		/// </summary>
		public Guid GetCustomerAccountId()
		{
			// Returns the Id of an Account whose TypeId equals this constant; the query has no
			// ordering, so it fixes no particular row when several match.
			var customerAccountTypeId = new Guid("57412FAD-53E6-DF11-971B-001D60E938C6");
			var select = new Select(_appConnection.SystemUserConnection)
				.Column("Id").From("Account")
				.Where("TypeId").IsEqual(Column.Parameter(customerAccountTypeId)) as Select;
			return select.ExecuteScalar<Guid>();
		}

		/// <summary>
		/// Loads the license file from the stream.
		/// </summary>
		/// <param name="stream">License file stream.</param>
		/// <returns><c>true</c> if the licenses were saved.</returns>
		public bool LoadLicense(Stream stream)
		{
			// Rewinds first, so the stream must be seekable; the reader disposes it when done.
			stream.Position = 0;
			string direction = string.Empty;
			string data = string.Empty;
			using (var streamReader = new StreamReader(stream))
			{
				using (var xmlReader = new XmlDataReader(streamReader))
				{
					xmlReader.Read();
					// The root element must be Licenses; version and customer id are checked as
					// soon as they are read.
					if (xmlReader.CurrentName != "Licenses")
					{
						throw new LicException(
							(string)new LocalizableString("DorraVex.Core", "LicHelper.Exception.InvalidResponseFormat"));
					}
					xmlReader.ReadInto();
					while (xmlReader.CurrentName != string.Empty)
					{
						switch (xmlReader.CurrentName)
						{
							case "Direction":
								direction = xmlReader.GetStringValue();
								break;
							case "FileVersion":
								CheckAssemblyVersion(xmlReader.GetStringValue());
								break;
							case "CustomerId":
								CheckCustomerId(xmlReader.GetStringValue());
								break;
							case "Data":
								data = xmlReader.GetStringValue();
								break;
						}
						xmlReader.Read();
					}
					xmlReader.ReadOut();
				}
				// Both a non-empty Data and a Direction of exactly "Response" are required.
				if (string.IsNullOrEmpty(data) || !string.Equals(direction, "Response", StringComparison.Ordinal))
				{
					throw new LicException(
						(string)new LocalizableString("DorraVex.Core", "LicHelper.Exception.InvalidResponseFormat"));
				}
				bool isLoaded = LoadLicenseInfo(data);
				// The demo flag is refreshed even when the load returns false, because the SysLic
				// table may have changed.
				ActualizeIsDemoMode();
				return isLoaded;
			}
		}

		/// <summary>
		/// Adds the license of the package to the user.
		/// </summary>
		public bool AddUserLicense(UserConnection userConnection, Guid userId, Guid licPackageId)
		{
			// The right is checked on the caller's connection, while the insert itself runs on the
			// system connection.
			userConnection.DBSecurityEngine.CheckCanExecuteOperation(ManageLicUsersOperationName);
			ValidateUtilities.CheckArgumentEmpty(userId, nameof(userId));
			ValidateUtilities.CheckArgumentEmpty(licPackageId, nameof(licPackageId));
			var insert = new DB.Insert(SystemUserConnection).Into("SysLicUser")
				.Set("SysUserId", Column.Parameter(userId))
				.Set("SysLicPackageId", Column.Parameter(licPackageId))
				.Set("Active", Column.Parameter(true));
			int affectedRows = QueryExecutor.Execute(insert);
			// The cache is cleared even when no row was inserted.
			ClearUserLicenseCache(userId);
			return affectedRows > 0;
		}

		/// <summary>
		/// Distributes free licenses of the package to the current user, administrators and other active users.
		/// </summary>
		public void AddLicensesToActiveUsers(string licPackageName, Guid currentUserId)
		{
			// Hands out free licenses of a package that no one holds yet: first to the current
			// user, then to administrators, then to other users. Example: 5 available, the current
			// user takes 1 (4 left), two administrators take 2 (2 left), then the top 2 other
			// users get the rest.
			int availableLicenseCount = GetAvailableLicenseCount(licPackageName);
			if (availableLicenseCount == 0)
			{
				return;
			}
			UserConnection userConnection = _appConnection.SystemUserConnection;
			Select currentUserSelect = GetCurrentUserLicenseSelect(licPackageName, currentUserId, userConnection);
			// The current user's insert checks neither activity nor type, and its row count is
			// subtracted like the others.
			availableLicenseCount -= ExecuteUserLicenseInsert(currentUserSelect, userConnection);
			if (availableLicenseCount <= 0)
			{
				return;
			}
			Select administratorsSelect = GetSystemAdministratorsLicenseSelect(availableLicenseCount, licPackageName,
				currentUserId, userConnection);
			availableLicenseCount -= ExecuteUserLicenseInsert(administratorsSelect, userConnection);
			if (availableLicenseCount <= 0)
			{
				return;
			}
			Select usersSelect = GetUserLicenseSelect(availableLicenseCount, licPackageName, currentUserId, userConnection);
			ExecuteUserLicenseInsert(usersSelect, userConnection);
		}

		/// <summary>
		/// Adds the licenses of the packages to the active users.
		/// </summary>
		public void AddUsersAvailableLicences(UserConnection userConnection, IEnumerable<Guid> userIds,
				IEnumerable<Guid> packageIds)
		{
			// Order matters: validate, check the right, drop inactive users, then check capacity.
			// The capacity check throws before anything is inserted, so on failure no user of any
			// package is changed.
			ValidateUtilities.CheckArgumentNullOrEmpty(userIds, nameof(userIds));
			ValidateUtilities.CheckArgumentNullOrEmpty(packageIds, nameof(packageIds));
			userConnection.DBSecurityEngine.CheckCanExecuteOperation(ManageLicUsersOperationName);
			Guid[] activeUserIds = FilterUsersByIsActive(userIds);
			Guid[] packageIdsArray = packageIds.ToArray();
			CheckArePackagesAvailableForUsers(packageIdsArray, activeUserIds);
			AddLicPackagesForUsers(packageIdsArray, activeUserIds);
			// Only the filtered active users' caches are cleared, matching the users that could
			// have gained rows.
			ClearUserLicenseCaches(activeUserIds);
		}

		/// <summary>
		/// Deletes the license of the package from the user.
		/// </summary>
		public bool DeleteUserLicense(UserConnection userConnection, Guid userId, Guid licPackageId)
		{
			// The delete covers the pair whatever its Active value.
			userConnection.DBSecurityEngine.CheckCanExecuteOperation(ManageLicUsersOperationName);
			ValidateUtilities.CheckArgumentEmpty(userId, nameof(userId));
			ValidateUtilities.CheckArgumentEmpty(licPackageId, nameof(licPackageId));
			var delete = new DB.Delete(SystemUserConnection).From("SysLicUser")
				.Where("SysUserId").IsEqual(Column.Parameter(userId))
				.And("SysLicPackageId").IsEqual(Column.Parameter(licPackageId)) as DB.Delete;
			int affectedRows = QueryExecutor.Execute(delete);
			ClearUserLicenseCache(userId);
			return affectedRows > 0;
		}

		/// <summary>
		/// Deletes the licenses of the packages from the users.
		/// </summary>
		public void DeleteUsersLicenses(UserConnection userConnection, IEnumerable<Guid> userIds,
				IEnumerable<Guid> packageIds)
		{
			// No capacity or activity filtering here; the caches of all given users are cleared
			// after the chunked deletes.
			ValidateUtilities.CheckArgumentNullOrEmpty(userIds, nameof(userIds));
			ValidateUtilities.CheckArgumentNullOrEmpty(packageIds, nameof(packageIds));
			userConnection.DBSecurityEngine.CheckCanExecuteOperation(ManageLicUsersOperationName);
			DeleteLicPackagesForUsers(userIds, packageIds);
			ClearUserLicenseCaches(userIds);
		}

		/// <summary>
		/// Deletes all licenses.
		/// </summary>
		public void DeleteLicenses(UserConnection userConnection, string userName = null)
		{
			// Deletes every SysLic row but leaves packages and user assignments alone. It then
			// clears the demo flag and every cached helper, and logs the given name or the current
			// user's name.
			userConnection.DBSecurityEngine.CheckCanExecuteOperation(ManageLicUsersOperationName);
			new DB.Delete(SystemUserConnection).From("SysLic").Execute();
			ActualizeIsDemoMode();
			ClearAllUserLicenseCache();
			_log.Warn(string.Format(
				(string)new LocalizableString("DorraVex.Core", "LicManager.Message.LicensesDeleted"),
				userName ?? userConnection.CurrentUser.Name));
		}

		#endregion
	}

	#endregion

}
