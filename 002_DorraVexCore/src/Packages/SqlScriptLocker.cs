using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Locks SQL scripts in source control through LockerManager and mirrors the locked flag in the
	/// database through DBLockerManager.
	/// </summary>
	internal class SqlScriptLocker : PackageElementLocker
	{
		public SqlScriptLocker(UserConnection userConnection, bool useAppSettings, ILockerManager lockerManager,
			IDBLockerManager dbLockerManager)
			:
			base(userConnection, useAppSettings, lockerManager, dbLockerManager) {
			// The method is sealed, so no derived override can replace these names while
			// construction is still running.
			GenerateUnlockElementsMethodNames();
		}

		/// <summary>
		/// Builds the default source-control and database lock managers from the given connection.
		/// </summary>
		public SqlScriptLocker(UserConnection userConnection, bool useAppSettings)
			:
			this(userConnection, useAppSettings, SourceControlUtilities.CreateLockerManager(userConnection),
				new WorkspaceUtilities(userConnection.AppConnection)) {
		}

		/// <summary>
		/// Uses app settings by default.
		/// </summary>
		public SqlScriptLocker(UserConnection userConnection)
			:
			this(userConnection, true) {
		}

		// Generates names of methods for unlocking sql scripts
		protected sealed override void GenerateUnlockElementsMethodNames() {
			// The doubled braces leave literal {0}, {1} and {2} in the result, so this name stays
			// a three-argument format string.
			ContinueWithUnlockElementMethodName = $"DorraVex.AjaxMethods.ContinueWithUnlockSqlScript(\"{{0}}\",\"{{1}}\",\"{{2}}\")";
			ContinueWithUnlockElementsMethodName = $"DorraVex.AjaxMethods.ContinueWithUnlockSqlScripts()";
		}

		/// <summary>
		/// Attemt to lock sql script with specified name in storage.
		/// </summary>
		/// <param name="packageName">Name of the package.</param>
		/// <param name="elementName">Custom element name.</param>
		/// <param name="errorMessage">Error message.</param>
		/// <returns>"True" if element is locked, otherwise "False".</returns>
		protected bool TryLockSqlScript(string packageName, string elementName, out string errorMessage) =>
			LockerManager.TryLockSqlScript(packageName, elementName, out errorMessage);

		/// <summary>
		/// Attemt to lock sql scripts with specified name in storage.
		/// </summary>
		/// <param name="packageElementsInfo">Element informations.</param>
		/// <param name="errorMessage">Error message.</param>
		/// <returns>"True" if elements is locked, otherwise "False".</returns>
		protected bool TryLockSqlScripts(IEnumerable<PackageElementInfo> packageElementsInfo, out string errorMessage) =>
			LockerManager.TryLockSqlScripts(packageElementsInfo, out errorMessage);

		protected override bool TryLockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
			IEnumerable<Guid> elementIds, out string errorMessage) {
			// Set before the short-circuit, so a null or empty list returns false with an empty
			// message and makes no calls.
			errorMessage = string.Empty;
			if (!CollectionUtilities.IsNullOrEmpty(packageElementsInfo) &&
					TryLockElementsInSvnOnly(packageElementsInfo, out errorMessage)) {
				// The database flag is set only after the source-control lock succeeds, so a
				// failed lock leaves the database untouched.
				DBLockerManager.SetElementsIsLockedStatus(elementIds, true, PackageStorageObjectType.Script);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlocking elements.
		/// </summary>
		/// <param name="packageElementsInfo">Information about elements that need to be unlocked.</param>
		/// <param name="elementIds">Transfered ids of elements, to unlock.</param>
		protected override void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo, IEnumerable<Guid> elementIds) {
			// Source control is unlocked before the database flag is cleared. If this call throws,
			// the scripts stay marked as locked in the database.
			LockerManager.UnlockElements(packageElementsInfo, 
				PackageStorageObjectType.Script);
			DBLockerManager.SetElementsIsLockedStatus(
					elementIds, false, PackageStorageObjectType.Script);
		}

		/// <summary>
		/// Attemt to lock sql scripts with specified name in storage without storing in DB ('dirty locking').
		/// </summary>
		/// <param name="packageElementsInfo">Element information.</param>
		/// <param name="errorMessage">Error message.</param>
		/// <returns>"True" if elements are locked, otherwise "False".</returns>
		internal override bool TryLockElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElementsInfo,
			out string errorMessage) {
			// Passes the batch lock method to the base overload. No database status is written
			// here.
			return TryLockElementsInSvnOnly(packageElementsInfo, TryLockSqlScripts, out errorMessage);
		}

		/// <summary>
		/// Attemt to lock sql script with specified name, if attemt is success - return "true" and id of locked element.
		/// </summary>
		/// <param name="packageName">Name of the package.</param>
		/// <param name="elementName">Custom element name.</param>
		/// <param name="elementId">ID of the locked element.</param>
		/// <param name="errorMessage">Error message.</param>
		/// <returns>"True" if element is locked, otherwise "False".</returns>
		protected internal override bool TryLockElement(string packageName, string elementName, Guid elementId,
			out string errorMessage) {
			// The database update goes in as a delegate, so the base overload decides whether and
			// when it runs.
			return TryLockElement(packageName, elementName, elementId,
				() => DBLockerManager.SetSqlScriptIsLockedStatus(elementId, true), TryLockSqlScript, out errorMessage);
		}

		/// <summary>
		/// Determines whether a sql script exists in data store.
		/// </summary>
		/// <param name="packageName">Name of the package.</param>
		/// <param name="elementName">Custom element name.</param>
		/// <returns>True if exists, otherwise - false.</returns>
		public override bool ElementExists(string packageName, string elementName) =>
			LockerManager.SqlScriptExists(packageName, elementName);

		/// <summary>
		/// Unlocking element.
		/// </summary>
		/// <param name="packageName">Name of the package.</param>
		/// <param name="elementName">Custom element name.</param>
		/// <param name="elementId">Transfered id of element, to unlock.</param>
		public override void UnlockElement(string packageName, string elementName, Guid elementId) {
			// Same order as UnlockElements: source control first, then the database flag.
			LockerManager.UnlockSqlScript(packageName, elementName);
			DBLockerManager.SetSqlScriptIsLockedStatus(elementId, false);
		}
	}
}
