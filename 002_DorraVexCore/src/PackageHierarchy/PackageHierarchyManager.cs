/*
 * Maintains the SysPackageHierarchy table for one workspace and finds leaf packages.
 * UpdatePackageHierarchy rebuilds the table either through a lazily resolved actualizer or through
 * a stored procedure, and GlobalAppSettings.UseNewActualizePackageHierarchy chooses between them.
 * On the actualizer path, the actualizer's actualizing and actualized events are forwarded as this
 * class's updating and updated events only while the call runs.
 */
namespace DorraVex.Core.PackageHierarchy
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.Packages;
	internal class PackageHierarchyManager : IPackageHierarchyManager
	{
		private readonly UserConnection _userConnection;
		private readonly Guid _workspaceId;

		private IPackageHierarchyActualizer _packageHierarchyActualizer;

		/// <summary>
		/// The actualizer is resolved from CoreApiContainer on first read, unless a value was
		/// assigned before.
		/// </summary>
		internal IPackageHierarchyActualizer PackageHierarchyActualizer {
			get {
				return _packageHierarchyActualizer
					?? (_packageHierarchyActualizer = CoreApiContainer.Resolve<IPackageHierarchyActualizer>());
			}
			set {
				_packageHierarchyActualizer = value;
			}
		}

		public PackageHierarchyManager(UserConnection userConnection, Guid workspaceId) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			// An empty workspace id is rejected, because it scopes both the workspace clear and
			// the stored procedure.
			ValidateUtilities.CheckArgumentEmpty(workspaceId, nameof(workspaceId));
			_userConnection = userConnection;
			_workspaceId = workspaceId;
		}

		private UserConnection UserConnection => _userConnection;

		private Guid WorkspaceId => _workspaceId;

		public event EventHandler<EventArgs> PackageHierarchyUpdating;
		protected void OnPackageHierarchyUpdating(object sender, EventArgs eventArgs) {
			// Forwards the event with this instance as sender in place of the actualizer.
			PackageHierarchyUpdating?.Invoke(this, eventArgs);
		}

		public event EventHandler<PackageHierarchyActualizedEventArgs> PackageHierarchyUpdated;
		protected void OnPackageHierarchyUpdated(object sender, PackageHierarchyActualizedEventArgs eventArgs) {
			PackageHierarchyUpdated?.Invoke(this, eventArgs);
		}

		private void SubscribeToActualizer() {
			PackageHierarchyActualizer.PackageHierarchyActualizing += OnPackageHierarchyUpdating;
			PackageHierarchyActualizer.PackageHierarchyActualized += OnPackageHierarchyUpdated;
		}

		private void UnsubscribeFromActualizer() {
			PackageHierarchyActualizer.PackageHierarchyActualizing -= OnPackageHierarchyUpdating;
			PackageHierarchyActualizer.PackageHierarchyActualized -= OnPackageHierarchyUpdated;
		}

		public void ClearPackageHierarchy() {
			new Delete(UserConnection)
				.From("SysPackageHierarchy")
				.Where("SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId))
				.Execute();
		}

		/// <summary>
		/// There is no workspace filter here, so rows where the package is either the base or the
		/// depended-on package are deleted in every workspace.
		/// </summary>
		public void ClearPackageHierarchy(Guid packageId) {
			new Delete(UserConnection)
				.From("SysPackageHierarchy")
				.Where("DependOnPackageId").IsEqual(Column.Parameter(packageId))
				.Or("BaseSysPackageId").IsEqual(Column.Parameter(packageId))
				.Execute();
		}

		public void UpdatePackageHierarchy(DBExecutor dbExecutor) {
			// On this path the dbExecutor argument is not used.
			if (GlobalAppSettings.UseNewActualizePackageHierarchy) {
				SubscribeToActualizer();
				PackageHierarchyActualizer.ActualizePackageHierarchy();
				UnsubscribeFromActualizer();
				return;
			}
			var spActualizeHierarchy = new StoredProcedure(UserConnection, "tsp_ActualizePackageHierarchy")
					.WithParameter("SysWorkspaceId", WorkspaceId) as StoredProcedure;
			spActualizeHierarchy.PackageName = _userConnection.DBEngine.SystemPackageName;
			
			// With null, the procedure runs on its own, and otherwise it runs on the given
			// executor.
			if (dbExecutor == null) {
				spActualizeHierarchy.Execute();
			} else {
				spActualizeHierarchy.Execute(dbExecutor);
			}
		}

		public void UpdatePackageHierarchy() {
			UpdatePackageHierarchy(null);
		}

		/// <summary>
		/// A package is a leaf when no package in the input lists it in DependsOn, compared by UId.
		/// For example, with A depending on B and B depending on C, only A is returned. The input
		/// is enumerated again for each element.
		/// </summary>
		public IEnumerable<Package> GetLeafPackages(IEnumerable<Package> packages) {
			return packages
				.Where(package => !packages
					.Any(pkg => pkg.DependsOn
						.Any(dependentPackage => dependentPackage.UId == package.UId)))
				.ToArray();
		}
	}
}
