/*
 * Reads and writes the rows of SysProcessSchemaOperationRight that allow or deny running a root
 * process schema to an administration unit. Each public method builds a query over the user
 * connection and runs it on a DB executor from EnsureDBConnection, which a using block disposes
 * afterwards. Rows of one root schema are ranked by Position. New rows go after the existing ones,
 * a stored procedure moves a row to a new position, and the rights check reads the
 * lowest-positioned row for the unit or any of its roles.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: ProcessRightsStorage

	/// <summary>
	/// Stores the rights to run the root process schemas by the administration units
	/// (SysProcessSchemaOperationRight).
	/// </summary>
	internal class ProcessRightsStorage : IProcessRightsStorage
	{

		#region Constants: Private

		/// <summary>
		/// Every query here uses this table, and the rights check also reads SysAdminUnitInRole.
		/// </summary>
		private const string TableName = "SysProcessSchemaOperationRight";

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the storage that reads and writes through the connection.
		/// </summary>
		public ProcessRightsStorage(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Runs a statement that returns no data on its own executor, which is disposed even if the
		/// statement throws.
		/// </summary>
		private void Execute(Query query) {
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				query.Execute(dbExecutor);
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public ProcessSchemaOperationRight FindSchemaOperationRight(Guid rootSchemaUId, Guid adminUnitId) {
			Select select = new Select(_userConnection)
				.Column("Id").Column("CreatedOn").Column("CreatedById").Column("ModifiedOn").Column("ModifiedById")
				.Column("Position").Column("SysAdminUnitId").Column("RootProcessSchemaUId").Column("CanExecute")
				.From(TableName)
				.Where("RootProcessSchemaUId").IsEqual(Column.Parameter(rootSchemaUId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId)) as Select;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					// Builds at most one right from the first row read and gives null when no row
					// matches the pair; the query has no ORDER BY, so if several rows match, the
					// one returned is not fixed.
					return reader.Read() ? new ProcessSchemaOperationRight(reader) : null;
				}
			}
		}

		/// <inheritdoc />
		public void AddSchemaOperationRights(Guid rootSchemaUId, Guid adminUnitId, bool canExecute,
				Guid currentContactId) {
			// The count of the schema's existing rows becomes the new row's Position; for example,
			// three rows give the new row Position 3.
			Select positions = new Select(_userConnection).Column(Func.Count("Id")).From(TableName)
				.Where("RootProcessSchemaUId").IsEqual(Column.Parameter(rootSchemaUId)) as Select;
			int position;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				position = positions.ExecuteScalar<int>(dbExecutor);
				// One timestamp is used for both CreatedOn and ModifiedOn, so a new row starts
				// with the two equal.
				DateTime now = DateTime.UtcNow;
				new Insert(_userConnection).Into(TableName)
					.Set("Id", Column.Parameter(Guid.NewGuid()))
					.Set("CreatedOn", Column.Parameter(now)).Set("CreatedById", Column.Parameter(currentContactId))
					.Set("ModifiedOn", Column.Parameter(now)).Set("ModifiedById", Column.Parameter(currentContactId))
					.Set("Position", Column.Parameter(position))
					.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
					.Set("RootProcessSchemaUId", Column.Parameter(rootSchemaUId))
					.Set("CanExecute", Column.Parameter(canExecute))
					.Execute(dbExecutor);
			}
		}

		/// <inheritdoc />
		public void UpdateSchemaOperationRights(Guid id, Guid currentContactId, bool canExecute) {
			// Finds the row by its Id and changes only CanExecute and the modification stamp, so
			// the position and grantee stay as they were.
			Execute(new Update(_userConnection, TableName)
				.Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
				.Set("ModifiedById", Column.Parameter(currentContactId))
				.Set("CanExecute", Column.Parameter(canExecute))
				.Where("Id").IsEqual(Column.Parameter(id)));
		}

		/// <inheritdoc />
		public void DeleteSchemaOperationGrantee(Guid rootSchemaUId, Guid adminUnitId) {
			// Removes every row for the pair, not just the first.
			Execute(new Delete(_userConnection).From(TableName)
				.Where("RootProcessSchemaUId").IsEqual(Column.Parameter(rootSchemaUId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId)));
		}

		/// <inheritdoc />
		public void DeleteSchemaOperationGrantees(Guid rootSchemaUId) {
			// Removes the rights of all grantees of the root schema at once.
			Execute(new Delete(_userConnection).From(TableName)
				.Where("RootProcessSchemaUId").IsEqual(Column.Parameter(rootSchemaUId)));
		}

		/// <inheritdoc />
		public void ChangeSchemaOperationRightsPosition(Guid id, int position) {
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				// The grouping column passed is RootProcessSchemaUId, the same column that
				// AddSchemaOperationRights counts by when it numbers new rows.
				new StoredProcedure(_userConnection, "tsp_SetRecordPosition")
					.WithParameter("TableName", TableName)
					.WithParameter("PrimaryColumnName", "Id")
					.WithParameter("PrimaryColumnValue", id)
					.WithParameter("GrouppingColumnNames", "RootProcessSchemaUId")
					.WithParameter("Position", position)
					.Execute(dbExecutor);
			}
		}

		/// <inheritdoc />
		public bool HasSchemaOperationRights(Guid rootSchemaUId, Guid adminUnitId) {
			// The unit itself is checked together with the roles it belongs to.
			var adminUnitIds = new List<Guid> { adminUnitId };
			Select roles = new Select(_userConnection).Column("SysAdminUnitRoleId").From("SysAdminUnitInRole")
				.Where("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId)) as Select;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				using (IDataReader reader = roles.ExecuteReader(dbExecutor)) {
					// Appends every role Id of the unit, so a right granted to a role counts for
					// the unit too.
					adminUnitIds.AddRange(reader.GetAllColumnValues<Guid>("SysAdminUnitRoleId"));
				}
				// Ascending Position makes the first matching row decide. For example, a role row
				// at Position 0 with CanExecute false outranks the unit's own row at Position 2
				// with true, and the result is false.
				Select select = new Select(_userConnection).Column("CanExecute").From(TableName)
					.Where("RootProcessSchemaUId").IsEqual(Column.Parameter(rootSchemaUId))
					.And("SysAdminUnitId").In(Column.Parameters(adminUnitIds))
					.OrderByAsc("Position") as Select;
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					// With no matching row the result is false, so running is denied unless some
					// row allows it.
					return reader.Read() && reader.GetColumnValue<bool>("CanExecute");
				}
			}
		}

		#endregion

	}

	#endregion

}
