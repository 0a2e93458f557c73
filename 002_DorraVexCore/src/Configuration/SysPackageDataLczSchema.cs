/*
 * Defines the SysPackageDataLcz schema, a table of binary data for each pair of a package schema
 * data row and a culture. InitializeProperties sets the identity, and InitializeColumns then adds
 * three columns after the base ones, each built by an overridable factory method. CreateEntity
 * returns a typed SysPackageDataLcz, whose properties read the same column names. The two clone
 * methods rebuild the schema through its copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageDataLczSchema

	/// <exclude/>
	public class SysPackageDataLczSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPackageDataLczSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageDataLczSchema(SysPackageDataLczSchema source)
			: base(source) {
		}

		public SysPackageDataLczSchema(SysPackageDataLczSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d");
			Name = "SysPackageDataLcz";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// Column order follows the Add calls: the package schema data lookup, the culture lookup,
		/// then the binary payload.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysPackageSchemaDataColumn());
			Columns.Add(CreateSysCultureColumn());
			Columns.Add(CreateDataColumn());
		}

		/// <summary>
		/// This lookup points at another schema through ReferenceSchemaUId, with
		/// SystemEntitySchemaManager named as its schema manager, and it is indexed. Its
		/// CreatedInSchemaUId and ModifiedInSchemaUId repeat this schema's own UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysPackageSchemaDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("20da8000-bd65-5dba-8308-6971af272f63"),
				Name = "SysPackageSchemaData",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"),
				ModifiedInSchemaUId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Built like the package schema data column, but without IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysCultureColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("ffc193e1-04bc-472b-bdc0-3333d1df84e4"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("cdbdbb81-f0d9-5252-a81b-c96572aca8d2"),
				Name = "SysCulture",
				CreatedInSchemaUId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"),
				ModifiedInSchemaUId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The entity class reads and writes this binary column as a Stream.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("c8104a1e-138e-5230-8062-958009c96056"),
				Name = "Data",
				CreatedInSchemaUId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"),
				ModifiedInSchemaUId = new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackageDataLcz(userConnection);
		}

		public override object Clone() {
			return new SysPackageDataLczSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPackageDataLczSchema(this, true);
		}

		#endregion

	}

	#endregion

}
