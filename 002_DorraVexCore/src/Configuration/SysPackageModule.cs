/*
 * Wraps a stored module row holding a workspace lookup, a name and binary data, all read and
 * written through named columns of the SysPackageModule schema. The workspace entity is fetched
 * lazily and stays cached until the workspace id changes.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysPackageModule

	/// <summary>
	/// Compiled module of a workspace, stored by name.
	/// </summary>
	public class SysPackageModule : SysBaseEntity
	{

		#region Fields: Private

		private SysWorkspace _sysWorkspace;

		#endregion

		#region Constructors: Public

		public SysPackageModule(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPackageModule";
			// Unlike the other entity classes here, which set only SchemaName, this one also sets
			// EntitySchemaManagerName.
			EntitySchemaManagerName = "EntitySchemaManager";
		}

		public SysPackageModule(SysPackageModule source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the workspace.
		/// </summary>
		public Guid SysWorkspaceId {
			get => GetTypedColumnValue<Guid>("SysWorkspaceId");
			set {
				SetColumnValue("SysWorkspaceId", value);
				// Clears the cached workspace, so the next read of SysWorkspace fetches the entity
				// for the new id.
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
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Module data.
		/// </summary>
		public Stream Data {
			get => GetStreamValue("Data");
			set => SetStreamValue("Data", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPackageModule(this);
		}

		#endregion

	}

	#endregion

}
