/*
 * Defines the SysPrcSchemaElement entity schema, whose rows hold a UId Guid, a Name, a ProcessUId
 * Guid and an integer StartType. InitializeProperties fixes the schema identity. InitializeColumns
 * then appends the four columns after the base ones, each built by its own virtual factory method.
 * CreateEntity returns a plain Entity bound to this schema, and the clone methods go through the
 * copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPrcSchemaElementSchema

	/// <summary>
	/// Schema of the elements of process schemas and their start types (SysPrcSchemaElement table).
	/// </summary>
	public class SysPrcSchemaElementSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPrcSchemaElementSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPrcSchemaElementSchema(SysPrcSchemaElementSchema source)
			: base(source) {
		}

		public SysPrcSchemaElementSchema(SysPrcSchemaElementSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("be731fb7-87ab-479b-a188-37175a60b813");
			Name = "SysPrcSchemaElement";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Each factory is virtual, so a subclass can replace a single column definition
			// without rewriting this list of Add calls.
			Columns.Add(CreateUIdColumn());
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateProcessUIdColumn());
			Columns.Add(CreateStartTypeColumn());
		}

		protected virtual EntitySchemaColumn CreateUIdColumn() {
			// UId and ProcessUId are plain Guid columns, not lookups, so no reference schema is
			// set and nothing in this schema ties their values to another table.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("55b9b8e7-22ba-5287-85c3-e4b705ae007e"),
				Name = "UId",
				CreatedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				ModifiedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("2b491b28-e741-5bba-bcc8-c724453eddbc"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				ModifiedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateProcessUIdColumn() {
			// ProcessUId is the only one of this schema's four columns marked IsIndexed, which
			// serves queries that gather all rows sharing one ProcessUId.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("fd955de9-207a-5c03-9c6b-53f3149c92f1"),
				Name = "ProcessUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				ModifiedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStartTypeColumn() {
			// StartType is stored as a bare Integer with no lookup, so the meaning of each value
			// lies with the code that writes and reads it.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("31c3db1c-07cb-5fd2-97fb-16493363dbea"),
				Name = "StartType",
				CreatedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				ModifiedInSchemaUId = new Guid("be731fb7-87ab-479b-a188-37175a60b813"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPrcSchemaElementSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPrcSchemaElementSchema(this, true);
		}

		#endregion

	}

	#endregion

}
