namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysProcessData

	/// <summary>
	/// Stored state of a running process.
	/// </summary>
	public class SysProcessData : SysBaseEntity
	{

		#region Fields: Private

		private SysProcessData _parent;
		private SysSchema _sysSchema;

		#endregion

		#region Constructors: Public

		public SysProcessData(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysProcessData";
		}

		public SysProcessData(SysProcessData source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the parent process.
		/// </summary>
		public Guid ParentId {
			get => GetTypedColumnValue<Guid>("ParentId");
			set {
				SetColumnValue("ParentId", value);
				_parent = null;
			}
		}

		/// <summary>
		/// Parent process.
		/// </summary>
		public SysProcessData Parent {
			get => _parent ?? (_parent = LookupColumnEntities.GetEntity("Parent") as SysProcessData);
		}

		/// <summary>
		/// Identifier of the process schema.
		/// </summary>
		public Guid SysSchemaId {
			get => GetTypedColumnValue<Guid>("SysSchemaId");
			set {
				SetColumnValue("SysSchemaId", value);
				_sysSchema = null;
			}
		}

		/// <summary>
		/// Process schema.
		/// </summary>
		public SysSchema SysSchema {
			get => _sysSchema ?? (_sysSchema = LookupColumnEntities.GetEntity("SysSchema") as SysSchema);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysProcessData(this);
		}

		#endregion

	}

	#endregion

}
