/*
 * Defines the entity schema named SysPackageSchemaDataColumn, whose records describe single
 * columns of a SysPackageSchemaData record. InitializeProperties sets its identity and parent, and
 * InitializeColumns appends six columns after the base columns, each built by its own virtual
 * factory with fixed identifiers. The SysPackageSchemaData column is a lookup whose
 * ReferenceSchemaUId equals the UId that SysPackageSchemaDataSchema assigns to itself, which links
 * the two schemas. CreateEntity returns SysPackageSchemaDataColumn objects, whose typed properties
 * read and write these same column names.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageSchemaDataColumnSchema

	/// <exclude/>
	public class SysPackageSchemaDataColumnSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPackageSchemaDataColumnSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageSchemaDataColumnSchema(SysPackageSchemaDataColumnSchema source)
			: base(source) {
		}

		public SysPackageSchemaDataColumnSchema(SysPackageSchemaDataColumnSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base call comes first so these values replace the base ones; the UId set here is
		/// repeated as CreatedInSchemaUId and ModifiedInSchemaUId in every column below.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00");
			Name = "SysPackageSchemaDataColumn";
			// Same parent as SysPackageSchema; only the letter case of the string differs, which
			// Guid parsing ignores.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// This schema does not override InitializePrimaryDisplayColumn, so it keeps whatever
		/// display column the base sets.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysPackageSchemaDataColumn());
			Columns.Add(CreatePackageSchemaColumnUIdColumn());
			Columns.Add(CreateColumnNameColumn());
			Columns.Add(CreateDataValueTypeUIdColumn());
			Columns.Add(CreateIsKeyColumn());
			Columns.Add(CreateIsForceUpdateColumn());
		}

		/// <summary>
		/// The only indexed column of this schema. The entity class loads the referenced record
		/// through LookupColumnEntities under this same name, so a rename has to be made in both
		/// places.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysPackageSchemaDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("101f8dd5-ec36-5157-8e21-999082583756"),
				Name = "SysPackageSchemaData",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				ModifiedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// PackageSchemaColumnUId and DataValueTypeUId are plain Guid columns, not lookups, so this
		/// schema ties them to no other schema.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePackageSchemaColumnUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("0048716e-6569-5830-aeea-1c3dd4a202ff"),
				Name = "PackageSchemaColumnUId",
				CreatedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				ModifiedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ColumnName is MediumText and not indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateColumnNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("1d394ef0-0c6a-5e6c-9c07-bd888f0b7bb5"),
				Name = "ColumnName",
				CreatedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				ModifiedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDataValueTypeUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("c93205f5-6989-5f00-b7dc-2f510f2709fd"),
				Name = "DataValueTypeUId",
				CreatedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				ModifiedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// IsKey and IsForceUpdate are Boolean flags, exposed by the entity class as bool
		/// properties of the same names.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsKeyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("0ca9de11-850a-511e-8c0b-2b2ae1785088"),
				Name = "IsKey",
				CreatedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				ModifiedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsForceUpdateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("c1c66c46-a700-5550-9938-3d9ea0b27ea2"),
				Name = "IsForceUpdate",
				CreatedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				ModifiedInSchemaUId = new Guid("f40856c3-7dc4-4976-b674-e7f186b14b00"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The typed entity sets its own SchemaName to the Name assigned in InitializeProperties.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackageSchemaDataColumn(userConnection);
		}

		public override object Clone() {
			// Returns the concrete type through the copy constructor.
			return new SysPackageSchemaDataColumnSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true so the base takes the shallow clone path.
			return new SysPackageSchemaDataColumnSchema(this, true);
		}

		#endregion

	}

	#endregion

}
