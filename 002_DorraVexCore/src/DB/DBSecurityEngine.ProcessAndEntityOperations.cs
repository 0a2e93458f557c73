/*
 * Answers whether a schema is administered by master records or by owned records, lists a schema's
 * significant columns, checks entity licensing, passes process-grantee work to
 * ProcessSecurityEngine, and checks, grants and revokes entity operations. Checks made without an
 * admin unit run for the current user. Name-based overloads first resolve the schema to its UId.
 * Each Check method turns a false answer from its Get counterpart into a SecurityException, and
 * granting or revoking first requires the CanChangeEntityOperationGrantee operation. The file also
 * defines the event arguments that carry the outcome of adding database actions for a schema.
 */
namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Data;
	using System.Data.SqlTypes;
	using System.Linq;
	using System.Security;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;

	public abstract partial class DBSecurityEngine : IOperationRightsChecker
	{
		#region Fields: Private

		private static readonly ILog _log = LogManager.GetLogger(typeof(DBSecurityEngine));

		#endregion

		#region Fields: Private: Cached actions

		/// <summary>
		/// Per-key caches of read, edit and delete record-right query conditions;
		/// ConcurrentDictionary lets several threads read and add entries without an outer lock.
		/// </summary>
		private readonly ConcurrentDictionary<string, QueryCondition> _readRecordRightConditions = new ConcurrentDictionary<string, QueryCondition>();
		private readonly ConcurrentDictionary<string, QueryCondition> _editRecordRightConditions = new ConcurrentDictionary<string, QueryCondition>();
		private readonly ConcurrentDictionary<string, QueryCondition> _deleteRecordRightConditions = new ConcurrentDictionary<string, QueryCondition>();

		private readonly object _columnRightsCacheLockObject = new object();

		#endregion

		#region Constructors: Protected

		protected DBSecurityEngine() {}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Use admin unit master record
		/// </summary>
		public bool GetSchemaUseMasterRecordRights(string schemaName) {
			// With the double check enabled, being in the workspace list is not enough: the schema
			// must also have a master record column. The && short-circuits, so the schema is
			// looked up only for names already in the list.
			if (GlobalAppSettings.UseDoubleCheckForSchemaUseMasterRecordRights) {
				return Workspace.AdministratedByMasterRecordsSchemaNames.Contains(schemaName) && UserConnection.EntitySchemaManager.GetInstanceByName(schemaName).MasterRecordColumn != null;
			}


			// Without the double check, the workspace list alone decides.
			return Workspace.AdministratedByMasterRecordsSchemaNames.Contains(schemaName);
		}

		/// <summary>
		/// Use admin unit master record
		/// </summary>
		public bool GetSchemaUseMasterRecordRights(Guid schemaUId) {
			if (GlobalAppSettings.UseDoubleCheckForSchemaUseMasterRecordRights) {
				// Same rule as the name overload, keyed by UId; the schema is looked up by UId
				// only for UIds already in the list.
				return Workspace.AdministratedByMasterRecordsSchemaUIds.Contains(schemaUId) && UserConnection.EntitySchemaManager.GetInstanceByUId(schemaUId).MasterRecordColumn != null;
			}

			return Workspace.AdministratedByMasterRecordsSchemaUIds.Contains(schemaUId);
		}

		/// <summary>
		/// Use admin unit owned record
		/// </summary>
		public bool GetSchemaUseOwnRecordRights(string schemaName) {
			// The global force list is checked first and overrides the workspace; the Guid
			// overload below consults it as well, so the two overloads agree for the same
			// schema.
			if (GlobalAppSettings.ForceAdministratedByRecordsSchemaNames.Contains(schemaName)) {
				return true;
			}

			// Otherwise the workspace's own list decides, and a name in neither list yields false.
			return Workspace.AdministratedByRecordsSchemaNames.Contains(schemaName);
		}

		/// <summary>
		/// Use admin unit owned record
		/// </summary>
		public bool GetSchemaUseOwnRecordRights(Guid schemaUId) {
			// The workspace list is checked first, so the schema is not resolved by UId whenever
			// this list already answers true.
			if (Workspace.AdministratedByRecordsSchemaUIds.Contains(schemaUId)) {
				return true;
			}
			// The Any() guard skips the schema lookup when the force list is empty. Otherwise the
			// UId is mapped to a schema name, because the force list holds names. Example: a UId
			// that is missing from the workspace list but whose schema name is in the force list
			// returns true, as the string overload does.
			return GlobalAppSettings.ForceAdministratedByRecordsSchemaNames.Any() &&
				GlobalAppSettings.ForceAdministratedByRecordsSchemaNames.Contains(
					UserConnection.EntitySchemaManager.GetInstanceByUId(schemaUId).Name);
		}

		/// <summary>
		/// Get schema significant column collection.
		/// </summary>
		public IEnumerable<string> GetSchemaSignificantColumns(string schemaName) {
			// The table comes from the user connection and maps schema names to column-name
			// sequences.
			Dictionary<string, IEnumerable<string>> resultList = UserConnectionUtilities.GetIgnoreSelectRightsSchemaNames(UserConnection);
			// A null or empty table, or a schema with no entry, yields a new empty list rather
			// than null, so callers can enumerate the result without a null check.
			if (CollectionUtilities.IsNullOrEmpty(resultList) || !resultList.ContainsKey(schemaName )) {
				return new List<string>();
			}
			// Returns the sequence stored in the table, not a copy.
			return resultList[schemaName];
		}

		public bool GetIsLicensedEntity(string entityName)
		{
			// True only when the name is in the licensing helper's entity collection; matching
			// follows that collection's Contains.
			return UserConnection.LicHelper.LicEntities.Contains(entityName);
		}

		#region Methods: Public: Process security

		public void CheckCanChangeProcessSchemaGrantee() {
			// The grantee-change check is made for the connection's current user, not for a user
			// passed in by the caller.
			var currentUser = UserConnection.CurrentUser;
			ProcessSecurityEngine.CheckCanChangeGrantee(currentUser.Id);
		}

		/// <summary>
		/// These process methods pass their arguments straight to ProcessSecurityEngine, which
		/// holds the rules.
		/// </summary>
		public void SetProcessSchemaExecutionGrantee(Guid schemaUId, Guid adminUnitId, bool canExecute) {
			ProcessSecurityEngine.SetExecutionGrantee(schemaUId, adminUnitId, canExecute);
		}

		public void SetProcessSchemaGranteePosition(Guid schemaUId, Guid adminUnitId, int position) {
			ProcessSecurityEngine.SetGranteePosition(schemaUId, adminUnitId, position);
		}

		public void DeleteProcessSchemaExecutionGrantee(Guid schemaUId, Guid adminUnitId) {
			ProcessSecurityEngine.DeleteExecutionGrantee(schemaUId, adminUnitId);
		}

		public void CheckCanExecute(Guid schemaUId, Guid adminUnitId) {
			ProcessSecurityEngine.CheckCanExecute(schemaUId, adminUnitId);
		}

		#endregion

		#region Methods: Public: Entity security

		#region Methods: Public: Entity operation

		/// <summary>
		/// Is it possible to perform an entity operation
		/// </summary>
		public virtual bool GetCanExecuteEntityOperation(Guid entitySchemaUId, Guid sysEntityOperationId) {
			// Overloads without an admin unit evaluate the operation for _currentUserId. All four
			// Get overloads end in GetCanExecuteEntityOperationInternal.
			return GetCanExecuteEntityOperationInternal(entitySchemaUId, sysEntityOperationId, _currentUserId);
		}

		public virtual bool GetCanExecuteEntityOperation(string entitySchemaName, String entityOperationCode) {
			// The schema is resolved by name to its UId, and the operation is passed on as a code
			// rather than an operation Id.
			var entitySchema = UserConnection.EntitySchemaManager.GetInstanceByName(entitySchemaName);
			return GetCanExecuteEntityOperationInternal(entitySchema.UId, entityOperationCode, _currentUserId);
		}

		/// <summary>
		/// Is it possible to perform an entity operation by an admin unit
		/// </summary>
		public virtual bool GetCanExecuteEntityOperation(Guid entitySchemaUId, Guid sysEntityOperationId, Guid sysAdminUnitId) {
			return GetCanExecuteEntityOperationInternal(entitySchemaUId, sysEntityOperationId, sysAdminUnitId);
		}

		public virtual bool GetCanExecuteEntityOperation(string entitySchemaName, String entityOperationCode, Guid sysAdminUnitId) {
			var entitySchema = UserConnection.EntitySchemaManager.GetInstanceByName(entitySchemaName);
			return GetCanExecuteEntityOperationInternal(entitySchema.UId, entityOperationCode, sysAdminUnitId);
		}

		/// <summary>
		/// Check entity operation feature
		/// </summary>
		public virtual void CheckCanExecuteEntityOperation(Guid entitySchemaUId, Guid sysEntityOperationId) {
			// A false answer becomes a SecurityException whose localized message includes the
			// operation Id. The overload without an admin unit is used here, so this checks the
			// current user.
			if (!GetCanExecuteEntityOperation(entitySchemaUId, sysEntityOperationId)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.UnitCannotExecuteEntityOperation"), sysEntityOperationId.ToString()));
			}
		}

		public virtual void CheckCanExecuteEntityOperation(string entitySchemaName, String entityOperationCode) {
			// Same pattern, but the message shows the operation code.
			if (!GetCanExecuteEntityOperation(entitySchemaName, entityOperationCode)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.UnitCannotExecuteEntityOperation"), entityOperationCode));
			}
		}

		/// <summary>
		/// Check entity operation feature for an admin unit
		/// </summary>
		public virtual void CheckCanExecuteEntityOperation(Guid entitySchemaUId, Guid sysEntityOperationId, Guid sysAdminUnitId) {
			if (!GetCanExecuteEntityOperation(entitySchemaUId, sysEntityOperationId, sysAdminUnitId)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.UnitCannotExecuteEntityOperation"), sysEntityOperationId.ToString()));
			}
		}

		public virtual void CheckCanExecuteEntityOperation(string entitySchemaName, String entityOperationCode, Guid sysAdminUnitId) {
			if (!GetCanExecuteEntityOperation(entitySchemaName, entityOperationCode, sysAdminUnitId)) {
				throw new System.Security.SecurityException(string.Format(new LocalizableString("DorraVex.Core", "DBSecurityEngine.Exception.UnitCannotExecuteEntityOperation"), entityOperationCode));
			}
		}

		/// <summary>
		/// Sets entity operation feature and returns row id
		/// </summary>
		public virtual Guid SetEntityOperationGrantee(Guid entitySchemaUId, Guid sysEntityOperationId, Guid sysAdminUnitId) {
			// Changing grantees is itself a guarded operation, and the check runs before any read
			// or write.
			CheckCanExecuteOperation("CanChangeEntityOperationGrantee");
			// Looks for an existing grant for this exact combination of schema, operation and
			// admin unit.
			var select = new Select(UserConnection)
				.Column("Id")
				.From("SysEntityOperationGrantee")
				.Where("SysSchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
				.And("SysEntityOperationId").IsEqual(Column.Parameter(sysEntityOperationId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(sysAdminUnitId)) as Select;
			// Guid.Empty marks not found; the reader callback overwrites it when a row exists.
			var id = Guid.Empty;
			select.ExecuteReader(delegate(IDataReader dr) {
				id = DBUtilities.GetColumnValue<Guid>(dr, "Id");
			});
			// An existing grant is returned as is, so repeated calls for the same combination do
			// not add duplicate rows.
			if (!id.Equals(Guid.Empty)) {
				return id;
			}
			// A new grant gets an Id generated here, which is also the return value. Creator and
			// modifier are both the current user.
			id = Guid.NewGuid();
			new Insert(UserConnection)
				.Into("SysEntityOperationGrantee")
					.Set("Id", Column.Parameter(id))
					.Set("CreatedOn", Column.Parameter(DateTime.Now))
					.Set("CreatedById", Column.Parameter(_currentUserId))
					.Set("ModifiedOn", Column.Parameter(DateTime.Now))
					.Set("ModifiedById", Column.Parameter(_currentUserId))
					.Set("SysSchemaUId", Column.Parameter(entitySchemaUId))
					.Set("SysEntityOperationId", Column.Parameter(sysEntityOperationId))
					.Set("SysAdminUnitId", Column.Parameter(sysAdminUnitId))
					.Execute();
			return id;
		}

		/// <summary>
		/// Deletes entity operation feature for admin unit
		/// </summary>
		public virtual void DeleteEntityOperationGrantee(Guid entitySchemaUId, Guid sysEntityOperationId, Guid sysAdminUnitId) {
			// Uses the same permission check as granting. The delete matches all three keys, so
			// grants of this operation to other admin units or schemas stay in place, and a
			// missing grant simply deletes nothing.
			CheckCanExecuteOperation("CanChangeEntityOperationGrantee");
			(new Delete(UserConnection)
				.From("SysEntityOperationGrantee")
				.Where("SysSchemaUId").IsEqual(Column.Parameter(entitySchemaUId))
				.And("SysEntityOperationId").IsEqual(Column.Parameter(sysEntityOperationId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(sysAdminUnitId)) as Delete)
				.Execute();
		}

		#endregion

		#endregion

		#endregion
	}
}
namespace DorraVex.Core.DB
{
	using System;
	using System.Data;
	using System.Linq;
	using System.Runtime.Versioning;
	using global::Common.Logging;
	using DorraVex.Common;
	using DorraVex.IO;
	using DorraVex.Core.DB;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Factories;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process.Configuration;
	using DorraVex.Core.Entities.Events;
	using DorraVex.Core.Configuration;
	
	/// <summary>
	/// Carries the outcome of adding database actions for one schema: its UId and name, the result,
	/// its package and how long the step took. Properties have private setters and are set only in
	/// the constructor, so handlers receive fixed values.
	/// </summary>
	public class SchemaDBActionsAddedEventArgs : EventArgs
	{
		public Guid UId { get; private set; }
		public string Name { get; private set; }
		public SchemaDBActionsAddingResult Result { get; private set; }
		public string PackageName { get; private set; }
		public TimeSpan Duration { get; private set; }

		public SchemaDBActionsAddedEventArgs(Guid uid, string name,
			SchemaDBActionsAddingResult result, string packageName, TimeSpan duration) {
			UId = uid;
			Name = name;
			Result = result;
			PackageName = packageName;
			Duration = duration;
		}
	}
}
