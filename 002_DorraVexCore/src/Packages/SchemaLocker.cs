/*
 * Does the same two-sided locking as the schema data locker, but for package schemas, tagged
 * PackageStorageObjectType.Schema. A lock is first taken through the LockerManager, and the
 * DBLockerManager's locked flag is set only when that succeeds. Unlocking releases the
 * LockerManager lock and then clears the flag. The batch and single lock flows are run by
 * base-class overloads, which receive TryLockSchemas or TryLockSchema as callbacks.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: SchemaLocker

	internal class SchemaLocker : PackageElementLocker
	{
		#region Constructors: Public

		public SchemaLocker(UserConnection userConnection, bool useAppSettings, ILockerManager lockerManager,
				IDBLockerManager dbLockerManager)
			: base(userConnection, useAppSettings, lockerManager, dbLockerManager) {
			GenerateUnlockElementsMethodNames();
		}

		/// <summary>
		/// Creates the default collaborators: SourceControlUtilities supplies the locker manager,
		/// and a WorkspaceUtilities over AppConnection acts as the DB locker manager.
		/// </summary>
		public SchemaLocker(UserConnection userConnection, bool useAppSettings)
			: this(userConnection, useAppSettings, SourceControlUtilities.CreateLockerManager(userConnection),
				  new WorkspaceUtilities(userConnection.AppConnection)) {
		}

		/// <summary>
		/// Defaults useAppSettings to true.
		/// </summary>
		public SchemaLocker(UserConnection userConnection) : this(userConnection, true) {
		}

		#endregion

		#region Methods: Private

		protected sealed override void GenerateUnlockElementsMethodNames() {
			// Takes three placeholders, {0} to {2}, for one schema; the plural name below has
			// none.
			ContinueWithUnlockElementMethodName = "DorraVex.AjaxMethods.ContinueWithUnlockSchema(\"{0}\",\"{1}\",\"{2}\")";
			ContinueWithUnlockElementsMethodName = "DorraVex.AjaxMethods.ContinueWithUnlockSchemas()";
		}

		#endregion

		#region Methods: Protected

		protected bool TryLockSchema(string packageName, string elementName, out string errorMessage) {
			return LockerManager.TryLockSchema(packageName, elementName, out errorMessage);
		}

		protected bool TryLockSchemas(IEnumerable<PackageElementInfo> packageElementsInfo, out string errorMessage) {
			return LockerManager.TryLockSchemas(packageElementsInfo, out errorMessage);
		}

		protected override bool TryLockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
				IEnumerable<Guid> elementIds, out string errorMessage) {
			errorMessage = string.Empty;
			// On a null or empty list the result is false and errorMessage stays empty. The stored
			// Schema flags change only when the batch lock returns true.
			if (!packageElementsInfo.IsNullOrEmpty() && TryLockElementsInSvnOnly(packageElementsInfo, out errorMessage)) {
				DBLockerManager.SetElementsIsLockedStatus(elementIds, true, PackageStorageObjectType.Schema);
				return true;
			}
			return false;
		}

		protected override void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
				IEnumerable<Guid> elementIds) {
			LockerManager.UnlockElements(packageElementsInfo, PackageStorageObjectType.Schema);
			// The DB flags are reset only after the LockerManager unlock call returns.
			DBLockerManager.SetElementsIsLockedStatus(elementIds, false,PackageStorageObjectType.Schema);
		}

		#endregion

		#region Methods: Internal

		internal override bool TryLockElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElementsInfo,
				out string errorMessage) {
			// Delegates to the base overload, passing TryLockSchemas as the operation that does
			// the batch lock.
			return TryLockElementsInSvnOnly(packageElementsInfo, TryLockSchemas, out errorMessage);
		}

		#endregion

		#region Methods: Protected Internal

		protected internal override bool TryLockElement(string packageName, string elementName, Guid elementId, out string errorMessage) {
			// The lambda setting the schema's DB locked status is handed to the base overload
			// together with TryLockSchema; the base decides whether and when it runs.
			return TryLockElement(packageName, elementName, elementId, () =>
				DBLockerManager.SetSchemaIsLockedStatus(elementId, true), TryLockSchema, out errorMessage);
		}

		#endregion

		#region Methods: Public

		public override bool ElementExists(string packageName, string elementName) {
			return LockerManager.ExistsSchema(packageName, elementName);
		}

		public override void UnlockElement(string packageName, string elementName, Guid elementId) {
			LockerManager.UnlockSchema(packageName, elementName);
			DBLockerManager.SetSchemaIsLockedStatus(elementId, false);
		}

		#endregion
	}

	#endregion
}
