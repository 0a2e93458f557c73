namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessElementDataSchema

	/// <exclude/>
	public class SysProcessElementDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessElementDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessElementDataSchema(SysProcessElementDataSchema source)
			: base(source) {
		}

		public SysProcessElementDataSchema(SysProcessElementDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0");
			Name = "SysProcessElementData";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysProcessColumn());
			Columns.Add(CreatePropertiesDataColumn());
		}

		protected virtual EntitySchemaColumn CreateSysProcessColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c44fa76b-e912-5ec8-8031-f43c073f13af"),
				Name = "SysProcess",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePropertiesDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("6bc29719-baa4-543b-9804-5b2b717d1c4e"),
				Name = "PropertiesData",
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysProcessElementData(userConnection);
		}

		public override object Clone() {
			return new SysProcessElementDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessElementDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
