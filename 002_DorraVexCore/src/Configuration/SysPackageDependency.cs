/*
 * Represents one package dependency row, linking a package to the package it depends on and to a
 * version string. The two lookup properties cache their resolved package entities until the
 * matching Id setter clears that cache. Deleting a row rebuilds the package hierarchy through a
 * manager that is created lazily for the connection's current workspace.
 */
namespace DorraVex.Core.Configuration
{

	#region Class: SysPackageDependency

	/// <exclude/>
	public class SysPackageDependency : SysBaseEntity
	{

		#region Constructors: Public

		public SysPackageDependency(UserConnection userConnection) : base(userConnection) {
			SchemaName = "SysPackageDependency";
			// Only this constructor subscribes the handler; the copying constructor adds none of
			// its own.
			Deleted += UpdateSysPackageHierarchy;
		}

		public SysPackageDependency(SysPackageDependency source) : base(source) {
		}

		#endregion

		#region Fields: Private

		private DorraVex.Core.PackageHierarchy.IPackageHierarchyManager _packageHierarchyManager;
		private SysPackage _sysPackage;
		private SysPackage _dependOnPackage;

		#endregion

		#region Properties: Internal

		internal DorraVex.Core.PackageHierarchy.IPackageHierarchyManager PackageHierarchyManager {
			get {
				// The manager is built on first read, so a value assigned earlier through the
				// setter takes its place.
				return _packageHierarchyManager ?? (_packageHierarchyManager = CreatePackageHierarchyManager());
			}
			set {
				_packageHierarchyManager = value;
			}
		}

		#endregion

		#region Properties: Public

		/// <exclude/>
		public System.Guid SysPackageId {
			get {
				return GetTypedColumnValue<System.Guid>("SysPackageId");
			}
			set {
				SetColumnValue("SysPackageId", value);
				// Clearing the cache makes the next read of SysPackage resolve the new Id instead
				// of returning the old entity.
				_sysPackage = null;

			}
		}

		/// <exclude/>
		public SysPackage SysPackage {
			get {
				return _sysPackage ?? (_sysPackage = LookupColumnEntities.GetEntity("SysPackage") as SysPackage);
			}
		}

		/// <exclude/>
		public System.Guid DependOnPackageId {
			get {
				return GetTypedColumnValue<System.Guid>("DependOnPackageId");
			}
			set {
				SetColumnValue("DependOnPackageId", value);
				_dependOnPackage = null;

			}
		}

		/// <exclude/>
		public SysPackage DependOnPackage {
			get {
				return _dependOnPackage ?? (_dependOnPackage = LookupColumnEntities.GetEntity("DependOnPackage") as SysPackage);
			}
		}

		/// <exclude/>
		public string DependOnPackageVersion {
			get {
				return GetTypedColumnValue<string>("DependOnPackageVersion");
			}
			set {
				SetColumnValue("DependOnPackageVersion", value);
			}
		}

		#endregion

		#region Methods: Private

		private DorraVex.Core.PackageHierarchy.IPackageHierarchyManager CreatePackageHierarchyManager() {
			SysWorkspace workspace = UserConnection.Workspace;
			// This check runs on first use of the manager, which is at deletion time and not at
			// construction.
			DorraVex.Common.ValidateUtilities.CheckArgumentNull(workspace, "workspace");
			return new DorraVex.Core.PackageHierarchy.PackageHierarchyManager(UserConnection, workspace.Id);
		}

		private void UpdateSysPackageHierarchy(object sender, DorraVex.Core.Entities.EntityAfterEventArgs e) {
			// The event arguments are ignored, and the whole hierarchy is updated on each
			// deletion.
			PackageHierarchyManager.UpdatePackageHierarchy();
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPackageDependency(this);
		}

		#endregion

	}
	#endregion

}
