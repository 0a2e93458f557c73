/*
 * Holds the changes and per-item errors produced by a package synchronization. When they are not
 * supplied, both collections are created empty on first access, so readers never get null.
 */
using System;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Represents result of package synchronization.
	/// </summary>
	[Serializable]
	internal class SynchronizationResult
	{
		#region Constructors: Public

		public SynchronizationResult() { }

		public SynchronizationResult(PackageStorageChangeCollection changes) {
			_changes = changes;
		}

		public SynchronizationResult(PackageStorageChangeCollection changes, IPackageStorageItemErrors errors) {
			_changes = changes;
			_errors = errors;
		}
		
		#endregion

		#region Fields: Private

		private PackageStorageChangeCollection _changes;
		private IPackageStorageItemErrors _errors;
		
		#endregion

		#region Properties: Public

		public PackageStorageChangeCollection Changes {
			get => _changes ?? (_changes = new PackageStorageChangeCollection());
			set => _changes = value;
		}

		public IPackageStorageItemErrors Errors => 
			_errors ?? (_errors = new PackageStorageItemErrors(Array.Empty<PackageStorage>()));

		/// <summary>
		/// True when there is at least one change or at least one error, so a result carrying only
		/// errors still counts as having changes.
		/// </summary>
		public bool HasChanges => Changes.Any() || Errors.Any();
		
		#endregion

		#region Methods: Public

		public bool ContainsError(Guid uid) {
			// An empty uid is reported as having no error without consulting the error collection.
			return uid.IsEmpty() ? false : Errors.Contains(uid);
		}

		#endregion
	}
}
