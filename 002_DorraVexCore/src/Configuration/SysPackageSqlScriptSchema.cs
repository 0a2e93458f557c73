/*
 * Defines the entity schema named SysPackageSqlScript, a package element schema with five columns
 * of its own: DBEngineType and InstallType integers, a NeedInstall flag, a LastError text and a
 * binary Body. Identity and columns are set in the overridden Initialize methods, each column from
 * its own virtual factory with fixed identifiers that name this schema as creator and modifier.
 * CreateEntity returns SysPackageSqlScript objects, and Clone and CloneShallow rebuild the schema
 * through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageSqlScriptSchema

	/// <exclude/>
	public class SysPackageSqlScriptSchema : SysBasePackageElementSchema
	{

		#region Constructors: Public

		public SysPackageSqlScriptSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageSqlScriptSchema(SysPackageSqlScriptSchema source)
			: base(source) {
		}

		public SysPackageSqlScriptSchema(SysPackageSqlScriptSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base call comes first so UId, Name and ParentSchemaUId set here replace the base
		/// values.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d");
			Name = "SysPackageSqlScript";
			// Same parent as SysPackageSchemaDataSchema, the other schema here derived from
			// SysBasePackageElementSchema.
			ParentSchemaUId = new Guid("BF346BE1-475D-4330-84FD-BEA156AC7783");
		}

		/// <summary>
		/// These five columns follow the base columns in the order written, with Body last; none is
		/// marked IsIndexed.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateDBEngineTypeColumn());
			Columns.Add(CreateInstallTypeColumn());
			Columns.Add(CreateNeedInstallColumn());
			Columns.Add(CreateLastErrorColumn());
			Columns.Add(CreateBodyColumn());
		}

		/// <summary>
		/// DBEngineType is a plain Integer; this definition does not restrict which values it may
		/// hold.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDBEngineTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("52cb5505-329c-5b84-9099-2ce46d1b88b2"),
				Name = "DBEngineType",
				CreatedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				ModifiedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateInstallTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("12c5f41f-5cd2-5bf8-8994-f00ab1da9540"),
				Name = "InstallType",
				CreatedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				ModifiedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNeedInstallColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("9066662c-f738-5a40-aee4-45a69e8cbbb7"),
				Name = "NeedInstall",
				CreatedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				ModifiedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLastErrorColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("29f1d94a-49b7-5762-9b3f-a7106c0e721c"),
				Name = "LastError",
				CreatedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				ModifiedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Body is a Binary column rather than a text one, the same type as Data in
		/// SysPackageSchemaDataSchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateBodyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("2043c8ad-1ff6-4d9b-b595-3d61c7f39805"),
				Name = "Body",
				CreatedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				ModifiedInSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Records of this schema are built as SysPackageSqlScript objects.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackageSqlScript(userConnection);
		}

		public override object Clone() {
			// Returns the concrete type through the copy constructor.
			return new SysPackageSqlScriptSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true so the base takes the shallow clone path.
			return new SysPackageSqlScriptSchema(this, true);
		}

		#endregion

	}

	#endregion

}
