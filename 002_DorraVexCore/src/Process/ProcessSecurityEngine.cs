/*
 * Decides and edits who may run a process schema, using rows of SysProcessSchemaOperationRight and
 * the rights storage. Every unit may run a schema while it has no rows; once any row exists, only
 * units the storage grants pass. The editing methods first check that the current user may change
 * grantees. They then find, add, update, reorder or delete rights through the storage, passing the
 * current user's contact id where the storage takes one.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Security;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: ProcessSecurityEngine

	/// <summary>
	/// Checks and changes who may run a process schema: a schema that grants no one may be run by everybody, else by
	/// the units that it grants.
	/// </summary>
	internal class ProcessSecurityEngine : IProcessSecurityEngine
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private readonly IProcessRightsStorage _rightsStorage;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the engine of the connection over the rights storage.
		/// </summary>
		public ProcessSecurityEngine(UserConnection userConnection, IProcessRightsStorage rightsStorage) {
			_userConnection = userConnection;
			_rightsStorage = rightsStorage;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Counts all rows for the schema, whatever unit they grant. A single row for any unit is
		/// enough to close the schema to the others.
		/// </summary>
		private bool GetHasGrantees(Guid schemaUId) {
			Select select = new Select(_userConnection).Column(Func.Count("Id"))
				.From("SysProcessSchemaOperationRight")
				.Where("RootProcessSchemaUId").IsEqual(Column.Parameter(schemaUId)) as Select;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				return select.ExecuteScalar<int>(dbExecutor) > 0;
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void CheckCanChangeGrantee(Guid adminUnitId) {
			_userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanChangeAdminOperationGrantee", adminUnitId);
		}

		/// <inheritdoc />
		public void CheckCanExecute(Guid schemaUId, Guid adminUnitId) {
			// With no rows, the storage is not asked and the call returns. With rows, a unit the
			// storage does not grant gets a SecurityException that names the schema.
			if (GetHasGrantees(schemaUId) && !_rightsStorage.HasSchemaOperationRights(schemaUId, adminUnitId)) {
				throw new SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.UnitCannotExecuteEntityOperation"),
					schemaUId));
			}
		}

		/// <inheritdoc />
		public void SetExecutionGrantee(Guid schemaUId, Guid adminUnitId, bool canExecute) {
			// The permission check is made for the current user, not for the unit being granted.
			CheckCanChangeGrantee(_userConnection.CurrentUser.Id);
			Guid contactId = _userConnection.CurrentUser.ContactId;
			ProcessSchemaOperationRight right = _rightsStorage.FindSchemaOperationRight(schemaUId, adminUnitId);
			// A unit already listed for the schema is updated in place rather than added a second
			// time.
			if (right == null) {
				_rightsStorage.AddSchemaOperationRights(schemaUId, adminUnitId, canExecute, contactId);
			} else {
				_rightsStorage.UpdateSchemaOperationRights(right.Id, contactId, canExecute);
			}
		}

		/// <inheritdoc />
		public void SetGranteePosition(Guid schemaUId, Guid adminUnitId, int position) {
			CheckCanChangeGrantee(_userConnection.CurrentUser.Id);
			ProcessSchemaOperationRight right = _rightsStorage.FindSchemaOperationRight(schemaUId, adminUnitId);
			// A unit with no right for the schema is left as it is; nothing is added.
			if (right != null) {
				_rightsStorage.ChangeSchemaOperationRightsPosition(right.Id, position);
			}
		}

		/// <inheritdoc />
		public void DeleteExecutionGrantee(Guid schemaUId, Guid adminUnitId) {
			CheckCanChangeGrantee(_userConnection.CurrentUser.Id);
			_rightsStorage.DeleteSchemaOperationGrantee(schemaUId, adminUnitId);
		}

		#endregion

	}

	#endregion

}
