/*
 * Builds the SysOneRecord schema straight on EntitySchema, with no parent schema. It defines a
 * single Guid column, Id. InitializePrimaryColumn makes that column the primary one, and
 * InitializeColumns then adds the same object to Columns. CreateEntity returns a plain Entity
 * bound to the schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysOneRecordSchema

	/// <summary>
	/// Schema of the table of one row from which queries select constants (SysOneRecord table).
	/// </summary>
	public class SysOneRecordSchema : EntitySchema
	{

		#region Constructors: Public

		public SysOneRecordSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysOneRecordSchema(SysOneRecordSchema source)
			: base(source) {
		}

		public SysOneRecordSchema(SysOneRecordSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("7B4EAEAA-79E5-48CE-8B63-912330ACC3DA");
			Name = "SysOneRecord";
			// Guid.Empty, not the parent UId the other schemas name; this schema also derives
			// straight from EntitySchema.
			ParentSchemaUId = Guid.Empty;
		}

		protected override void InitializePrimaryColumn() {
			base.InitializePrimaryColumn();
			// Replaces whatever primary column the base set with a newly built Id column.
			PrimaryColumn = CreateIdColumn();
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Relies on PrimaryColumn having been set by InitializePrimaryColumn. The same object
			// becomes both the primary column and the column this method adds.
			Columns.Add(PrimaryColumn);
		}

		protected virtual EntitySchemaColumn CreateIdColumn() {
			// Uses the plain Guid value type, not a lookup.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("c4f10f83-07f2-5894-8649-e792e3272743"),
				Name = "Id",
				CreatedInSchemaUId = new Guid("7B4EAEAA-79E5-48CE-8B63-912330ACC3DA"),
				ModifiedInSchemaUId = new Guid("7B4EAEAA-79E5-48CE-8B63-912330ACC3DA"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysOneRecordSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysOneRecordSchema(this, true);
		}

		#endregion

	}

	#endregion

}
