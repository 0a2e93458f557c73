namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysPackage

	/// <summary>
	/// Package of a workspace: the configuration elements it holds, its version and its repository.
	/// </summary>
	public class SysPackage : SysBaseEntity
	{

		#region Fields: Private

		private SysWorkspace _sysWorkspace;
		private SysRepository _sysRepository;

		#endregion

		#region Constructors: Public

		public SysPackage(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPackage";
		}

		public SysPackage(SysPackage source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the package.
		/// </summary>
		public Guid UId {
			get => GetTypedColumnValue<Guid>("UId");
			set => SetColumnValue("UId", value);
		}

		/// <summary>
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Description.
		/// </summary>
		public string Description {
			get => GetTypedColumnValue<string>("Description");
			set => SetColumnValue("Description", value);
		}

		/// <summary>
		/// Version.
		/// </summary>
		public string Version {
			get => GetTypedColumnValue<string>("Version");
			set => SetColumnValue("Version", value);
		}

		/// <summary>
		/// Maintainer.
		/// </summary>
		public string Maintainer {
			get => GetTypedColumnValue<string>("Maintainer");
			set => SetColumnValue("Maintainer", value);
		}

		/// <summary>
		/// Position among the packages.
		/// </summary>
		public int Position {
			get => GetTypedColumnValue<int>("Position");
			set => SetColumnValue("Position", value);
		}

		/// <summary>
		/// Install type.
		/// </summary>
		public int InstallType {
			get => GetTypedColumnValue<int>("InstallType");
			set => SetColumnValue("InstallType", value);
		}

		/// <summary>
		/// Identifier of the workspace.
		/// </summary>
		public Guid SysWorkspaceId {
			get => GetTypedColumnValue<Guid>("SysWorkspaceId");
			set {
				SetColumnValue("SysWorkspaceId", value);
				_sysWorkspace = null;
			}
		}

		/// <summary>
		/// Workspace.
		/// </summary>
		public SysWorkspace SysWorkspace {
			get => _sysWorkspace ?? (_sysWorkspace = LookupColumnEntities.GetEntity("SysWorkspace") as SysWorkspace);
		}

		/// <summary>
		/// Identifier of the repository.
		/// </summary>
		public Guid SysRepositoryId {
			get => GetTypedColumnValue<Guid>("SysRepositoryId");
			set {
				SetColumnValue("SysRepositoryId", value);
				_sysRepository = null;
			}
		}

		/// <summary>
		/// Repository.
		/// </summary>
		public SysRepository SysRepository {
			get => _sysRepository ?? (_sysRepository = LookupColumnEntities.GetEntity("SysRepository") as SysRepository);
		}

		/// <summary>
		/// Revision of the package in its repository.
		/// </summary>
		public int RepositoryRevisionNumber {
			get => GetTypedColumnValue<int>("RepositoryRevisionNumber");
			set => SetColumnValue("RepositoryRevisionNumber", value);
		}

		/// <summary>
		/// Whether the package is locked.
		/// </summary>
		public bool IsLocked {
			get => GetTypedColumnValue<bool>("IsLocked");
			set => SetColumnValue("IsLocked", value);
		}

		/// <summary>
		/// Whether the package was changed.
		/// </summary>
		public bool IsChanged {
			get => GetTypedColumnValue<bool>("IsChanged");
			set => SetColumnValue("IsChanged", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPackage(this);
		}

		#endregion

	}

	#endregion

}
