namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysClientUnitSchemaDependency

	/// <summary>
	/// Dependency of a client unit schema on another schema.
	/// </summary>
	public class SysClientUnitSchemaDependency : SysBaseEntity
	{

		#region Fields: Private

		private SysSchema _sysSchema;

		#endregion

		#region Constructors: Public

		public SysClientUnitSchemaDependency(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysClientUnitSchemaDependency";
		}

		public SysClientUnitSchemaDependency(SysClientUnitSchemaDependency source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the client unit schema.
		/// </summary>
		public Guid SysSchemaId {
			get => GetTypedColumnValue<Guid>("SysSchemaId");
			set {
				SetColumnValue("SysSchemaId", value);
				_sysSchema = null;
			}
		}

		/// <summary>
		/// Client unit schema.
		/// </summary>
		public SysSchema SysSchema {
			get => _sysSchema ?? (_sysSchema = LookupColumnEntities.GetEntity("SysSchema") as SysSchema);
		}

		/// <summary>
		/// Identifier of the dependency.
		/// </summary>
		public Guid UId {
			get => GetTypedColumnValue<Guid>("UId");
			set => SetColumnValue("UId", value);
		}

		/// <summary>
		/// Name of the dependency.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Identifier of the schema the dependency was created in.
		/// </summary>
		public Guid CreatedInSchemaUId {
			get => GetTypedColumnValue<Guid>("CreatedInSchemaUId");
			set => SetColumnValue("CreatedInSchemaUId", value);
		}

		/// <summary>
		/// Identifier of the schema the dependency was changed in.
		/// </summary>
		public Guid ModifiedInSchemaUId {
			get => GetTypedColumnValue<Guid>("ModifiedInSchemaUId");
			set => SetColumnValue("ModifiedInSchemaUId", value);
		}

		/// <summary>
		/// Identifier of the schema depended on.
		/// </summary>
		public Guid SchemaUId {
			get => GetTypedColumnValue<Guid>("SchemaUId");
			set => SetColumnValue("SchemaUId", value);
		}

		/// <summary>
		/// Name of the manager of the schema depended on.
		/// </summary>
		public string ManagerName {
			get => GetTypedColumnValue<string>("ManagerName");
			set => SetColumnValue("ManagerName", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysClientUnitSchemaDependency(this);
		}

		#endregion

	}

	#endregion

}
