/*
 * Decides which licensed packages, operations and entity rights a user has by reading license rows
 * from SysLic, SysLicPackage and SysLicUser. Each row's DSA signature is checked against its
 * package's public key, and only rows that verify and whose date range covers today are kept.
 * Initialize loads the current user's packages into _sysLicPackages, then splits each package's
 * semicolon-separated Operations text into LicOperations, handling prefixed entries on the way:
 * entity lists, SSP limits and JSON-like condition descriptors. A descriptor's SQL result is
 * cached in the application cache and compared with the package's license count to pick its
 * success or failure operation set. Entity rights are merged as flags with bitwise OR. Initialize
 * must run before AllLicConditionPackages or LicEntitiesOperations are read, because both throw
 * otherwise.
 */
namespace DorraVex.Core
{
	#region Using Directives

	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Store;
	using Newtonsoft.Json;

	#endregion

	/// <summary>
	/// The class is marked serializable, but _userConnection is [NonSerialized], so after
	/// deserialization it is null until the internal UserConnection setter assigns a connection
	/// again.
	/// </summary>
	[Serializable]
	public class LicHelper
	{

		#region Constants: Private

		/// <summary>
		/// Entity operations have the form "Entity.&lt;EntityName&gt;.&lt;Right&gt;", for example
		/// "Entity.Contact.Edit"; the prefix is compared against the first dot-separated part.
		/// </summary>
		private const string EntityLicOperationPrefix = "Entity";
		/// <summary>
		/// An Operations entry such as "LicEntities:Contact,Account" lists the entities whose
		/// access is license-controlled; entities outside that list get full rights.
		/// </summary>
		private const string LicEntitiesPrefix = "LicEntities:";
		private const string SspUseEntitiesPrefix = "SSPUseEntities:";
		private const string SspCustomEntityCountPrefix = "SSPCustomEntityCount:";
		private const string SspAllowedEntitySchemaCountPrefix = "SSPAllowedEntitySchemaCount:";
		/// <summary>
		/// Operations entries that start with this character are condition descriptors. The same
		/// text is passed to the Operations filter of the condition-package query.
		/// </summary>
		private const string LicConditionPrefix = "{";
		/// <summary>
		/// Wrapped in % wildcards for a LIKE filter in GetIsLicVersionValid; a package whose
		/// Operations contain it lets its users pass the version check.
		/// </summary>
		private const string IgnoreLicVersionOperationName = "IgnoreLicVersionValidation";
		/// <summary>
		/// LIKE pattern used in the available-packages query, so server packages are offered
		/// whatever their seat count.
		/// </summary>
		private const string IsServerLicPackagePattern = "%IsServerLicPackage%";
		private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Each thread gets its own provider, created lazily by the Cryptor property; a
		/// [ThreadStatic] field has no initializer that runs per thread, which is why creation
		/// happens on first access.
		/// </summary>
		[ThreadStatic]
		private static DSACryptoServiceProvider _cryptor;

		/// <summary>
		/// Snapshots of the packages valid for the current user, filled by InitializeSysPackages
		/// and searched by name in the lookup and check methods.
		/// </summary>
		private readonly List<SysLicPackageInfo> _sysLicPackages = new List<SysLicPackageInfo>();
		/// <summary>
		/// Backing field for LicConditionResults; null until that property is first read, after
		/// which it refers to the dictionary shared through the application cache.
		/// </summary>
		private ConcurrentDictionary<string, LicConditionResult> _licConditionResults;

		private bool _isLicEntitiesOperationsInitialized;
		private bool _isAllLicConditionPackagesInitialized;

		#endregion

		#region Properties: Private

		/// <summary>
		/// Operations granted when a package's condition result is within its license count, keyed
		/// by package name. Entries are added with Dictionary.Add, so a second entry for the same
		/// name throws ArgumentException.
		/// </summary>
		private Dictionary<string, StringCollection> LicConditionSuccessOperations { get; } =
			new Dictionary<string, StringCollection>();

		/// <summary>
		/// Operations granted when the condition result exceeds the license count or no result is
		/// cached; filled alongside LicConditionSuccessOperations.
		/// </summary>
		private Dictionary<string, StringCollection> LicConditionFailureOperations { get; } =
			new Dictionary<string, StringCollection>();
		
		/// <summary>
		/// Union of unconditional entity rights across all packages in LicOperations, built once by
		/// the LicEntitiesOperations getter.
		/// </summary>
		private readonly ConcurrentDictionary<string, SchemaOperationRightLevels> _licEntitiesOperations =
			new ConcurrentDictionary<string, SchemaOperationRightLevels>();

		/// <summary>
		/// Per-package entity rights derived from the success operation set; each entry is computed
		/// once and reused for the life of the instance.
		/// </summary>
		private ConcurrentDictionary<string, Dictionary<string, SchemaOperationRightLevels>>
			LicEntitiesSuccessOperations { get; } =
			new ConcurrentDictionary<string, Dictionary<string, SchemaOperationRightLevels>>();

		private ConcurrentDictionary<string, Dictionary<string, SchemaOperationRightLevels>>
			LicEntitiesFailureOperations { get; } =
			new ConcurrentDictionary<string, Dictionary<string, SchemaOperationRightLevels>>();

		/// <summary>
		/// Every package with a condition descriptor and a verified license, regardless of user;
		/// loaded lazily by AllLicConditionPackages.
		/// </summary>
		private readonly List<SysLicPackageInfo> _allLicConditionPackages = new List<SysLicPackageInfo>();

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Operations per package name, holding every entry from the package's Operations text,
		/// including the prefixed special entries, so exact-match lookups can find them too.
		/// </summary>
		protected internal virtual Dictionary<string, StringCollection> LicOperations { get; } = new Dictionary<string, StringCollection>();

		#endregion

		#region Methods: Private

		/// <summary>
		/// Supplies the key that SignServiceModelData passes to Cryptor.SignData.
		/// </summary>
		private static string GetPrivateServiceModelKey() {
			return "<DSA_PRIVATE_KEY_PLACEHOLDER>";
		}

		/// <summary>
		/// Supplies the verification key used by VerifyServiceModelSignedData and exposed through
		/// PublicServiceModelKey.
		/// </summary>
		private static string GetPublicServiceModelKey() {
			return "<DSAKeyValue><P>+SqH3b9YtHQvnNFhBlkdR6r7doD4AeLNBwkv/Lu+BPDg7tnx8a3ShPOSSFYZYVYZJR8AOHyJ8GRJd38RwWpAMXoGTmzZLx1IX8PcAdyuBeN9MHqKUEHPn5vnf0zJE/XOVNznYQsIzpEL+uH+ivOm+BLTlwJhd5V/V8EfUlvgjrM=</P><Q>qXJFa8mlEu1nsxLYVWx77VVzBQU=</Q><G>L9UNHWwe9lu6yOiyQ6EDCKtfiIWggzDV2dxnOe0e8uwH+jBrbIWbZRoh1w9wRyzUl/doRjwMcTDJGEEXlxEY/S9q+pC5vfQTcq4akuhlhTmysyKI/WfbcL+rFiuGbkmBfAp2nK2WwHUT7PZpsVO0KtKzoQ4FsAODGtMMuKw+PCE=</G><Y>kjBK27q0Tdbo7O7/+Igdr3hjt15vgm5juXGAoMF1heZAppvAioLCAEv1gv9DvCgsAQKbkBdu4bd8j8uLlVAAxMMo8CniEgYUupcjdZ10IFpJoZgNBkQK7V7blJMjXJvuhY5e0Z0evbPJ/wqHZ7tRgJNVoPfA/bZFypurQC093Jk=</Y><J>AAAAAXhw2WuRqpv+08/SWtuHctZSHSHX4SVBYwykMl4pGn80MenlVJu83gHWG7iMtDd6fYHBFSCEkCrPQwNIC1lZuAfTs1XeaVHMugkmC1mRhnYFQ0hN2o/dAtV/MpPsbqa4RKWqJ41h3dnwVmeSig==</J><Seed>szCYPqXNw6mqPLqSF3Tkz15uFpY=</Seed><PgenCounter>fw==</PgenCounter></DSAKeyValue>";
		}

