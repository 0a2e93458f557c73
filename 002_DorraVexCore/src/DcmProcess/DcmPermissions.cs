/*
 * Works out which stages of a DcmSchema the current user may access. The user's role ids are read
 * once from SysAdminUnitInRole and cached on the instance. A stage is allowed when it has no
 * permissions at all, or when at least one of its permission ids is among the user's roles.
 */
namespace DorraVex.Core.DcmProcess
{

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#endregion

	public class DcmPermissions
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;
		/// <summary>
		/// Null until the first read of UserRoles; GetCurrentUserRoles then fills it, so later
		/// reads skip the query.
		/// </summary>
		private List<Guid> _userRoles;

		#endregion

		#region Constructors: Public

		public DcmPermissions(UserConnection userConnection)
		{
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Each DcmPermissions instance queries the database at most once for roles on successful
		/// reads.
		/// </summary>
		public List<Guid> UserRoles => _userRoles ?? GetCurrentUserRoles();


		#endregion

		#region Methods: Private

		private List<Guid> GetAvailableStagesUId(DcmSchema dcmSchema, List<Guid> userRoles)
		{
			var availableStages = new List<Guid>();
			foreach (var stage in dcmSchema.Stages) {
				var stagePermissions = stage.Permissions.GetPermissions();
				// E.g. stage permissions {A, B} with user roles {B} allow the stage, {A} with
				// roles {B} does not, and an empty permission list allows it for everyone.
				if (!stagePermissions.Any() || stagePermissions.Intersect(userRoles).Any()) {
					availableStages.Add(stage.UId);
				}
			}
			return availableStages;
		}

		private List<Guid> GetCurrentUserRoles()
		{
			_userRoles = new List<Guid>();
			// Selects every role row for the current user's id, passed as a query parameter.
			var sqlText = (Select)new Select(_userConnection)
				.From("SysAdminUnitInRole")
					.Column("SysAdminUnitRoleId")
				.Where("SysAdminUnitId").IsEqual(Column.Parameter(_userConnection.CurrentUser.Id));
			using (var dbExecutor = _userConnection.EnsureDBConnection()) {
				using (var dr = sqlText.ExecuteReader(dbExecutor)) {
					while (dr.Read()) {
						_userRoles.Add(dr.GetColumnValue<Guid>("SysAdminUnitRoleId"));
					}
				}
			}
			return _userRoles;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Получить список доступных этапов для текущего пользователя системы.
		/// </summary>
		/// <param name="dcmSchema">Объект схемы кейсовых управляемых элементов.</param>
		/// <returns>Список идентификаторов доступных этапов.</returns>
		public List<Guid> GetAllowedStagesForCurrentUser(DcmSchema dcmSchema)
		{
			return GetAvailableStagesUId(dcmSchema, UserRoles);
		}

		/// <summary>
		/// Получить список доступных этапов для текущего пользователя системы.
		/// </summary>
		/// <param name="dcmSchemaUId">Идентификатор схемы кейсовых управляемых элементов.</param>
		/// <returns>Список идентификаторов доступных этапов.</returns>
		public List<Guid> GetAllowedStagesForCurrentUser(Guid dcmSchemaUId)
		{
			// Loads the schema from metadata by UId before applying the same role check as the
			// other overload.
			var dcmSchema = _userConnection.DcmSchemaManager.GetInstanceFromMetaData(dcmSchemaUId);
			return GetAvailableStagesUId(dcmSchema, UserRoles);
		}

		#endregion

	}
}
