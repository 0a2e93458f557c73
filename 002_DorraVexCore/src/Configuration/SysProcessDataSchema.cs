/*
 * Defines the schema behind the SysProcessData entity. Its columns are a self-referencing Parent
 * lookup; lookups to the process schema, a status and an owner; a SchemaElementUId Guid; two
 * Binary columns; a ManagerName text; and an integer StorageModes. InitializeProperties sets the
 * identity, and InitializeColumns appends these nine columns in a fixed order through virtual
 * factories. CreateEntity returns the typed SysProcessData entity, whose Parent and SysSchema
 * properties resolve through the Parent and SysSchema columns declared here.
 */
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
			// The parent GUID is written in upper case while some other schemas spell it in lower
			// case; Guid parsing ignores case, so both name the same parent schema.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateParentColumn());
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateSchemaElementUIdColumn());
			Columns.Add(CreateStatusColumn());
			Columns.Add(CreateOwnerColumn());
			Columns.Add(CreatePropertiesDataColumn());
			Columns.Add(CreateManagerNameColumn());
			Columns.Add(CreateFlowVisitorColumn());
			Columns.Add(CreateStorageModesColumn());
		}

		protected virtual EntitySchemaColumn CreateParentColumn() {
			// The reference UId is this schema's own UId, so Parent links one SysProcessData row
			// to another and can chain processes into parent and child records. The column is
			// indexed, which serves lookups of child rows by parent.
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
			// SysProcessDisabledSchema's SysSchema column uses the same reference UId, so both
			// tables point at records of the same schema.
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

		protected virtual EntitySchemaColumn CreateSchemaElementUIdColumn() {
			// SchemaElementUId is a raw Guid with no reference schema, so nothing here checks that
			// it names an existing element.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("ac742ad2-2d55-4474-8e81-d51970a6a16e"),
				Name = "SchemaElementUId",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStatusColumn() {
			// Status targets the same reference schema as the Status columns of
			// SysProcessElementDataSchema and SysProcessElementLogSchema, so all three draw from
			// one set of status records. Unlike Parent and SysSchema, this column is not indexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("dc1e2217-9af0-4216-935b-ace805adc929"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("af93923e-8231-474d-86c6-43682c9876c8"),
				Name = "Status",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateOwnerColumn() {
			// Owner likewise shares its reference schema with the Owner columns of the element
			// data and element log schemas.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("cd928ecb-3a48-49fd-b175-e6b742796b9b"),
				Name = "Owner",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePropertiesDataColumn() {
			// The SysProcessData entity declares typed properties only for Parent and SysSchema,
			// so this Binary column and the ones below it have no typed accessor there.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("0e2466c4-8082-4c5f-acc5-caa3341f97da"),
				Name = "PropertiesData",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateManagerNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("724c907b-750b-465e-9d61-2eb8c89d898f"),
				Name = "ManagerName",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateFlowVisitorColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("1c6da41f-1f19-417d-9865-b9ec4f5a5bd7"),
				Name = "FlowVisitor",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStorageModesColumn() {
			// StorageModes is a plain Integer, and this schema assigns no meaning to its values.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("ae4c9308-f921-4800-87cc-b2d9fd1eded4"),
				Name = "StorageModes",
				CreatedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				ModifiedInSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returning SysProcessData rather than a plain Entity gives callers the typed
			// ParentId, Parent, SysSchemaId and SysSchema members. Parent and SysSchema are cached
			// after the first read, and that cache is cleared whenever the matching Id is set.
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