		/// <summary>
		/// Exact match against the semicolon-separated items: for "Login;SSPLogin", "Login" gives
		/// true but "Log" gives false. A null operations string throws NullReferenceException from
		/// Split.
		/// </summary>
		private static bool HasOperation(string operations, string operation) {
			var operationsArray = operations.Split(';');
			foreach (string operationsItem in operationsArray) {
				if (operationsItem == operation) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// "Entity.Contact.Read" gives true; "EntityRead" and "Entities.X" give false, because the
		/// dot is part of the prefix checked.
		/// </summary>
		private static bool GetIsEntityLicOperation(string operationCode) {
			return operationCode.StartsWith(EntityLicOperationPrefix + ".");
		}

		/// <summary>
		/// Merges rights for an entity by OR, so granting CanRead and then CanEdit for the same
		/// entity leaves CanRead | CanEdit.
		/// </summary>
		private static void AddLicEntityOperation(Dictionary<string, SchemaOperationRightLevels> operations,
			string entityName, SchemaOperationRightLevels entityRightLevel) {
			if (operations.ContainsKey(entityName)) {
				operations[entityName] |= entityRightLevel;
			} else {
				operations.Add(entityName, entityRightLevel);
			}
		}

		/// <summary>
		/// The signed text is "&lt;packageName&gt;;&lt;operations&gt;". An empty key fails without
		/// calling the cryptor, and a malformed key that raises FormatException also counts as a
		/// failure; other exceptions propagate.
		/// </summary>
		private static bool CheckPackageKey(string packageName, string operations, string operationsKey, string publicKey) {
			if (string.IsNullOrEmpty(operationsKey)) {
				return false;
			}
			try {
				return Cryptor.VerifyData(packageName + ";" + operations, operationsKey, publicKey);
			}
			catch (FormatException) {
				return false;
			}
		}

		/// <summary>
		/// The provider type is chosen from GlobalAppSettings.UseCoreDsaCryptoServiceProvider at
		/// first use on each thread and kept for that thread afterwards, even if the setting
		/// changes.
		/// </summary>
		private static DSACryptoServiceProvider Cryptor => _cryptor ?? (_cryptor = GlobalAppSettings.UseCoreDsaCryptoServiceProvider
			? new CoreDsaCryptoServiceProvider()
			: new DSACryptoServiceProvider());

		private static string PrivateServiceModelKey => GetPrivateServiceModelKey();

		/// <summary>
		/// Once bound, the instance keeps this dictionary reference; AddLicConditionResult and
		/// RemoveLicConditionResult write it back to the cache after each change.
		/// </summary>
		private ConcurrentDictionary<string, LicConditionResult> LicConditionResults =>
			_licConditionResults ?? (_licConditionResults = GetLicConditionResultsFromApplicationData());
		
		/// <summary>
		/// Reuses the dictionary already stored under "LicConditionResults" in the application
		/// cache, so all instances share condition results; otherwise it creates one and stores it
		/// there.
		/// </summary>
		private ConcurrentDictionary<string, LicConditionResult> GetLicConditionResultsFromApplicationData() {
			var licConditionResults = ApplicationData["LicConditionResults"] as ConcurrentDictionary<string, LicConditionResult>;
			if (licConditionResults != null) {
				return licConditionResults;
			}
			licConditionResults = new ConcurrentDictionary<string, LicConditionResult>();
			((IBaseStore)ApplicationData)["LicConditionResults"] = licConditionResults;
			return licConditionResults;
		}

		/// <summary>
		/// Re-stores the same dictionary under the cache key, so the cache entry refers to this
		/// instance's dictionary after each change.
		/// </summary>
		private void SetLicConditionResultsToApplicationData(ConcurrentDictionary<string, LicConditionResult> licConditionResults) {
			((IBaseStore)ApplicationData)["LicConditionResults"] = licConditionResults;
		}

		/// <summary>
		/// Selects licenses whose StartDate to DueDate range covers today for packages with
		/// condition descriptors. Rows are ordered by package name, then LicType ascending, then
		/// DueDate descending, so InitializeAllLicConditionPackages meets each package's preferred
		/// license first.
		/// </summary>
		private Select GetAllConditionPackagesSelectQuery() {
			var query = new Select(_userConnection)
					.Column("SysLicPackage", "Id")
					.Column("SysLicPackage", "CreatedOn")
					.Column("SysLicPackage", "CreatedById")
					.Column("SysLicPackage", "ModifiedOn")
					.Column("SysLicPackage", "ModifiedById")
					.Column("SysLicPackage", "Name")
					.Column("SysLicPackage", "Description")
					.Column("SysLicPackage", "PublicKey")
					.Column("SysLicPackage", "Operations")
					.Column("SysLicPackage", "Key")
					.Column("SysLic", "LicVersion")
					.Column("SysLic", "Count")
					.Column("SysLic", "StartDate")
					.Column("SysLic", "DueDate")
					.Column("SysLic", "Key").As("LicKey")
					.Column("SysLicPackage", "UseUserAssociation").Column("SysLic", "LicType")
					.Column("SysLic", "SSPSchemaCount")
					.Column("SysLic", "SSPAdministratedSchemaCount")
				.From("SysLic")
				.InnerJoin("SysLicPackage").On("SysLicPackage", "Id").IsEqual("SysLic", "SysLicPackageId")
				.Where(Column.Parameter(DateTime.Now.Date)).IsBetween("StartDate").And("DueDate")
				.And("SysLicPackage", "Operations").ConsistsWith(Column.Parameter(LicConditionPrefix))
				.OrderByAsc("SysLicPackage", "Name")
				.OrderByAsc("SysLic", "LicType")
				.OrderByDesc("SysLic", "DueDate") as Select;
			return query;
		}

		/// <summary>
		/// The loginSelect subquery lists active users with active SysLicUser assignments. Joining
		/// it on userId keeps only packages assigned to this user. LoggedInUsersCount counts other
		/// logged-in users per package, excluding this user, and PersonalLicCount counts all active
		/// assigned users of the package.
		/// </summary>
		private Select GetUserValidPackagesSelectQuery(Guid userId, string operation = null) {
			var loginSelect = new Select(_userConnection)
					.Column("SysAdminUnit", "Id").As("SysUserId")
					.Column("SysAdminUnit", "LoggedIn")
					.Column("SysLicUser", "SysLicPackageId")
				.From("SysAdminUnit")
				.InnerJoin("SysLicUser").On("SysAdminUnit", "Id").IsEqual("SysUserId")
				.Where("SysAdminUnit", "Active").IsEqual(Column.Parameter(true))
				.And("SysLicUser", "Active").IsEqual(Column.Parameter(true)) as Select;
			var query = new Select(_userConnection)
					.Column("SysLicPackage", "Id")
					.Column("SysLicPackage", "CreatedOn")
					.Column("SysLicPackage", "CreatedById")
					.Column("SysLicPackage", "ModifiedOn")
					.Column("SysLicPackage", "ModifiedById")
					.Column("SysLicPackage", "Name")
					.Column("SysLicPackage", "Description")
					.Column("SysLicPackage", "PublicKey")
					.Column("SysLicPackage", "Operations")
					.Column("SysLicPackage", "Key")
					.Column("SysLic", "LicVersion")
					.Column("SysLic", "Count")
					.Column("SysLic", "StartDate")
					.Column("SysLic", "DueDate")
					.Column("SysLic", "Key").As("LicKey")
					.Column("SysLicPackage", "UseUserAssociation").Column("SysLic", "LicType")
					.Column("LoggedInUsers", "Count").As("LoggedInUsersCount")
					.Column("SysLic", "SSPSchemaCount")
					.Column("SysLic", "SSPAdministratedSchemaCount")
					.Column(new Select(_userConnection)
								.Column(Func.Count(Column.Const(1)))
							.From(loginSelect).As("ActiveAdministratedUser")
							.Where("SysLicPackageId").IsEqual("SysLic", "SysLicPackageId")).As("PersonalLicCount")
				.From("SysLic")
				.InnerJoin("SysLicPackage")
					.On("SysLicPackage", "Id").IsEqual("SysLic", "SysLicPackageId")
				.InnerJoin(loginSelect).As("ActiveAdministratedUser")
					.On("ActiveAdministratedUser", "SysLicPackageId").IsEqual("SysLic", "SysLicPackageId")
					.And("ActiveAdministratedUser", "SysUserId").IsEqual(new QueryParameter(userId))
				.LeftOuterJoin(new Select(_userConnection)
								.Column("SysLicPackageId")
								.Column(Func.Count(Column.Const(1))).As("Count")
							.From(loginSelect).As("ActiveAdministratedUser")
							.Where("ActiveAdministratedUser", "SysUserId").IsNotEqual(new QueryParameter(userId))
							.And("ActiveAdministratedUser", "LoggedIn").IsEqual(Column.Parameter(true))
							.GroupBy("SysLicPackageId")).As("LoggedInUsers")
					.On("LoggedInUsers", "SysLicPackageId").IsEqual("SysLicPackage", "Id")
				.Where(new QueryParameter(DateTime.Now.Date)).IsBetween("StartDate").And("DueDate");
			// With an operation given, only packages whose Operations match it are returned;
			// GetUserHasOperationLicense uses this to test one operation.
			if (operation != null) {
				query.And("SysLicPackage", "Operations").ConsistsWith(new QueryParameter(operation));
			}
			// Sorting by name, LicType and latest DueDate first lets GetUserValidPackages keep the
			// first verified row per package and skip the rest.
			query.OrderByAsc("SysLicPackage", "Name").OrderByAsc("SysLic", "LicType")
				.OrderByDesc("SysLic", "DueDate");
			return query as Select;
		}

		/// <summary>
		/// Inner query: licenses valid today that either have LicType equal to 1, a Count greater
		/// than the number of active users assigned to the package, or the server-package marker in
		/// Operations.
		/// </summary>
		private Select GetAvailablePackagesSelectQuery(bool getOnlyForCurrentUser) {
			var usersCountQuery = new Select(_userConnection)
					.Column("SysLic", "Id")
					.Column("SysLicPackageId")
				.From("SysLic")
				.InnerJoin("SysLicPackage")
					.On("SysLicPackage", "Id").IsEqual("SysLicPackageId")
				.Where(new QueryParameter(DateTime.Now.Date)).IsBetween("StartDate").And("DueDate")
				.And().OpenBlock("SysLic", "LicType").IsEqual(Column.Const(1))
				.Or("Count").IsGreater(new Select(_userConnection)
								.Column(Func.Count(Column.Asterisk()))
							.From("SysLicUser")
							.InnerJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysUserId")
							.Where("SysLicPackageId").IsEqual("SysLic", "SysLicPackageId")
							.And("SysLicUser", "Active").IsEqual(Column.Parameter(true))
							.And("SysAdminUnit", "Active").IsEqual(Column.Parameter(true)))
				.Or("SysLicPackage", "Operations").IsLike(Column.Parameter(IsServerLicPackagePattern))
				.CloseBlock();
			// When assigning to the current user, only packages already assigned to that user
			// through an active SysLicUser row with an active admin unit are offered.
			if (getOnlyForCurrentUser) {
				usersCountQuery.And().Exists(new Select(_userConnection)
								.Column(Column.Asterisk())
							.From("SysLicUser")
							.InnerJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysUserId")
							.Where("SysLicPackageId").IsEqual("SysLic", "SysLicPackageId")
							.And("SysLicUser", "Active").IsEqual(Column.Parameter(true))
							.And("SysUserId").IsEqual(new QueryParameter(_userConnection.CurrentUser.Id))
							.And("SysAdminUnit", "Active").IsEqual(Column.Parameter(true)));
			}
			// The outer select re-joins SysLicPackage and SysLic by the ids chosen above to return
			// full columns. The aliases SysLicPackageId and SysPackageName are the names
			// AddUserAvailableLicences reads.
			return new Select(_userConnection)
					.Column("SysLicPackage", "Id").As("SysLicPackageId")
					.Column("SysLicPackage", "CreatedOn")
					.Column("SysLicPackage", "CreatedById")
					.Column("SysLicPackage", "ModifiedOn")
					.Column("SysLicPackage", "ModifiedById")
					.Column("SysLicPackage", "Name").As("SysPackageName")
					.Column("SysLicPackage", "Description")
					.Column("SysLicPackage", "PublicKey")
					.Column("SysLicPackage", "Operations")
					.Column("SysLicPackage", "Key")
					.Column("SysLic", "LicVersion")
					.Column("SysLic", "Count")
					.Column("SysLic", "StartDate")
					.Column("SysLic", "DueDate")
					.Column("SysLic", "Key").As("LicKey")
					.Column("SysLic", "LicType")
					.Column("SysLic", "SSPSchemaCount")
					.Column("SysLic", "SSPAdministratedSchemaCount")
				.From(new Select(_userConnection)
						.Column("SysLicPackage", "Id").As("PackageId")
						.Column("ValidLicences", "Id").As("LicId")
					.From("SysLicPackage")
					.InnerJoin(usersCountQuery).As("ValidLicences")
						.On("ValidLicences", "SysLicPackageId").IsEqual("SysLicPackage", "Id"))
				.As("PackageLicences")
				.InnerJoin("SysLicPackage").On("SysLicPackage", "Id").IsEqual("PackageLicences", "PackageId")
				.InnerJoin("SysLic").On("SysLic", "Id").IsEqual("PackageLicences", "LicId") as Select;
		}

		/// <summary>
		/// Builds the exact text a license key signs:
		/// name;customer;[version;]start;due;count;0;serverId;licType, with dates as yyyy_MM_dd in
		/// invariant culture. For package "P", customer "C", version "7.1", count 10, empty server
		/// id and type 2, this gives "P;C;7.1;&lt;start&gt;;&lt;due&gt;;10;0;;2".
		/// </summary>
		private string GetCheckedLicKey(
			string packageName,
			string licVersion,
			DateTime startDate,
			DateTime dueDate,
			int licCount,
			string serverUniqueId,
			int licType,
			int sspSchemaCount,
			int sspAdministratedSchemaCount) {
			string customerId = _userConnection.AppConnection.LicManager.CustomerId;
			// The version field and its separator appear only when CheckLicVersion is on, so the
			// same key verifies or fails depending on that setting.
			string version = GlobalAppSettings.CheckLicVersion ? licVersion + ";" : String.Empty;
			var licKey = packageName + ";" +
				customerId + ";" +
				version +
				startDate.ToString("yyyy_MM_dd", CultureInfo.InvariantCulture) + ";" +
				dueDate.ToString("yyyy_MM_dd", CultureInfo.InvariantCulture) + ";" +
				licCount.ToString() + ";" + 0 + ";" +
				serverUniqueId + ";" +
				licType;
			// SSP counts are appended only for a positive schema count; with sspSchemaCount 3 and
			// administered count 1 the text gains ";3;1", while with 0 neither value is part of
			// the signed text.
			if (sspSchemaCount > 0) {
				licKey += ";" + sspSchemaCount + ";" + sspAdministratedSchemaCount;
			}
			return licKey;
		}

		/// <summary>
		/// Rebuilds the signed text with an empty server id and verifies licKey against it. An
		/// empty key or a key that triggers FormatException yields false.
		/// </summary>
		private bool CheckLicKey(
			string packageName,
			string licVersion,
			int licCount,
			DateTime startDate,
			DateTime dueDate,
			string licKey,
			string publicKey,
			int licType,
			int sspSchemaCount,
			int sspAdministratedSchemaCount) {
			if (String.IsNullOrEmpty(licKey)) {
				return false;
			}
			string checkKeyStr = GetCheckedLicKey(packageName, licVersion, startDate, dueDate, licCount, string.Empty, licType, sspSchemaCount,
				sspAdministratedSchemaCount);
			try {
				return Cryptor.VerifyData(checkKeyStr, licKey, publicKey);
			}
			catch (FormatException) {
				return false;
			}
		}

		/// <summary>
		/// Walks the user's license rows and keeps one verified package per name, applying seat
		/// limits. A competitive login package with count 5 and 5 other users logged in (5 &gt;= 5)
		/// is recorded as full and skipped, while 4 other users sets competitiveLicCountExceeded
		/// and keeps the package. A personal package is skipped when its assigned active users
		/// exceed its count. SSPSchemaCount and SSPAdministratedSchemaCount are raised to the
		/// highest values among the kept packages and are never lowered.
		/// </summary>
		private LicCollection<SysLicPackage> GetUserValidPackages(Guid userId, bool throwLicExceptions) {
			var userPackages = new LicCollection<SysLicPackage>();
			var hasCompetitiveLicense = false;
			var competitiveLicCountExceeded = false;
			var personalLicCountExceeded = false;
			var hasPersonalLicense = false;
			// The required login operation depends on the current user's connection type, even
			// when userId refers to another user.
			string necessaryOperation = UserConnection.CurrentUser.ConnectionType == UserType.SSP ? "SSPLogin" : "Login";
			Select query = GetUserValidPackagesSelectQuery(userId);
			var loggedInCompetitivePacks = new List<string>();
			var loggedInPersonalPacks = new List<string>();
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var package = new SysLicPackage(_userConnection);
						package.Load(reader);
						string packageName = package.Name;
						// Duplicates are skipped only after a row for the name has been kept; a
						// row that fails a check leaves the next row for the same package
						// eligible.
						if (userPackages.Contains(packageName)) {
							continue;
						}
						var licType = (SysLicType)reader.GetColumnValue<int>("LicType");
						string licVersion = reader.GetColumnValue<string>("LicVersion");
						int count = reader.GetColumnValue<int>("Count");
						DateTime startDate = reader.GetColumnValue<DateTime>("StartDate");
						DateTime dueDate = reader.GetColumnValue<DateTime>("DueDate");
						int sspSchemaCount = reader.GetColumnValue<int>("SSPSchemaCount");
						int sspAdministratedSchemaCount = reader.GetColumnValue<int>("SSPAdministratedSchemaCount");
						string licKey = reader.GetColumnValue<string>("LicKey");
						string publicKey = package.PublicKey;
						if (!CheckLicKey(packageName, licVersion, count, startDate, dueDate, licKey, publicKey, (int)licType, sspSchemaCount,
							sspAdministratedSchemaCount)) {
							continue;
						}
						// Server packages are treated as Server type here, so the competitive and
						// personal seat rules below do not apply; their count is kept as
						// ServerConditionMaxCount.
						if (GetIsServerLicPackage(package.Operations)) {
							licType = SysLicType.Server;
							package.ServerConditionMaxCount = count;
						}
						int userCount = reader.GetColumnValue<int>("LoggedInUsersCount");
						bool hasNecessaryOperation = HasOperation(package.Operations, necessaryOperation);
						if (licType == SysLicType.Competitive && hasNecessaryOperation) {
							hasCompetitiveLicense = true;
							bool currentPackContainCompetitiveLicCount = userCount >= count;
							competitiveLicCountExceeded = competitiveLicCountExceeded || !currentPackContainCompetitiveLicCount;
							if (currentPackContainCompetitiveLicCount) {
								loggedInCompetitivePacks.Add(packageName);
								continue;
							}
						}
						int personalUsersCount = reader.GetColumnValue<int>("PersonalLicCount");
						if (licType == SysLicType.Personal && hasNecessaryOperation) {
							hasPersonalLicense = true;
							if (personalUsersCount > count) {
								personalLicCountExceeded = true;
								loggedInPersonalPacks.Add(packageName);
								continue;
							}
						}
						if (sspSchemaCount > SSPSchemaCount) {
							SSPSchemaCount = sspSchemaCount;
						}
						if (sspAdministratedSchemaCount > SSPAdministratedSchemaCount) {
							SSPAdministratedSchemaCount = sspAdministratedSchemaCount;
						}
						userPackages.Add(package);
					}
				}
			}
			// A competitive error is raised only when the user has no personal login package, has
			// a competitive one, and no competitive package had a free seat; the message lists the
			// full packages. Otherwise, a personal error is raised when there is no competitive
			// package and some personal package was over its count.
			if (throwLicExceptions) {
				if (!hasPersonalLicense && hasCompetitiveLicense && !competitiveLicCountExceeded) {
					string packList = "'" + string.Join("','", loggedInCompetitivePacks) + "'";
					throw new CompetitiveLicException(string.Format(
							new LocalizableString(ResourceManagerName, "LicHelper.Exception.MaxCompetitiveConnectionsCountExceedByPackages"),
							packList,
							userId.ToString()));
				} else if (!hasCompetitiveLicense && personalLicCountExceeded) {
					string packList = "'" + string.Join("','", loggedInPersonalPacks) + "'";
					throw new PersonalLicCountException(string.Format(
							new LocalizableString(ResourceManagerName, "LicHelper.Exception.PaidLicenseCountExceededByPackages"),
							packList,
							userId.ToString()));
				}
			}
			return userPackages;
		}

