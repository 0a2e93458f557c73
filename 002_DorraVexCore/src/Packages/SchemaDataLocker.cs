/*
 * Locks and unlocks the schema data elements of packages in two places: the LockerManager and the
 * locked status kept by the DBLockerManager, both tagged PackageStorageObjectType.SchemaData. The
 * lock paths run the LockerManager step first and write the DB status only when that step
 * succeeds. The unlock paths clear the LockerManager lock and then reset the DB flag. Shared
 * base-class routines drive the single and batch lock flows, and this class passes them the
 * schema-data-specific callbacks.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: SchemaDataLocker

	internal class SchemaDataLocker : PackageElementLocker
	{
		#region Constructors: Public

		public SchemaDataLocker(UserConnection userConnection, bool useAppSettings, ILockerManager lockerManager,
				IDBLockerManager dbLockerManager)
			: base(userConnection, useAppSettings, lockerManager, dbLockerManager) {
			// The method is sealed, so this call from the constructor always runs the body below
			// and sets both method name strings before the object is used.
			GenerateUnlockElementsMethodNames();
		}

		/// <summary>
		/// Builds the default managers from the connection: a locker manager from
		/// SourceControlUtilities, and a WorkspaceUtilities over the connection's AppConnection as
		/// the DB locker manager.
		/// </summary>
		public SchemaDataLocker(UserConnection userConnection, bool useAppSettings)
			: this(userConnection, useAppSettings, SourceControlUtilities.CreateLockerManager(userConnection),
				  new WorkspaceUtilities(userConnection.AppConnection)) {
		}

		public SchemaDataLocker(UserConnection userConnection) : this(userConnection, true) {
		}

		#endregion

		#region Methods: Private

		protected sealed override void GenerateUnlockElementsMethodNames() {
			// Format string with positional placeholders {0} to {2} for the single-element case;
			// the batch name below takes no arguments.
			ContinueWithUnlockElementMethodName = "DorraVex.AjaxMethods.ContinueWithUnlockSchemaData(\"{0}\",\"{1}\",\"{2}\")";
			ContinueWithUnlockElementsMethodName = "DorraVex.AjaxMethods.ContinueWithUnlockSchemasData()";
		}

		#endregion

		#region Methods: Protected

		protected bool TryLockSchemaData(string packageName, string elementName, out string errorMessage) {
			return LockerManager.TryLockSchemaData(packageName, elementName, out errorMessage);
		}

		protected bool TryLockSchemaDatas(IEnumerable<PackageElementInfo> packageElementsInfo, out string errorMessage) {
			return LockerManager.TryLockSchemaDatas(packageElementsInfo, out errorMessage);
		}

		protected override bool TryLockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
				IEnumerable<Guid> elementIds, out string errorMessage) {
			errorMessage = string.Empty;
			// A null or empty list returns false with errorMessage still empty. The DB status is
			// written only after the lock call succeeds, so a failed lock leaves the stored flags
			// unchanged.
			if (!packageElementsInfo.IsNullOrEmpty() && TryLockElementsInSvnOnly(packageElementsInfo, out errorMessage)) {
				DBLockerManager.SetElementsIsLockedStatus(elementIds, true,PackageStorageObjectType.SchemaData);
				return true;
			}
			return false;
		}

		protected override void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
				IEnumerable<Guid> elementIds) {
			// The LockerManager lock is released before the DB flag is cleared, the reverse of the
			// order used when locking.
			LockerManager.UnlockElements(packageElementsInfo, PackageStorageObjectType.SchemaData);
			DBLockerManager.SetElementsIsLockedStatus(elementIds, false, PackageStorageObjectType.SchemaData);
		}

		#endregion

		#region Methods: Internal

		internal override bool TryLockElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElementsInfo,
				out string errorMessage) {
			// Hands the batch lock to the base overload with TryLockSchemaDatas as its callback;
			// this path writes no DB status itself.
			return TryLockElementsInSvnOnly(packageElementsInfo, TryLockSchemaDatas, out errorMessage);
		}

		#endregion

		#region Methods: Protected Internal

		protected internal override bool TryLockElement(string packageName, string elementName, Guid elementId, out string errorMessage) {
			// Passes both the lambda that sets the DB locked flag and TryLockSchemaData to the
			// base overload, which decides when each of them runs.
			return TryLockElement(packageName, elementName, elementId, () =>
				DBLockerManager.SetSchemaDataIsLockedStatus(elementId, true), TryLockSchemaData, out errorMessage);
		}

		#endregion

		#region Methods: Public

		public override bool ElementExists(string packageName, string elementName) {
			return LockerManager.SchemaDataExists(packageName, elementName);
		}

		public override void UnlockElement(string packageName, string elementName, Guid elementId) {
			LockerManager.UnlockSchemaData(packageName, elementName);
			DBLockerManager.SetSchemaDataIsLockedStatus(elementId, false);
		}

		#endregion
	}

	#endregion

}
