/*
 * Schema definition for SysSchemaProperty rows. After the inherited columns it adds an indexed
 * lookup to SysSchema, a MediumText Name and a MaxSizeText Value, and it produces
 * SysSchemaProperty entities. The lookup references SysSchemaSchema's own UId through the system
 * schema manager. Every column names this schema as creator and last modifier and belongs to the
 * base package.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSchemaPropertySchema

	/// <exclude/>
	public class SysSchemaPropertySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSchemaPropertySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSchemaPropertySchema(SysSchemaPropertySchema source)
			: base(source) {
		}

		public SysSchemaPropertySchema(SysSchemaPropertySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId matches the CreatedInSchemaUId and ModifiedInSchemaUId written on each
			// column below.
			UId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde");
			Name = "SysSchemaProperty";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// The order of these calls fixes the order of the three columns after the inherited
			// ones.
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateValueColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("7529d5b5-a81d-5164-8b95-4631ba8bb634"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde"),
				ModifiedInSchemaUId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("dd521226-a712-5988-a783-2252dd165ad7"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde"),
				ModifiedInSchemaUId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateValueColumn() {
			// Value is declared as MaxSizeText, a different text type from the MediumText used for
			// Name.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("480147bd-8375-55d0-a9e3-162fc51b7325"),
				Name = "Value",
				CreatedInSchemaUId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde"),
				ModifiedInSchemaUId = new Guid("477e2c73-d48b-4a5d-9a46-d1ee851f1bde"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed SysSchemaProperty, whose SysSchema property reads the lookup
			// column named SysSchema defined here.
			return new SysSchemaProperty(userConnection);
		}

		public override object Clone() {
			return new SysSchemaPropertySchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSchemaPropertySchema(this, true);
		}

		#endregion

	}

	#endregion

}
