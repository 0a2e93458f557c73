/*
 * Locker manager that does nothing. Every existence check returns false and every unlock method
 * returns without effect. It still exposes the LockError event. The private OnLockError wraps the
 * item name, message and optional lock holder in a SourceControlLockErrorEventArgs and raises the
 * event.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Packages
{
	internal partial class EmptyLockerManager : ILockerManager
	{
		public event EventHandler<SourceControlLockErrorEventArgs> LockError;

		private void OnLockError(string itemName, string errorMessage, string lockedByName = null) {
			// Returns early when no handler is attached, so the event delegate is never invoked
			// while null.
			if (LockError == null) {
				return;
			}
			var args = new SourceControlLockErrorEventArgs(itemName, errorMessage, lockedByName);
			LockError(this, args);
		}

		public bool ExistsPackage(string packageName) {
			return false;
		}

		public void UnlockPackage(string packageName) {}

		public bool ExistsSchema(string packageName, string schemaName) {
			return false;
		}

		public void UnlockSchema(string packageName, string schemaName) {}

		public bool SqlScriptExists(string packageName, string sqlScriptName) {
			return false;
		}

		public void UnlockSqlScript(string packageName, string sqlScriptName) {}

		public bool SchemaDataExists(string packageName, string schemaDataName) {
			return false;
		}

		public void UnlockSchemaData(string packageName, string schemaDataName) {}

		public bool AssemblyExists(string packageName, string assemblyName) {
			return false;
		}

		public void UnlockAssembly(string packageName, string assemblyName) {}
		/// <summary>
		/// The given elements are never enumerated, so any sequence, including null, is accepted.
		/// </summary>
		public void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo, PackageStorageObjectType elementsType) {}
	}
}