		/// <summary>
		/// Stores a SysLicPackageInfo snapshot of each valid package for the current user and then
		/// clears the loaded collection.
		/// </summary>
		private void InitializeSysPackages(bool throwLicExceptions) {
			var userPackages = GetUserValidPackages(_userConnection.CurrentUser.Id, false);
			foreach (SysLicPackage package in userPackages) {
				_sysLicPackages.Add(new SysLicPackageInfo(package));
			}
			userPackages.Clear();
		}

		/// <summary>
		/// Rebuilds the condition-package list: the package key is verified over its name and
		/// operations, then the license key; the first row that passes wins for each name. The flag
		/// is set even when nothing loads, so the query runs only once per instance.
		/// </summary>
		private void InitializeAllLicConditionPackages() {
			_allLicConditionPackages.Clear();
			var loadedPackages = new List<string>();
			Select query = GetAllConditionPackagesSelectQuery();
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						string packageName = reader.GetColumnValue<string>("Name"); ;
						if (loadedPackages.Contains(packageName)) {
							continue;
						}
						var package = new SysLicPackage(_userConnection);
						package.Load(reader);
						string publicKey = package.PublicKey;
						if (!CheckPackageKey(package.Name, package.Operations, package.Key, publicKey)) {
							continue;
						}
						var licType = (SysLicType)reader.GetColumnValue<int>("LicType");
						string licVersion = reader.GetColumnValue<string>("LicVersion");
						int count = reader.GetColumnValue<int>("Count");
						DateTime startDate = reader.GetColumnValue<DateTime>("StartDate");
						DateTime dueDate = reader.GetColumnValue<DateTime>("DueDate");
						int sspSchemaCount = reader.GetColumnValue<int>("SSPSchemaCount");
						int sspAdministratedSchemaCount = reader.GetColumnValue<int>("SSPAdministratedSchemaCount");
						string licKey = reader.GetColumnValue<string>("LicKey");
						if (!CheckLicKey(packageName, licVersion, count, startDate, dueDate, licKey, publicKey, (int)licType, sspSchemaCount, sspAdministratedSchemaCount)) {
							continue;
						}
						package.ServerConditionMaxCount = count;
						_allLicConditionPackages.Add(new SysLicPackageInfo(package));
						loadedPackages.Add(packageName);
					}
				}
			}
			_isAllLicConditionPackagesInitialized = true;
		}

		/// <summary>
		/// "LicEntities:Contact,Account" adds "Contact" and "Account". The caller invokes this only
		/// while the flag is unset, so later LicEntities entries are ignored.
		/// </summary>
		private void InitializeLicEntities(string licEntities) {
			_licEntities.AddRange(licEntities.Substring(LicEntitiesPrefix.Length).Split(','));
			_isLicEntitiesInitialized = true;
		}

		/// <summary>
		/// Unlike the entity list, every SSPUseEntities entry is appended, and its presence marks a
		/// typed SSP license operation as existing.
		/// </summary>
		private void InitializeSspUseEntities(string sspEntities) {
			_sspUseEntities.AddRange(sspEntities.Substring(SspUseEntitiesPrefix.Length).Split(','));
			IsSspTypedLicenseOperationExists = true;
		}

		/// <summary>
		/// Runs the raw condition SQL and caches the first column of the first row as the count. An
		/// empty result or any exception removes the cached result instead, which leaves the
		/// package on its failure operation set.
		/// </summary>
		private void ActualizeLicConditionResults(string packageName, string conditionSql) {
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				try {
					using (IDataReader reader = dbExecutor.InternalExecuteReader(conditionSql)) {
						if (reader.Read()) {
							AddLicConditionResult(packageName, reader[0].ValueAsType<int>());
						} else {
							RemoveLicConditionResult(packageName);
						}
					}
				}
				catch {
					RemoveLicConditionResult(packageName);
				}
			}
		}

		/// <summary>
		/// Splits each list on '&amp;', so "Entity.Contact.Read&amp;Entity.Account.Full" becomes
		/// two operations; an empty list is still stored so the package is known to have a
		/// condition.
		/// </summary>
		private void ActualizeLicConditionOperations(string packageName, SysLicConditionDescriptor licCondition) {
			var operationOnSuccess = new StringCollection();
			if (!string.IsNullOrEmpty(licCondition.OperationsOnSuccess)) {
				operationOnSuccess.AddRange(licCondition.OperationsOnSuccess.Split('&'));
			}
			LicConditionSuccessOperations.Add(packageName, operationOnSuccess);
			var operationOnFailure = new StringCollection();
			if (!string.IsNullOrEmpty(licCondition.OperationsOnFailure)) {
				operationOnFailure.AddRange(licCondition.OperationsOnFailure.Split('&'));
			}
			LicConditionFailureOperations.Add(packageName, operationOnFailure);
		}

		/// <summary>
		/// Expired when no result is cached or it is older than CacheTimeout minutes: with a
		/// timeout of 10, a result made 15 minutes ago is older than now minus 10 and gets
		/// refreshed.
		/// </summary>
		private bool IsLicConditionResultExpired(string packageName, SysLicConditionDescriptor licCondition) {
			if (!LicConditionResults.ContainsKey(packageName)) {
				return true;
			} else {
				return LicConditionResults[packageName].ActualizationDate < DateTime.UtcNow.AddMinutes(-licCondition.CacheTimeout);
			}
		}

		/// <summary>
		/// The SQL is refreshed only when the cached result has expired, but the success and
		/// failure operation sets are recorded on every call.
		/// </summary>
		private void ActualizeLicConditionInfo(string packageName, string licConditionOperation) {
			var licConditionDescriptor = new SysLicConditionDescriptor();
			licConditionDescriptor.Deserialize(licConditionOperation, UserConnection.DBEngine.DBEngineType);
			if (IsLicConditionResultExpired(packageName, licConditionDescriptor)) {
				ActualizeLicConditionResults(packageName, licConditionDescriptor.Condition);
			}
			ActualizeLicConditionOperations(packageName, licConditionDescriptor);
		}

		/// <summary>
		/// Splits "Entity.Contact.Edit" into its parts and adds CanEdit for Contact; entries with
		/// another first part are ignored. Fewer than three parts throws IndexOutOfRangeException,
		/// and an unknown right name throws NotSupportedException.
		/// </summary>
		private void AddLicEntityOperation(string operation, Dictionary<string, SchemaOperationRightLevels> licEntitiesOperations) {
			string[] operationParts = operation.Split('.');
			if (operationParts[0] == EntityLicOperationPrefix) {
				string entityName = operationParts[1];
				string licOperation = operationParts[2];
				SchemaOperationRightLevels rightLevel = LicOperationToSchemaOperationRightLevel(licOperation);
				AddLicEntityOperation(licEntitiesOperations, entityName, rightLevel);
			}
		}

		/// <summary>
		/// Packages not present in the given map contribute an empty dictionary rather than an
		/// error.
		/// </summary>
		private Dictionary<string, SchemaOperationRightLevels> GetPackageLicEntitiesOperations(string packageName, Dictionary<string, StringCollection> sysPackageOperations) {
			var licEntitiesOperations = new Dictionary<string, SchemaOperationRightLevels>();
			StringCollection operations;
			if (!sysPackageOperations.TryGetValue(packageName, out operations)) {
				return licEntitiesOperations;
			}
			foreach (string operation in operations) {
				AddLicEntityOperation(operation, licEntitiesOperations);
			}
			return licEntitiesOperations;
		}

		/// <summary>
		/// Merges entity rights from every package in the map; condition descriptors and other
		/// special entries are ignored because their first dot-separated part is not "Entity".
		/// </summary>
		private Dictionary<string, SchemaOperationRightLevels> GetUserLicEntitiesOperations(Dictionary<string, StringCollection> sysPackageOperations) {
			var licEntitiesOperations = new Dictionary<string, SchemaOperationRightLevels>();
			foreach (StringCollection operations in sysPackageOperations.Values) {
				foreach (string operation in operations) {
					AddLicEntityOperation(operation, licEntitiesOperations);
				}
			}
			return licEntitiesOperations;
		}

		/// <summary>
		/// The first request for a package and branch builds and stores its rights; later requests
		/// return the stored dictionary, so changes to the condition operation maps after that are
		/// not seen.
		/// </summary>
		private Dictionary<string, SchemaOperationRightLevels> GetLicEntitiesOperationsByPackage(string packageName, bool isLicConditionSuccessful) {
			if (isLicConditionSuccessful) {
				if (!LicEntitiesSuccessOperations.ContainsKey(packageName)) {
					LicEntitiesSuccessOperations.AddOrUpdate(packageName,
							GetPackageLicEntitiesOperations(packageName, LicConditionSuccessOperations),
							(key, value) => value);
				}

				return LicEntitiesSuccessOperations[packageName];
			}

			if (!LicEntitiesFailureOperations.ContainsKey(packageName)) {
				LicEntitiesFailureOperations.AddOrUpdate(packageName,
						GetPackageLicEntitiesOperations(packageName, LicConditionFailureOperations),
						(key, value) => value);
			}

			return LicEntitiesFailureOperations[packageName];
		}

		/// <summary>
		/// A package with a recorded condition and a cached result uses its success set when the
		/// result is within its license count: a result of 8 against a count of 10 succeeds, while
		/// 12 uses the failure set. Without a cached result the failure set applies, and packages
		/// without a condition yield an empty dictionary.
		/// </summary>
		private Dictionary<string, SchemaOperationRightLevels> GetPackageLicEntitiesOperations(SysLicPackageInfo licPackage) {
			string packageName = licPackage.Name;
			if (LicConditionFailureOperations.ContainsKey(packageName) && LicConditionResults.ContainsKey(packageName)) {
				return GetLicEntitiesOperationsByPackage(packageName, LicConditionResults[packageName].Count <= licPackage.Count);
			}
			return GetLicEntitiesOperationsByPackage(packageName, false);
		}

		/// <summary>
		/// Packages whose key does not verify are left out of the result entirely. Special entries
		/// trigger side effects on this instance (entity list, condition cache, SSP limits) and are
		/// still added to the package's list. The entity-list flag is set at the end even when no
		/// LicEntities entry appeared, so LicEntities then returns an empty collection instead of
		/// throwing.
		/// </summary>
		private Dictionary<string, StringCollection> GetSysPackageOperations(List<SysLicPackageInfo> sysPackages) {
			var sysPackageOperations = new Dictionary<string, StringCollection>();
			foreach (SysLicPackageInfo licPackage in sysPackages) {
				string operations = licPackage.Operations;
				if (!CheckPackageKey(licPackage.Name, operations, licPackage.Key, licPackage.PublicKey)) {
					continue;
				}
				var packageOperations = new StringCollection();
				if (!string.IsNullOrEmpty(operations)) {
					foreach (string operation in operations.Split(';')) {
						if (operation != null) {
							if (operation.StartsWith(LicEntitiesPrefix)) {
								if (!_isLicEntitiesInitialized) {
									InitializeLicEntities(operation);
								}
							} else if (operation.StartsWith(LicConditionPrefix)) {
								ActualizeLicConditionInfo(licPackage.Name, operation);
							} else if (operation.StartsWith(SspUseEntitiesPrefix)) {
								InitializeSspUseEntities(operation);
							} else if (operation.StartsWith(SspCustomEntityCountPrefix)) {
								SetSspCustomEntityCount(operation);
							} else if (operation.StartsWith(SspAllowedEntitySchemaCountPrefix)) {
								SetIsSspAllowedSchemaCountNotValid(operation);
							}
						}
						packageOperations.Add(operation);
					}
				}
				sysPackageOperations.Add(licPackage.Name, packageOperations);
			}
			_isLicEntitiesInitialized = true;
			return sysPackageOperations;
		}

		/// <summary>
		/// Keeps the largest positive value seen: existing 5 and "SSPCustomEntityCount:8" give 8, a
		/// following 3 leaves 8. Non-numeric text parses to 0 and changes nothing except marking a
		/// typed SSP operation as present.
		/// </summary>
		private void SetSspCustomEntityCount(string customEntityCount) {
			int temp;
			int.TryParse(customEntityCount.Substring(SspCustomEntityCountPrefix.Length), out temp);
			if (temp > 0) {
				_sspCustomEntityCount = _sspCustomEntityCount > 0
					? Math.Max(temp, _sspCustomEntityCount)
					: temp;
			}
			IsSspTypedLicenseOperationExists = true;
		}

		/// <summary>
		/// Marks the limit as broken when the allowed count is below the number of non-preset SSP
		/// access-list rows: allowed 10 with 12 used gives true. Each entry overwrites the previous
		/// result, and unparsable text counts as 0.
		/// </summary>
		private void SetIsSspAllowedSchemaCountNotValid(string sspSchemaEntityCount) {
			int temp;
			int.TryParse(sspSchemaEntityCount.Substring(SspAllowedEntitySchemaCountPrefix.Length), out temp);
			_isSspAllowedSchemaCountNotValid = temp < GetSspUsedEntitySchemaCount();
			IsSspTypedLicenseOperationExists = true;
		}

		/// <summary>
		/// Copies the verified operations into LicOperations with Add, so a package name already
		/// there throws ArgumentException.
		/// </summary>
		private void InitializeSysPackageOperations() {
			Dictionary<string, StringCollection> sysPackageOperations = GetSysPackageOperations(_sysLicPackages);
			foreach (KeyValuePair<string, StringCollection> sysPackageOperation in sysPackageOperations) {
				LicOperations.Add(sysPackageOperation.Key, sysPackageOperation.Value);
			}
			sysPackageOperations.Clear();
		}

		/// <summary>
		/// On a key already present, the update delegate returns the stored value, so the first
		/// value for an entity is kept.
		/// </summary>
		private void InitializeLicEntitiesOperations() {
			Dictionary<string, SchemaOperationRightLevels> licEntitiesOperations =  GetUserLicEntitiesOperations(LicOperations);
			foreach (KeyValuePair<string, SchemaOperationRightLevels> licEntityOperation in licEntitiesOperations) {
				_licEntitiesOperations.AddOrUpdate(licEntityOperation.Key,
					licEntityOperation.Value,
					(key, value) => value);
			}
			licEntitiesOperations.Clear();
		}

		/// <summary>
		/// Maps the right names used in Entity operations to flags; "Full" maps to All. Any other
		/// name, including different letter case, throws NotSupportedException with a localized
		/// message.
		/// </summary>
		private SchemaOperationRightLevels LicOperationToSchemaOperationRightLevel(string licOperation) {
			switch (licOperation) {
			case "Read":
				return SchemaOperationRightLevels.CanRead;
			case "Append":
				return SchemaOperationRightLevels.CanAppend;
			case "Edit":
				return SchemaOperationRightLevels.CanEdit;
			case "Delete":
				return SchemaOperationRightLevels.CanDelete;
			case "Full":
				return SchemaOperationRightLevels.All;
			default:
				throw new NotSupportedException(string.Format(
					new LocalizableString(ResourceManagerName, "LicHelper.Exception.OperationNotSupported"),
					licOperation));
			}
		}

		/// <summary>
		/// Entities outside the licensed list are always allowed. For listed ones the merged rights
		/// must contain the requested flag, so "Entity.X.Full" needs every bit of All. Reading
		/// LicEntities throws until the entity list is initialized.
		/// </summary>
		private bool GetHasEntityOperationLicense(string entityOperationCode) {
			string[] operationDetails = entityOperationCode.Split('.');
			string entityName = operationDetails[1];
			if (!LicEntities.Contains(entityName)) {
				return true;
			}
			Dictionary<string, SchemaOperationRightLevels> entityOperationsCollection = GetLicEntitiesOperations();
			return entityOperationsCollection.ContainsKey(entityName) &&
					entityOperationsCollection[entityName].HasFlag(LicOperationToSchemaOperationRightLevel(operationDetails[2]));
		}

		private void ActualizeLicPackageConditionResult(SysLicPackageInfo licPackage) {
			ActualizeLicPackageConditionResult(licPackage, licPackage.Name);
		}

		/// <summary>
		/// Refreshes immediately, without checking the cache timeout. The result is stored under
		/// licPackageNamePattern, which may differ from the package's own name. A package without a
		/// condition entry has any result under that key removed.
		/// </summary>
		private void ActualizeLicPackageConditionResult(SysLicPackageInfo licPackage, string licPackageNamePattern) {
			string licCondition = CollectionUtilities.Find(licPackage.Operations.Split(';'), (operation) => {
				return operation.StartsWith(LicConditionPrefix);
			});
			if (!string.IsNullOrEmpty(licCondition)) {
				var licConditionDescriptor = new SysLicConditionDescriptor();
				licConditionDescriptor.Deserialize(licCondition, UserConnection.DBEngine.DBEngineType);
				ActualizeLicConditionResults(licPackageNamePattern, licConditionDescriptor.Condition);
				return;
			}
			RemoveLicConditionResult(licPackageNamePattern);
		}

		/// <summary>
		/// Compares the total number of SSP access-list rows with SSPSchemaCount as raised while
		/// loading packages.
		/// </summary>
		private bool IsSspSchemaLicCountNotValid() {
			var actualSchemaCount = (int)new Select(UserConnection)
											.Column(Func.Count("SysSSPEntitySchemaAccessList", "Id"))
											.From("SysSSPEntitySchemaAccessList")
											.ExecuteScalar<int>();
			return actualSchemaCount > SSPSchemaCount;
		}

		/// <summary>
		/// Counts only access-list rows that are not preset; SetIsSspAllowedSchemaCountNotValid
		/// compares this number with the allowed count.
		/// </summary>
		private int GetSspUsedEntitySchemaCount() {
			var result = new Select(UserConnection)
				.Column(Func.Count("SysSSPEntitySchemaAccessList", "Id"))
				.From("SysSSPEntitySchemaAccessList")
				.Where("IsPreset").IsEqual(Column.Parameter(false)) as Select;
			return result.ExecuteScalar<int>();
		}

		/// <summary>
		/// Counts access-list schemas in the current workspace that have an AdministratedByRecords
		/// property whose value, cast to short text, equals "True", and compares the count with
		/// SSPAdministratedSchemaCount.
		/// </summary>
		private bool IsSspAdministratedSchemaLicCountNotValid() {
			var textDataValueType = (ShortTextDataValueType)_userConnection.DataValueTypeManager.GetInstanceByName("ShortText");
			var actualSchemaCount = (new Select(UserConnection)
											.Column(Func.Count("SysSSPEntitySchemaAccessList", "Id"))
											.From("SysSSPEntitySchemaAccessList")
											.InnerJoin("SysSchema").On("SysSchema", "UId")
												.IsEqual("SysSSPEntitySchemaAccessList", "EntitySchemaUId")
											.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
											.InnerJoin("SysSchemaProperty").On("SysSchema", "Id")
												.IsEqual("SysSchemaProperty", "SysSchemaId")
											.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(_userConnection.Workspace.Id))
											.And("SysSchemaProperty", "Name").IsEqual(Column.Parameter("AdministratedByRecords"))
											.And(Func.Cast("SysSchemaProperty", "Value", textDataValueType)).IsEqual(Column.Parameter("True")) as Select)
											.ExecuteScalar<int>();
			return (actualSchemaCount > SSPAdministratedSchemaCount);
		}

		/// <summary>
		/// Takes the highest stored LicVersion among licenses of packages the user has any
		/// SysLicUser row for, active or not and whatever the dates. With no such row it falls back
		/// to the executing assembly's version.
		/// </summary>
		private string GetLicVersionFromDb(Guid userId) {
			var query = new Select(_userConnection)
					.Top(1)
					.Column("LicVersion").As("LicVersion")
				.From("SysLic")
				.Where()
					.Exists(new Select(_userConnection)
							.Column("Id")
						.From("SysLicUser")
						.Where("SysLicUser", "SysUserId").IsEqual(Column.Parameter(userId))
						.And("SysLicUser", "SysLicPackageId").IsEqual("SysLic", "SysLicPackageId"))
				.OrderByDesc("LicVersion") as Select;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					if (reader.Read()) {
						return reader.GetColumnValue<string>("LicVersion");
					}
				}
			}
			return AssemblyUtilities.GetExecutingAssemblyVersion().ToString();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Only stores the connection; Initialize must be called before the members that check
		/// IsInitialized.
		/// </summary>
		public LicHelper(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Replaces any previous result for the package, stamping it with the UTC time that
		/// IsLicConditionResultExpired compares against.
		/// </summary>
		protected virtual void AddLicConditionResult(string packageName, int conditionResult) {
			LicConditionResults[packageName] = new LicConditionResult {
				Count = conditionResult,
				ActualizationDate = DateTime.UtcNow
			};
			SetLicConditionResultsToApplicationData(LicConditionResults);
		}

		/// <summary>
		/// Writes the dictionary back to the cache only when something was actually removed.
		/// </summary>
		protected virtual void RemoveLicConditionResult(string packageName) {
			if (LicConditionResults.ContainsKey(packageName)) {
				LicConditionResult value;
				LicConditionResults.TryRemove(packageName, out value);
				SetLicConditionResultsToApplicationData(LicConditionResults);
			}
		}

		/// <summary>
		/// Loads the package's licenses newest DueDate first, with the package's Operations under
		/// the alias PackageOperations, which GetSysPackageLicType reads from the first row.
		/// </summary>
		protected virtual EntityCollection GetPackageLicencesFromDB(Guid sysPackageId) {
			var esq = new EntitySchemaQuery(_userConnection.SystemEntitySchemaManager, "SysLic");
			esq.AddColumn("LicType");
			esq.AddColumn("SysLicPackage.Operations").Name = "PackageOperations";
			esq.AddColumn("DueDate").OrderByDesc();
			IEntitySchemaQueryFilterItem packageFilter = esq.CreateFilterWithParameters(FilterComparisonType.Equal, "SysLicPackage", sysPackageId);
			esq.Filters.Add(packageFilter);
			return esq.GetEntityCollection(_userConnection);
		}

		/// <summary>
		/// Loads the admin unit and throws LicException naming it when it is inactive.
		/// </summary>
		protected virtual SysAdminUnit GetActiveAdminUnitById(Guid adminUnitId) {
			var admUnit = new SysAdminUnit(_userConnection);
			admUnit.FetchFromDB(adminUnitId, true);
			if (!admUnit.Active) {
				throw new LicException(string.Format(
						new LocalizableString(ResourceManagerName, "LicHelper.Exception.AdminUnitIsNotActive"),
						admUnit.Name));
			}
			return admUnit;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Plain substring test, so the marker matches anywhere in the Operations text; a null
		/// string throws NullReferenceException.
		/// </summary>
		internal static bool GetIsServerLicPackage(string packageOperations) {
			return packageOperations.Contains("IsServerLicPackage");
		}

		/// <summary>
		/// Builds a fresh dictionary on each call: condition-dependent rights per user package
		/// first, then the unconditional union, merged by OR. Reading LicEntitiesOperations throws
		/// until Initialize has completed.
		/// </summary>
		internal virtual Dictionary<string, SchemaOperationRightLevels> GetLicEntitiesOperations() {
			var licEntitiesOperations = new Dictionary<string, SchemaOperationRightLevels>();
			foreach (var licPackage in _sysLicPackages) {
				foreach (var entityOperation in GetPackageLicEntitiesOperations(licPackage)) {
					AddLicEntityOperation(licEntitiesOperations, entityOperation.Key, entityOperation.Value);
				}
			}
			foreach (var licEntityOperation in LicEntitiesOperations) {
				AddLicEntityOperation(licEntitiesOperations, licEntityOperation.Key, licEntityOperation.Value);
			}
			return licEntitiesOperations;
		}
		
		/// <summary>
		/// _isInitialized is set last, so if loading packages or operations throws, IsInitialized
		/// stays false.
		/// </summary>
		internal void Initialize(bool throwLicExceptions) {
			InitializeSysPackages(throwLicExceptions);
			InitializeSysPackageOperations();
			_isInitialized = true;
		}

		/// <summary>
		/// Clears the dictionary shared through the application cache, which affects every instance
		/// using it. The backing field is used directly, so LicConditionResults must already have
		/// been read on this instance.
		/// </summary>
		internal void ClearLicConditionResults() {
			_licConditionResults.Clear();
		}

		/// <summary>
		/// Every requested bit must be present: requesting CanRead | CanEdit when the schema has
		/// only CanRead leaves CanRead after masking, which differs from the request, so
		/// LicException is thrown.
		/// </summary>
		internal void CheckSchemaOperationRight(string schemaName, SchemaOperationRightLevels operationRightLevel) {
			if (LicEntities.Contains(schemaName) &&
					(GetSchemaLicRights(schemaName) & operationRightLevel) != operationRightLevel) {
				throw new LicException(
					new LocalizableString(ResourceManagerName, "LicHelper.Exception.LicenceNotFound"));
			}
		}

		/// <summary>
		/// Computes unconditional entity rights for any user. The same special-entry handling as
		/// Initialize runs, so this instance's condition cache, SSP state and entity list are
		/// updated as a side effect.
		/// </summary>
		protected internal virtual Dictionary<string, SchemaOperationRightLevels> GetUserLicEntitiesOperations(Guid userId) {
			LicCollection<SysLicPackage> userPackages = GetUserValidPackages(userId, false);
			var sysLicPackageInfoList = new List<SysLicPackageInfo>();
			foreach (SysLicPackage licPackage in userPackages) {
				sysLicPackageInfoList.Add(new SysLicPackageInfo(licPackage));
			}
			Dictionary<string, StringCollection> sysPackageOperations = GetSysPackageOperations(sysLicPackageInfoList);
			return GetUserLicEntitiesOperations(sysPackageOperations);
		}

		#endregion

		#region Methods: Public

		public static string SignServiceModelData(string data) {
			return Cryptor.SignData(data, PrivateServiceModelKey);
		}

		public static bool VerifyServiceModelSignedData(string data, string signedData) {
			return Cryptor.VerifyData(data, signedData, PublicServiceModelKey);
		}

		/// <summary>
		/// Matches the regular expression against the user's packages first, then against all
		/// condition packages, which loads them on first use and throws before Initialize. Returns
		/// null when neither list matches.
		/// </summary>
		public string GetExistingLicNameByNamePattern(string namePattern) {
			var regex = new Regex(namePattern);
			SysLicPackageInfo licPackage = _sysLicPackages.Find(package => {
				return regex.IsMatch(package.Name);
			});
			if (licPackage == null) {
				licPackage = AllLicConditionPackages.Find(package => {
					return regex.IsMatch(package.Name);
				});
			}
			if (licPackage == null) {
				return null;
			}
			return licPackage.Name;
		}

		/// <summary>
		/// Schemas outside the licensed list get All. Otherwise rights stored under the key "All"
		/// are added to the schema's own rights: "All" with CanRead and the schema with CanEdit
		/// give CanRead | CanEdit; a schema with no entry gets CanRead only, and no entries give 0.
		/// </summary>
		public SchemaOperationRightLevels GetSchemaLicRights(string schemaName) {
			if (!LicEntities.Contains(schemaName)) {
				return SchemaOperationRightLevels.All;
			}
			var entityOperationsCollection = GetLicEntitiesOperations();
			SchemaOperationRightLevels additionalRights =
				entityOperationsCollection.ContainsKey("All") ? entityOperationsCollection["All"] : 0;
			if (!entityOperationsCollection.ContainsKey(schemaName)) {
				return additionalRights;
			}
			return entityOperationsCollection[schemaName] | additionalRights;
		}

		/// <summary>
		/// Demo mode grants full rights only when the caller asks for it with useDemoMode.
		/// </summary>
		public SchemaOperationRightLevels GetSchemaLicRights(string schemaName, bool useDemoMode) {
			if (useDemoMode && UserConnection.AppConnection.IsDemoMode) {
				return SchemaOperationRightLevels.All;
			}
			return GetSchemaLicRights(schemaName);
		}

		/// <summary>
		/// Entity operations go through the entity rights check; any other code needs an exact
		/// entry in some package's operation list.
		/// </summary>
		public bool GetHasOperationLicense(string sysPackageOperationCode) {
			if (UserConnection.AppConnection.IsDemoMode) {
				return true;
			}
			if (GetIsEntityLicOperation(sysPackageOperationCode)) {
				return GetHasEntityOperationLicense(sysPackageOperationCode);
			}
			foreach (KeyValuePair<string, StringCollection> pair in LicOperations) {
				if (pair.Value.Contains(sysPackageOperationCode)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A package missing from LicOperations yields false, while a package with an empty
		/// operation list allows every code. Entity operations are checked against the merged
		/// rights of all packages, not just the named one.
		/// </summary>
		public bool GetHasOperationLicense(string sysPackageName, string sysPackageOperationCode) {
			if (UserConnection.AppConnection.IsDemoMode) {
				return true;
			}
			StringCollection operations;
			if (!LicOperations.TryGetValue(sysPackageName, out operations)) {
				return false;
			}
			if (CollectionUtilities.IsNullOrEmpty(operations)) {
				return true;
			}
			if (GetIsEntityLicOperation(sysPackageOperationCode)) {
				return GetHasEntityOperationLicense(sysPackageOperationCode);
			}
			return operations.Contains(sysPackageOperationCode);
		}

		/// <summary>
		/// Same as GetHasOperationLicense, except that an entity operation without the right falls
		/// through to the literal search, and failure throws LicException instead of returning
		/// false.
		/// </summary>
		public bool CheckHasOperationLicense(string sysPackageOperationCode) {
			if (UserConnection.AppConnection.IsDemoMode) {
				return true;
			}
			if (GetIsEntityLicOperation(sysPackageOperationCode) && GetHasEntityOperationLicense(sysPackageOperationCode)) {
				return true;
			}
			foreach (KeyValuePair<string, StringCollection> pair in LicOperations) {
				if (pair.Value.Contains(sysPackageOperationCode)) {
					return true;
				}
			}
			throw new LicException(string.Format(
					new LocalizableString(ResourceManagerName, "LicHelper.Exception.OperationLicenceNotFound"),
					sysPackageOperationCode));
		}

		/// <summary>
		/// The named package must be among the user's packages, and then either have no listed
		/// operations or list the code. Otherwise an entity operation can still pass through the
		/// merged entity rights before LicException is thrown.
		/// </summary>
		public bool CheckHasOperationLicense(string sysPackageName, string sysPackageOperationCode) {
			if (UserConnection.AppConnection.IsDemoMode) {
				return true;
			}
			if (_sysLicPackages.Exists(x => x.Name == sysPackageName)) {
				if (LicOperations[sysPackageName].Count == 0 || LicOperations[sysPackageName].Contains(sysPackageOperationCode)) {
					return true;
				}
			}
			if (GetIsEntityLicOperation(sysPackageOperationCode) && GetHasEntityOperationLicense(sysPackageOperationCode)) {
				return true;
			}
			throw new LicException(string.Format(
					new LocalizableString(ResourceManagerName, "LicHelper.Exception.PackageOperationLicenceNotFound"),
					sysPackageOperationCode, sysPackageName));
		}

		/// <summary>
		/// Passes when version checking is off or the stored version is reported greater than the
		/// core version; otherwise only when the user is assigned to a package whose Operations
		/// contain the ignore marker.
		/// </summary>
		public bool GetIsLicVersionValid(Guid userId) {
			if (!GlobalAppSettings.CheckLicVersion) {
				return true;
			}
			if (LicManager.GetIsLicVersionGreaterThanCoreVersion(GetLicVersionFromDb(userId))) {
				return true;
			}
			var select = new Select(_userConnection)
					.Column(Func.Count("Id")).As("IgnoreLicVersion")
				.From("SysLicPackage")
				.Where()
				.Exists(new Select(_userConnection)
							.Column("Id")
						.From("SysLicUser")
						.Where("SysLicUser", "SysUserId").IsEqual(Column.Parameter(userId))
						.And("SysLicUser", "SysLicPackageId").IsEqual("SysLicPackage", "Id"))
				.And("Operations").IsLike(Column.Parameter("%" + IgnoreLicVersionOperationName + "%")) as Select;
			return (int)select.ExecuteScalar<int>() > 0;
		}

		/// <summary>
		/// Entity operations are not supported here and throw. Returns true at the first license
		/// row for the operation whose signature verifies; seat limits are not applied in this
		/// check.
		/// </summary>
		public bool GetUserHasOperationLicense(Guid userId, string sysPackageOperationCode) {
			if (UserConnection.AppConnection.IsDemoMode) {
				return true;
			}
			if (!GetIsLicVersionValid(userId)) {
				return false;
			}
			if (GetIsEntityLicOperation(sysPackageOperationCode)) {
				throw new NotSupportedException();
			}
			Select query = GetUserValidPackagesSelectQuery(userId, sysPackageOperationCode);
			var userDataValueType = (IntegerDataValueType)_userConnection.
				AppConnection.AppManagerProvider.GetManager("DataValueTypeManager").
				GetInstanceByName("Integer");
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						string packageName = reader.GetString(reader.GetOrdinal("Name"));
						string packageLicVersion = reader.GetColumnValue<string>("LicVersion");
						// Count and LicType are converted through the Integer data value type
						// before use in the signed text, so they match the integer form that
						// CheckLicKey formats.
						var delphiCount = (int)userDataValueType.GetValueForLoad(_userConnection, reader.GetColumnValue("Count"));
						DateTime startDate = reader.GetDateTime(reader.GetOrdinal("StartDate"));
						DateTime dueDate = reader.GetDateTime(reader.GetOrdinal("DueDate"));
						int sspSchemaCount = reader.GetColumnValue<int>("SSPSchemaCount");
						int sspAdministratedSchemaCount = reader.GetColumnValue<int>("SSPAdministratedSchemaCount");
						string licKey = reader.GetString(reader.GetOrdinal("LicKey"));
						string publicKey = reader.GetString(reader.GetOrdinal("PublicKey"));
						var licType = (int)userDataValueType.GetValueForLoad(_userConnection, reader.GetColumnValue("LicType"));
						if (CheckLicKey(packageName, packageLicVersion, delphiCount, startDate, dueDate, licKey, publicKey, licType, sspSchemaCount, sspAdministratedSchemaCount)) {
							return true;
						}
					}
				}
			}
			return false;
		}

		public void CreateLicenseRequest(Stream stream, string url) {
			CreateLicenseRequest(stream, url, string.Empty);
		}

		/// <summary>
		/// A missing version falls back to the executing assembly version. Text that System.Version
		/// cannot parse, such as "7.x", throws ArgumentException before the request is written.
		/// </summary>
		public void CreateLicenseRequest(Stream stream, string url, string version) {
			if (StringUtilities.IsNullOrEmpty(version)) {
				version = AssemblyUtilities.GetExecutingAssemblyVersion().ToString();
			}
			System.Version temp;
			if (!System.Version.TryParse(version, out temp)) {
				throw new ArgumentException(
						new LocalizableString(ResourceManagerName, "LicHelper.Exception.LicenseVersionFormatError"));
			}
			string customerId = _userConnection.AppConnection.LicManager.CustomerId;
			LicManager.CreateLicenseRequest(stream, url, customerId, version);
		}

		public void CreateLicenseRequest(Stream stream) {
			CreateLicenseRequest(stream, string.Empty);
		}

		/// <summary>
		/// Marked obsolete; it only forwards the stream to the license manager.
		/// </summary>
		[Obsolete("7.10.0 | Method is not in use and will be removed in upcoming releases")]
		public bool LoadLicense(Stream stream) {
			return _userConnection.AppConnection.LicManager.LoadLicense(stream);
		}

		/// <summary>
		/// Requires the CanManageLicUsers operation right and an active admin unit. Each verified,
		/// available package that the unit has no SysLicUser row for gets a new active assignment.
		/// The returned ids list only newly created assignments, and a failed save throws
		/// LicException naming the unit.
		/// </summary>
		public Collection<Guid> AddUserAvailableLicences(Guid adminUnitId, Collection<string> packageNames = null) {
			_userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanManageLicUsers");
			SysAdminUnit admUnit = GetActiveAdminUnitById(adminUnitId);
			var availablePackCurUser = adminUnitId == _userConnection.CurrentUser.Id;
			Select query = GetAvailablePackagesSelectQuery(availablePackCurUser);
			if (!CollectionUtilities.IsNullOrEmpty(packageNames)) {
				query.Where("SysLicPackage", "Name").In(Column.Parameters(packageNames));
			}
			var activatedPackages = new Collection<Guid>();
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						Guid packageId = reader.GetColumnValue<Guid>("SysLicPackageId");
						if (activatedPackages.Contains(packageId)) {
							continue;
						}
						string packageName = reader.GetColumnValue<string>("SysPackageName");
						string packageLicVersion = reader.GetColumnValue<string>("LicVersion");
						int count = reader.GetColumnValue<int>("Count");
						DateTime startDate = reader.GetColumnValue<DateTime>("StartDate");
						DateTime dueDate = reader.GetColumnValue<DateTime>("DueDate");
						int sspSchemaCount = reader.GetColumnValue<int>("SSPSchemaCount");
						int sspAdministratedSchemaCount = reader.GetColumnValue<int>("SSPAdministratedSchemaCount");
						string licKey = reader.GetColumnValue<string>("LicKey");
						string publicKey = reader.GetColumnValue<string>("PublicKey"); ;
						var licType = (int)reader.GetColumnValue<int>("LicType");
						if (CheckLicKey(packageName, packageLicVersion, count, startDate, dueDate, licKey, publicKey, licType, sspSchemaCount, sspAdministratedSchemaCount)) {
							var licUser = new SysLicUser(UserConnection);
							var entityPrimaryKey = new Dictionary<string, object> {
										{ "SysLicPackage", packageId },
										{ "SysUser", adminUnitId }
									};
							// An existing assignment for the package and user, active or not, is
							// left unchanged and is not reported in the result.
							if (!licUser.FetchFromDB(entityPrimaryKey, true)) {
								licUser.SysLicPackageId = packageId;
								licUser.SysUserId = adminUnitId;
								licUser.Active = true;
								bool saveResult = licUser.Save(true, true);
								if (saveResult) {
									activatedPackages.Add(packageId);
								} else {
									throw new LicException(
											string.Format(new LocalizableString(ResourceManagerName,
												"LicHelper.Exception.SaveUserLicenceError"), admUnit.Name));
								}
							}
						}
					}
				}
			}
			return activatedPackages;
		}

		/// <summary>
		/// Returns the count of the first user package with this exact name, or 0 when the user has
		/// none.
		/// </summary>
		public int GetLicenseCount(string sysPackageName) {
			foreach (SysLicPackageInfo licPackage in _sysLicPackages) {
				if (licPackage.Name == sysPackageName) {
					return licPackage.Count;
				}
			}
			return 0;
		}

		/// <summary>
		/// Packages that use user association are skipped. A competitive package counts the
		/// logged-in users plus the one connecting: with count 10, 9 logged in gives 10 &lt;= 10
		/// and passes, and 10 logged in gives 11 and fails. Other types compare the active user
		/// count. One passing package is enough, and each package costs a database query for its
		/// type.
		/// </summary>
		public bool CheckSSPUserLicenseCount(int activeUserCount, int loggedInUserCount) {
			foreach (SysLicPackageInfo licPackage in _sysLicPackages) {
				if (licPackage.UseUserAssociation) {
					continue;
				}
				int userCounter = GetSysPackageLicType(licPackage.Id) == SysLicType.Competitive
					? loggedInUserCount + 1
					: activeUserCount;
				if (userCounter <= licPackage.Count) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With a typed SSP license enabled, both count checks are skipped; otherwise exceeding the
		/// schema or administered-schema limit throws its own exception type.
		/// </summary>
		public bool CheckSSPSchemaCount() {
			if (UserConnection.AppConnection.IsDemoMode) {
				return true;
			}
			if (!IsEnabledTypedSspLicense && IsSspSchemaLicCountNotValid()) {
				throw new SSPSchemaCountLicException(
					new LocalizableString(ResourceManagerName, "UserConnection.Exception.Failed.SSPSchemaCountException"));
			}
			if (!IsEnabledTypedSspLicense && IsSspAdministratedSchemaLicCountNotValid()) {
				throw new SSPAdministratedSchemaCountLicException(
					new LocalizableString(ResourceManagerName,
					"UserConnection.Exception.Failed.SSPAdministratedSchemaCountException"));
			}
			return true;
		}

		/// <summary>
		/// Lists every license valid today with its package and active assigned-user count, loaded
		/// as SysLic entities. The list is not filtered by user and signatures are not checked.
		/// </summary>
		public EntityCollection GetAvailablePackages() {
			var query = new Select(_userConnection)
					.Column("SysLicPackage", "Id").As("SysLicPackageId")
					.Column("SysLicPackage", "Name").As("SysPackageName")
					.Column("SysLicPackage", "Operations")
					.Column("SysLic", "Count")
					.Column("SysLic", "LicType")
					.Column("SysLic", "DueDate")
					.Column(new Select(_userConnection)
							.Column(Func.Count(Column.Const(1)))
							.From("SysLicUser")
							.InnerJoin("SysAdminUnit").On("SysAdminUnit", "Id").IsEqual("SysUserId")
							.Where("SysLicPackageId").IsEqual("SysLic", "SysLicPackageId")
							.And("SysLicUser", "Active").IsEqual(Column.Parameter(true))
							.And("SysAdminUnit", "Active").IsEqual(Column.Parameter(true))).As("PersonalLicCount")
				.From("SysLic")
				.InnerJoin("SysLicPackage").On("SysLic", "SysLicPackageId").IsEqual("SysLicPackage", "Id")
				.Where(new QueryParameter(DateTime.Now.Date)).IsBetween("StartDate").And("DueDate")
				.OrderByAsc("SysLicPackage", "Name").OrderByDesc("SysLic", "DueDate") as Select;
			EntitySchema sysLicSchema = _userConnection.SystemEntitySchemaManager.GetInstanceByName("SysLic");
			var packageCollection = new EntityCollection(_userConnection, sysLicSchema);
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = query.ExecuteReader(dbExecutor)) {
					packageCollection.Load(reader);
				}
			}
			return packageCollection;
		}

		/// <summary>
		/// Uses the license with the latest DueDate; the server marker in the package's Operations
		/// overrides the stored LicType. Throws LicException when the package has no licenses.
		/// </summary>
		public SysLicType GetSysPackageLicType(Guid sysPackageId) {
			EntityCollection packageLicenses = GetPackageLicencesFromDB(sysPackageId);
			if (packageLicenses.Count == 0) {
				throw new LicException(string.Format(
						new LocalizableString(ResourceManagerName, "LicHelper.Exception.SysLicPackageNotFound"),
						sysPackageId));
			}
			Entity license = packageLicenses[0];
			if (GetIsServerLicPackage(license.GetTypedColumnValue<string>("PackageOperations"))) {
				return SysLicType.Server;
			}
			return license.GetTypedColumnValue<SysLicType>("LicType");
		}

		/// <summary>
		/// Exact-name lookup in the user's packages, then in all condition packages. An unknown
		/// name drops any cached result for that name; a known one is refreshed immediately,
		/// regardless of the cache timeout.
		/// </summary>
		public void ActualizeLicPackageOperations(string licPackageName) {
			var licPackage = _sysLicPackages.Find(package => {
				return package.Name == licPackageName;
			});
			if (licPackage == null) {
				licPackage = AllLicConditionPackages.Find(package => {
					return package.Name == licPackageName;
				});
			}
			if (licPackage == null) {
				RemoveLicConditionResult(licPackageName);
			} else {
				ActualizeLicPackageConditionResult(licPackage);
			}
		}

		/// <summary>
		/// Uses substring matching and stores the result under the pattern itself rather than the
		/// package name. When nothing matches, the cache is left untouched.
		/// </summary>
		public void ActualizeLicPackageOperationsByNamePattern(string licPackageNamePattern) {
			var licPackage = _sysLicPackages.Find(package => {
				return package.Name.Contains(licPackageNamePattern);
			});
			if (licPackage == null) {
				licPackage = AllLicConditionPackages.Find(package => {
					return package.Name.Contains(licPackageNamePattern);
				});
			}
			if (licPackage == null) {
				return;
			}
			ActualizeLicPackageConditionResult(licPackage, licPackageNamePattern);
		}

		/// <summary>
		/// Forces a refresh of every condition package's result, ignoring cache timeouts; this
		/// requires Initialize to have run.
		/// </summary>
		public void ActualizeLicPackagesOperations() {
			foreach (SysLicPackageInfo licPackage in AllLicConditionPackages) {
				 ActualizeLicPackageConditionResult(licPackage);
			}
		}

		/// <summary>
		/// The first condition package whose name contains the given text supplies the count; -1
		/// means no package matched, as distinct from a count of 0.
		/// </summary>
		public int GetLicPackageMaxConditionCount(string licPackageName) {
			var licPackage = AllLicConditionPackages.Find(package => {
				return package.Name.Contains(licPackageName);
			});
			if (licPackage == null) {
				return -1;
			}
			return licPackage.Count;
		}

		/// <summary>
		/// Reads the cached result by exact key; 0 when nothing is cached.
		/// </summary>
		public int GetLicPackageCurrentConditionResult(string licPackageName) {
			if (LicConditionResults.ContainsKey(licPackageName)) {
				return LicConditionResults[licPackageName].Count;
			}
			return 0;
		}

		/// <summary>
		/// The date is the UTC time of the last refresh, or DateTime.MinValue when nothing is
		/// cached.
		/// </summary>
		public DateTime GetLicPackageCurrentConditionDate(string licPackageName) {
			if (LicConditionResults.ContainsKey(licPackageName)) {
				return LicConditionResults[licPackageName].ActualizationDate;
			}
			return DateTime.MinValue;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Marked obsolete and excluded from JSON serialization; it reads and writes the license
		/// manager's customer id directly.
		/// </summary>
		[JsonIgnore]
		[Obsolete("7.10.0 | Property is not in use and will be removed in upcoming releases")]
		public string CustomerId {
			get {
				return _userConnection.AppConnection.LicManager.CustomerId;
			}
			set {
				_userConnection.AppConnection.LicManager.CustomerId = value;
			}
		}

		/// <summary>
		/// The highest SSPSchemaCount among packages accepted by GetUserValidPackages;
		/// CheckSSPSchemaCount compares against it.
		/// </summary>
		public int SSPSchemaCount {
			get;
			private set;
		}

		public int SSPAdministratedSchemaCount {
			get;
			private set;
		}

		/// <summary>
		/// Requires an SSP connection, the global typed-SSP setting, and at least one typed SSP
		/// operation found while processing packages.
		/// </summary>
		public bool IsEnabledTypedSspLicense {
			get {
				return UserConnection.CurrentUser.ConnectionType == UserType.SSP && GlobalAppSettings.UseTypedSspLicense &&
					IsSspTypedLicenseOperationExists;
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Throws before Initialize; afterwards the condition packages are loaded from the database
		/// on first access only.
		/// </summary>
		internal virtual List<SysLicPackageInfo> AllLicConditionPackages {
			get {
				if (!IsInitialized) {
					throw new InvalidObjectStateException(
							new LocalizableString(ResourceManagerName, "LicHelper.Exception.LicHelperNotInitialized"));
				}
				if (!_isAllLicConditionPackagesInitialized) {
					InitializeAllLicConditionPackages();
				}
				return _allLicConditionPackages;
			}
		}

		internal UserConnection UserConnection {
			get {
				return _userConnection;
			}
			set {
				_userConnection = value;
			}
		}

		/// <summary>
		/// Throws until GetSysPackageOperations or InitializeLicEntities has set the flag, which
		/// normally happens during Initialize.
		/// </summary>
		protected internal virtual StringCollection LicEntities {
			get {
				if (!_isLicEntitiesInitialized) {
					throw new InvalidObjectStateException(
							new LocalizableString(ResourceManagerName, "LicHelper.Exception.LicEntitiesNotInitialized"));
				}
				return _licEntities;
			}
		}

		protected internal virtual StringCollection SspUseEntities {
			get {
				return _sspUseEntities;
			}
		}

		protected internal virtual int SspCustomEntityCount {
			get {
				return _sspCustomEntityCount;
			}
			set {
				_sspCustomEntityCount = value;
			}
		}

		protected internal virtual bool IsSspAllowedSchemaCountNotValid {
			get {
				return _isSspAllowedSchemaCountNotValid;
			}
			set {
				_isSspAllowedSchemaCountNotValid = value;
			}
		}

		/// <summary>
		/// Set when any SSPUseEntities, SSPCustomEntityCount or SSPAllowedEntitySchemaCount entry
		/// is processed; never reset.
		/// </summary>
		protected internal virtual bool IsSspTypedLicenseOperationExists { get; set; }

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Application-level cache, so condition results stored here are shared by all instances in
		/// the application.
		/// </summary>
		protected virtual ICacheStore ApplicationData => Store.Store.Cache[CacheLevel.Application];

		#endregion

		#region Properties: Public

		public static string PublicServiceModelKey => GetPublicServiceModelKey();

		public virtual bool IsInitialized => _isInitialized;

		#endregion

		#region Fields: Private

		private readonly StringCollection _licEntities = new StringCollection();
		private readonly StringCollection _sspUseEntities = new StringCollection();

		[NonSerialized]
		private UserConnection _userConnection;
		private bool _isLicEntitiesInitialized;
		private int _sspCustomEntityCount;
		private bool _isSspAllowedSchemaCountNotValid;
		private bool _isInitialized;

		#endregion

		#region Nested Classes: Private

		/// <summary>
		/// Holds one condition entry's fields: the database-specific condition SQL, the
		/// '&amp;'-separated success and failure operations and the cache timeout in minutes.
		/// </summary>
		private class SysLicConditionDescriptor
		{
			public string Name {
				get;
				set;
			}

			public string Condition {
				get;
				set;
			}

			public string OperationsOnSuccess {
				get;
				set;
			}

			public string OperationsOnFailure {
				get;
				set;
			}

			public int CacheTimeout {
				get;
				set;
			}

			/// <summary>
			/// Pipes are converted to commas before parsing. The condition SQL is read from the key
			/// named after the database engine type followed by "Condition", so only the current
			/// engine's SQL is kept. Unknown keys are ignored, and reading stops when Read returns
			/// null or an empty string.
			/// </summary>
			public void Deserialize(string licCondition, DBEngineType dbType) {
				licCondition = licCondition.Replace('|', ',');
				string dbCondition = dbType.ToString() + "Condition";
				using (var sr = new StringReader(licCondition)) {
					using (var jsonReader = new JsonDataReader(sr)) {
						while (!string.IsNullOrEmpty(jsonReader.Read())) {
							if (jsonReader.CurrentName == dbCondition) {
								Condition = jsonReader.GetStringValue();
							} else {
								switch (jsonReader.CurrentName) {
								case "Name":
									Name = jsonReader.GetStringValue();
									break;
								case "OperationsOnSuccess":
									OperationsOnSuccess = jsonReader.GetStringValue();
									break;
								case "OperationsOnFailure":
									OperationsOnFailure = jsonReader.GetStringValue();
									break;
								case "CacheTimeout":
									CacheTimeout = jsonReader.GetIntValue();
									break;
								}
							}
						}
					}
				}
			}

		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Throws before Initialize. The union is built from LicOperations on first access only, so
		/// operations added to LicOperations later are not reflected.
		/// </summary>
		private ConcurrentDictionary<string, SchemaOperationRightLevels> LicEntitiesOperations {
			get {
				if (!IsInitialized) {
					throw new InvalidObjectStateException(
							new LocalizableString(ResourceManagerName, "LicHelper.Exception.LicHelperNotInitialized"));
				}
				if (!_isLicEntitiesOperationsInitialized) {
					InitializeLicEntitiesOperations();
					_isLicEntitiesOperationsInitialized = true;
				}
				return _licEntitiesOperations;
			}
		}

		#endregion

	}

}
