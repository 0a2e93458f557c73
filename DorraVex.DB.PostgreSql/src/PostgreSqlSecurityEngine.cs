namespace DorraVex.DB.PostgreSql
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	#region Class: PostgreSqlSecurityEngine

	/// <summary>
	/// Security engine for PostgreSQL.
	/// </summary>
	public class PostgreSqlSecurityEngine : DBSecurityEngine
	{

		#region Methods: Private

		private Select GetUserInRoleSelect(string rightSchemaAlias, System.Guid userId,
				AdminUnitRoleSources adminUnitRoleSources) {
			var select = (Select)new Select(UserConnection)
				.Column(Column.Const(1))
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
				.And("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual(rightSchemaAlias, "SysAdminUnitId");
			if (adminUnitRoleSources != AdminUnitRoleSources.None && adminUnitRoleSources != AdminUnitRoleSources.All) {
				select.And(Column.SourceColumn("SysAdminUnitInRole", "Source") & Column.Parameter((int)adminUnitRoleSources))
					.IsGreater(Column.Parameter(0));
			}
			return select;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Gets the condition on records that the user may access when deny rights are used: of the
		/// rights rows of the record for the operation granted to the user's roles, the one with the
		/// lowest position decides.
		/// </summary>
		/// <param name="options">Options of the rights condition.</param>
		/// <returns>The condition.</returns>
		protected override QueryCondition GetRecordsByRightConditionUseDenyRecordRights(RecordsByRightOptions options) {
			var result = new QueryCondition();
			string rightSchemaName = options.RightEntitySchemaName;
			System.Guid userId = options.UserId.ValueIsNullOrEmpty() ? CurrentUserId : options.UserId;
			const string minPositionAlias = "MinRightPosition";
			var minPositionSelect = (Select)new Select(UserConnection)
				.Column(Func.Min(minPositionAlias, "Position"))
				.From(rightSchemaName).As(minPositionAlias)
				.Where().Exists(GetUserInRoleSelect(minPositionAlias, userId, options.AdminUnitRoleSources))
				.And(minPositionAlias, "RecordId").IsEqual(options.EntitySchemaSourceAlias, options.PrimaryColumnName)
				.And(minPositionAlias, "Operation").IsEqual(Column.Const((int)options.Operation));
			var rightSelect = (Select)new Select(UserConnection)
				.Column(Column.Const(null))
				.From(rightSchemaName)
				.Where(rightSchemaName, "RecordId").IsEqual(options.EntitySchemaSourceAlias, options.PrimaryColumnName)
				.And().Exists(GetUserInRoleSelect(rightSchemaName, userId, options.AdminUnitRoleSources))
				.And(rightSchemaName, "Operation").IsEqual(Column.Const((int)options.Operation))
				.And(rightSchemaName, "RightLevel").IsGreaterOrEqual(Column.Const(1))
				.And(rightSchemaName, "Position").IsEqual(minPositionSelect);
			result.Exists(rightSelect);
			return result;
		}

		#endregion

	}

	#endregion

}
