/*
 * Reads the organization structure tables (units, user-in-role links, granted rights,
 * functional-to-org role links) into DTO lists and replaces each changed user's rows in
 * SysAdminUnitInRole. UpdateUserRoles groups users into batches; each batch runs in its own
 * transaction that first deletes all rows of its users and then inserts their new rows in chunks.
 * The Source and SourceAdminUnitId column names are shared by the insert and select paths, so rows
 * written here are read back in the same shape by GetSysAdminUnitInRolesGroupedByUserId.
 */
namespace DorraVex.Core.OrgStructure
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.OrgStructure.Dtos;

	/// <summary>
	/// Предоставляет методы для работы с данными для спискового представления орг-структуры.
	/// </summary>
	internal class OrgStructureDbProvider : IOrgStructureProvider
	{

		/// <summary>
		/// Возвращает максимальное количество строк для массовой вставки связей структурных ролей с 
		/// пользователями. 
		/// </summary>
		internal static int InsertAdminUnitRolesMaxBulkSize { get; } = 100;

		/// <summary>
		/// Идентификатор записи корневой организационной роли "Все сотрудники".
		/// </summary>
		private static Guid AllEmployeesRootRoleId { get; }
			= new Guid("A29A3BA5-4B0D-DE11-9A51-005056C00008");

		/// <summary>
		/// Идентификатор записи корневой организационной роли "Все пользователи из портала".
		/// </summary>
		private static Guid AllPortalUsersRootRoleId { get; }
			= new Guid("720B771C-E7A7-4F31-9CFB-52CD21C3739F");

		///<inheritdoc/>
		public OrgStructureDbProvider(UserConnection userConnection)
		{
			// A null connection fails here, so every query below can use UserConnection without
			// checking it.
			ValidateUtilities.EnsureDependencyNotNull(userConnection, nameof(userConnection));
			UserConnection = userConnection;
		}

		private UserConnection UserConnection { get; }

		/// <summary>
		/// Removes every role row of the user, whatever its Source, so the new set fully replaces
		/// the old one rather than merging with it.
		/// </summary>
		private void DeleteRolesByUserId(Guid userId)
		{
			new Delete(UserConnection)
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitId").IsEqual(Column.Parameter(userId))
				.Execute();
		}

		/// <summary>
		/// Checked before a row is added, so an Insert holds at most
		/// InsertAdminUnitRolesMaxBulkSize rows when it runs.
		/// </summary>
		private bool IsRowsExceedInInsertRolesToUser(Insert insert)
		{
			return insert.ColumnValuesCollection.Count >= InsertAdminUnitRolesMaxBulkSize;
		}

		/// <summary>
		/// Writes all rows of all given users through a single Insert that is executed and
		/// recreated each time it reaches the size limit. For example, 250 rows run as 100, 100 and
		/// 50.
		/// </summary>
		private void BulkInsertUserRoles(Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>> usersRoles)
		{
			// An empty dictionary returns at once without building an Insert.
			if (usersRoles.Count <= 0) {
				return;
			}
			var insert = new Insert(UserConnection).Into("SysAdminUnitInRole");
			usersRoles.ForEach(userRoles => {
				userRoles.Value.ForEach(role => {
					if (IsRowsExceedInInsertRolesToUser(insert)) {
						insert.Execute();
						insert = new Insert(UserConnection).Into("SysAdminUnitInRole");
					}
					insert.Values()
					.Set("SysAdminUnitId", Column.Parameter(userRoles.Key))
					.Set("SysAdminUnitRoleId", Column.Parameter(role.UserRole.Id))
					.Set(_sourceColumnName, Column.Parameter(role.Source))
					.Set(_sourceAdminUnitIdColumnName, Column.Parameter(
							role.SourceAdminUnitId,
							new GuidDataValueType(UserConnection.DataValueTypeManager)
						)
					);
				});
			});
			// Flushes what is left after the loop, such as the last 50 of 250 rows. With exactly
			// 200 rows the second 100 are still pending here, because flushing only happens before
			// a row is added.
			if (insert.ColumnValuesCollection.Count != 0) {
				insert.Execute();
			}
		}

		/// <summary>
		/// Deletes for every user in the batch come before any insert, and all of it runs between
		/// StartTransaction and CommitTransaction. On any exception the transaction is rolled back
		/// and the exception is rethrown.
		/// </summary>
		private void DeleteAndInsertNewUsersRolesInTransaction(
			Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>> usersRolesToInsert)
		{
			using (DBExecutor transaction = UserConnection.CreateDbExecutor()) {
				transaction.StartTransaction();
				try {
					usersRolesToInsert.ForEach(userRoles => {
						DeleteRolesByUserId(userRoles.Key);
					});
					BulkInsertUserRoles(usersRolesToInsert);
					transaction.CommitTransaction();
				} catch {
					transaction.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// A null value yields MemberOfUserRoles. A value that does not parse makes TryParse
		/// overwrite source with the enum's zero value, and a numeric string is accepted even if no
		/// member has that value.
		/// </summary>
		private AdminUnitRoleSources ParseSource(object sourceValue)
		{
			var source = AdminUnitRoleSources.MemberOfUserRoles;
			if (sourceValue != null) {
				Enum.TryParse(sourceValue.ToString(), out source);
			}
			return source;
		}

		/// <summary>
		/// A null column becomes a null Guid?, so rows without a source unit keep SourceAdminUnitId
		/// empty.
		/// </summary>
		private Guid? ParseSourceAdminUnitId(object value)
		{
			return value == null ? (Guid?)null : value.ValueAsType<Guid>();
		}

		///<inheritdoc/>
		public IEnumerable<SysAdminUnitDto> GetSysAdminUnits()
		{
			var sysAdminUnits = new List<SysAdminUnitDto>();
			// The two root roles are left out of the result, so callers never see them as units.
			var exludeRootRoleIds = new List<Guid> { AllEmployeesRootRoleId, AllPortalUsersRootRoleId };
			var select = new Select(UserConnection)
				.Column("Id")
				.Column("Name")
				.Column("SysAdminUnitTypeValue")
				.Column("ParentRoleId")
				.Column("ConnectionType")
				.From("SysAdminUnit")
				.Where("Id").Not().In(Column.Parameters(exludeRootRoleIds)) as Select;
			select.ExecuteReader(dataReader => {
				int sysAdminUnitTypeValue = dataReader.GetColumnValue<int>("SysAdminUnitTypeValue");
				int connectionTypeValue = dataReader.GetColumnValue<int>("ConnectionType");
				// TryParse on an int string accepts any number, so an undefined database value
				// still becomes an enum value rather than failing the row.
				Enum.TryParse(connectionTypeValue.ToString(), out UserType connectionType);
				Enum.TryParse(sysAdminUnitTypeValue.ToString(), out SysAdminUnitType sysAdminUnitType);
				sysAdminUnits.Add(new SysAdminUnitDto {
					Id = dataReader.GetColumnValue<Guid>("Id"),
					Name = dataReader.GetColumnValue<string>("Name"),
					SysAdminUnitType = sysAdminUnitType,
					ParentRoleId = dataReader.GetColumnValue<Guid>("ParentRoleId"),
					ConnectionType = connectionType
				});
			});
			return sysAdminUnits;
		}

		///<inheritdoc/>
		public IEnumerable<SysUserInRoleDto> GetSysUserInRoles()
		{
			var sysUserInRoles = new List<SysUserInRoleDto>();
			var select = new Select(UserConnection)
				.Column("SysUserId").Column("SysRoleId")
				.From("SysUserInRole");
			select.ExecuteReader(dataReader => {
				sysUserInRoles.Add(new SysUserInRoleDto {
					SysRoleId = dataReader.GetColumnValue<Guid>("SysRoleId"),
					SysUserId = dataReader.GetColumnValue<Guid>("SysUserId")
				});
			});
			return sysUserInRoles;
		}

		///<inheritdoc/>
		public IEnumerable<SysAdminUnitGrantedRightDto> GetSysAdminUnitGrantedRights()
		{
			var sysAdminUnitGrantedRights = new List<SysAdminUnitGrantedRightDto>();
			var select = new Select(UserConnection)
				.Column("GranteeSysAdminUnitId").Column("GrantorSysAdminUnitId")
				.From("SysAdminUnitGrantedRight");
			select.ExecuteReader(dataReader => {
				sysAdminUnitGrantedRights.Add(new SysAdminUnitGrantedRightDto {
					GranteeSysAdminUnitId = dataReader.GetColumnValue<Guid>("GranteeSysAdminUnitId"),
					GrantorSysAdminUnitId = dataReader.GetColumnValue<Guid>("GrantorSysAdminUnitId")
				});
			});
			return sysAdminUnitGrantedRights;
		}

		///<inheritdoc/>
		public IEnumerable<SysFuncRoleInOrgRoleDto> GetSysFuncRoleInOrgRoles()
		{
			var sysFuncRoleInOrgRoles = new List<SysFuncRoleInOrgRoleDto>();
			var select = new Select(UserConnection)
				.Column("OrgRoleId").Column("FuncRoleId")
				.From("SysFuncRoleInOrgRole");
			select.ExecuteReader(dataReader => {
				sysFuncRoleInOrgRoles.Add(new SysFuncRoleInOrgRoleDto {
					OrgRoleId = dataReader.GetColumnValue<Guid>("OrgRoleId"),
					FuncRoleId = dataReader.GetColumnValue<Guid>("FuncRoleId")
				});
			});
			return sysFuncRoleInOrgRoles;
		}

		///<inheritdoc/>
		public SortedList<Guid, IEnumerable<OrgStructureAdminUnitInRole>> GetSysAdminUnitInRolesGroupedByUserId()
		{
			// Keys are user unit ids kept in Guid order; each value is the set of that user's role
			// rows.
			var sysAdminUnitInRoles = new SortedList<Guid, IEnumerable<OrgStructureAdminUnitInRole>>();
			var select = new Select(UserConnection)
				.Column("SysAdminUnitId")
				.Column("SysAdminUnitRoleId")
				.Column(_sourceColumnName)
				.Column(_sourceAdminUnitIdColumnName)
				.From("SysAdminUnitInRole")
				.OrderByAsc("SysAdminUnitId") as Select;
			// Placeholder only; it is replaced on the first row, since the first id is never in
			// the list yet.
			var adminUnitRoles = new HashSet<OrgStructureAdminUnitInRole>();
			select.ExecuteReader(dataReader => {
				var sysAdminUnitId = dataReader.GetColumnValue<Guid>("SysAdminUnitId");
				var sysAdminUnitRoleId = dataReader.GetColumnValue<Guid>("SysAdminUnitRoleId");
				var source = dataReader.GetColumnValue(_sourceColumnName);
				var sysAdminUnitRoleSource = ParseSource(source);
				var sourceAdminUnitId = ParseSourceAdminUnitId(dataReader.GetColumnValue(_sourceAdminUnitIdColumnName));
				// This relies on the OrderByAsc on SysAdminUnitId: a user's rows arrive together,
				// so later rows go into the set created for the user's first row.
				if (!sysAdminUnitInRoles.ContainsKey(sysAdminUnitId)) {
					adminUnitRoles = new HashSet<OrgStructureAdminUnitInRole>();
					sysAdminUnitInRoles.Add(sysAdminUnitId, adminUnitRoles);
				}
				adminUnitRoles.Add(new OrgStructureAdminUnitInRole {
					UserRole = new OrgStructureAdminUnit(sysAdminUnitRoleId),
					Source = sysAdminUnitRoleSource,
					SourceAdminUnitId = sourceAdminUnitId
				});
			});
			return sysAdminUnitInRoles;
		}

		///<inheritdoc/>
		public void UpdateUserRoles(Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>> changedUsersRoles)
		{
			var bulkInsertUsersRoles = new Dictionary<Guid, IEnumerable<OrgStructureAdminUnitInRole>>();
			int currentBulkInsertRecordCount = 0;
			changedUsersRoles.ForEach(changedUserRoles => {
				// Flushes the current batch before a user whose role count would bring the total
				// to the limit or beyond. With users of 60 and 50 roles, 60 + 50 = 110 >= 100, so
				// the first user is written alone. A user with 150 roles joining an empty batch is
				// taken whole, and BulkInsertUserRoles splits the rows into 100 and 50. Each batch
				// commits on its own, so batches written earlier stay committed if a later one
				// throws.
				if (currentBulkInsertRecordCount + changedUserRoles.Value.Count() >= InsertAdminUnitRolesMaxBulkSize && bulkInsertUsersRoles.Count != 0) {
					DeleteAndInsertNewUsersRolesInTransaction(bulkInsertUsersRoles);
					bulkInsertUsersRoles.Clear();
					currentBulkInsertRecordCount = 0;
				}
				bulkInsertUsersRoles.Add(changedUserRoles.Key, changedUserRoles.Value);
				currentBulkInsertRecordCount += changedUserRoles.Value.Count();
			});
			// Writes the last partial batch; an empty input writes nothing.
			if (bulkInsertUsersRoles.Count > 0) {
				DeleteAndInsertNewUsersRolesInTransaction(bulkInsertUsersRoles);
			}
		}

		///<inheritdoc/>
		public bool GetUserHasOrgStructureRole(Guid userId, Guid roleId, AdminUnitRoleSources roleSources)
		{
			// Selects a constant, since only whether any row matches is needed.
			Select select = new Select(UserConnection)
				.Column(Column.Parameter(1))
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitId").IsEqual(Column.Parameter(userId))
				.And("SysAdminUnitRoleId").IsEqual(Column.Parameter(roleId)) as Select;
			// MemberOfUserRoles and AllRoleSources add no Source filter. Any other value is used
			// as a bit mask and matches rows sharing at least one bit: with mask 6 (2|4), a row
			// with Source 4 gives 4 & 6 = 4 > 0 and matches.
			switch (roleSources) {
				case AdminUnitRoleSources.MemberOfUserRoles:
				case AdminUnitRoleSources.AllRoleSources:
					break;
				default:
					select
					.And(Column.SourceColumn("SysAdminUnitInRole", "Source") & Column.Parameter((int)roleSources))
					.IsGreater(Column.Parameter(0));
					break;
			}
			bool hasRole = false;
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					// Read returns true when at least one matching row exists.
					hasRole = reader.Read();
				}
			}

			return hasRole;
		}

		///<inheritdoc/>
		public IEnumerable<Guid> GetUserOrgStructureRoleIds(Guid userId, AdminUnitRoleSources roleSources)
		{
			Select select = new Select(UserConnection)
				.Column("SysAdminUnitRoleId")
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitId").IsEqual(Column.Parameter(userId)) as Select;
			// Same Source filtering as GetUserHasOrgStructureRole; the role ids of all matching
			// rows are returned.
			switch (roleSources) {
				case AdminUnitRoleSources.MemberOfUserRoles:
				case AdminUnitRoleSources.AllRoleSources:
					break;
				default:
					select
					.And(Column.SourceColumn("SysAdminUnitInRole", "Source") & Column.Parameter((int)roleSources))
					.IsGreater(Column.Parameter(0));
					break;
			}
			var userOrgStructureRoleIds = new List<Guid>();
			select.ExecuteReader(dataReader => {
				userOrgStructureRoleIds.Add(dataReader.GetColumnValue<Guid>("SysAdminUnitRoleId"));
			});
			return userOrgStructureRoleIds;
		}

		///<inheritdoc/>
		public int GetManagerWithFunctionalParentRoleCount()
		{
			// Subquery of the ids of every functional role, used below as the allowed parent set.
			var functionalRoleIdQuery = new Select(UserConnection)
				.Column("Id")
				.From("SysAdminUnit")
				.Where("SysAdminUnitTypeValue").IsEqual(Column.Parameter(SysAdminUnitType.FunctionalRole));
			// Counts manager units whose ParentRoleId is one of those functional roles.
			var query = new Select(UserConnection)
				.Column(Func.Count("Id"))
				.From("SysAdminUnit")
				.Where("SysAdminUnitTypeValue").IsEqual(Column.Parameter(SysAdminUnitType.Manager))
				.And("ParentRoleId").In(functionalRoleIdQuery) as Select;
			return query.ExecuteScalar<int>();
		}

		/// <summary>
		/// Shared by BulkInsertUserRoles and GetSysAdminUnitInRolesGroupedByUserId so that writing
		/// and reading use the same column.
		/// </summary>
		private static readonly string _sourceColumnName = "Source";

		private static readonly string _sourceAdminUnitIdColumnName = "SourceAdminUnitId";

	}
}
