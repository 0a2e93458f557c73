namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessDataSchema

	/// <exclude/>
	public class SysProcessDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessDataSchema(SysProcessDataSchema source)
			: base(source) {
		}

		public SysProcessDataSchema(SysProcessDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954");
			Name = "SysProcessData";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateParentColumn());
			Columns.Add(CreateSysSchemaColumn());
		}

		protected virtual EntitySchemaColumn CreateParentColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("b05ed602-d466-5ba4-a03d-de07f384efa8"),
				Name = "Parent",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("a7d8c8fb-dc9b-5ed6-bfc7-c1b4c40e4afa"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysProcessData(userConnection);
		}

		public override object Clone() {
			return new SysProcessDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
