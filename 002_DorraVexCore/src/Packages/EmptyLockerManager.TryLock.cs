/*
 * Lock operations of EmptyLockerManager that keep no state and call nothing. The single-item and
 * batch overloads for packages, schemas, SQL scripts, schema data and assemblies answer alike. No
 * argument is ever read, so null names and null or empty collections are accepted.
 */
using System.Collections.Generic;

namespace DorraVex.Core.Packages
{
	internal partial class EmptyLockerManager
	{
		/// <summary>
		/// Every lock succeeds with an empty message and no item has a foreign lock, since nothing
		/// is under source control.
		/// </summary>
		public bool TryLockPackage(string packageName, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockSchema(string packageName, string schemaName, out string message) {
			message = string.Empty;
			return true;
		}

		/// <summary>
		/// The collection is not enumerated, so a batch gets the same answer as each of its items
		/// would, and splitting a batch into single locks changes no result.
		/// </summary>
		public bool TryLockSchemas(IEnumerable<PackageElementInfo> packageSchemaNames, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockSqlScript(string packageName, string sqlScriptName, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockSqlScripts(IEnumerable<PackageElementInfo> packageSqlScriptNames, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockSchemaData(string packageName, string schemaDataName, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockSchemaDatas(IEnumerable<PackageElementInfo> packageSchemaDataNames, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockAssembly(string packageName, string assemblyName, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockAssemblies(IEnumerable<PackageElementInfo> packageAssemblyNames, out string message) {
			message = string.Empty;
			return true;
		}

		public bool TryLockPackageElements(IEnumerable<PackageElementInfo> packageElementsInfo, out string message) {
			message = string.Empty;
			return true;
		}

		/// <summary>
		/// elementType is ignored, so the answer is false for every kind of element.
		/// </summary>
		public bool GetIsPackageElementHasForeignLock(string packageName, string elementName,
				PackageStorageObjectType elementType) {
			return false;
		}

		public bool GetIsPackageHasForeignLock(string packageName) {
			return false;
		}
	}
}
