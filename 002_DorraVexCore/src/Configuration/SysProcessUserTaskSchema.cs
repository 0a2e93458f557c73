/*
 * Describes the SysProcessUserTask table, adding two columns after the inherited ones: an indexed
 * Guid naming a user task schema and an Integer Position. Each comes from its own protected
 * virtual factory, and rows are plain Entity objects bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessUserTaskSchema

	/// <summary>
	/// Schema of the user task schemas offered to processes, in their order (SysProcessUserTask table).
	/// </summary>
	public class SysProcessUserTaskSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessUserTaskSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessUserTaskSchema(SysProcessUserTaskSchema source)
			: base(source) {
		}

		public SysProcessUserTaskSchema(SysProcessUserTaskSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("48f06023-1771-45a8-9963-ba4cbb5fb5c4");
			Name = "SysProcessUserTask";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// Base columns come first, then SysUserTaskSchemaUId before Position.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysUserTaskSchemaUIdColumn());
			Columns.Add(CreatePositionColumn());
		}

		/// <summary>
		/// A plain indexed Guid, not a Lookup, so the task schema is stored by its UId with no
		/// ReferenceSchemaUId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysUserTaskSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("d2b24249-f261-5214-8f71-27662246e1b9"),
				Name = "SysUserTaskSchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("48f06023-1771-45a8-9963-ba4cbb5fb5c4"),
				ModifiedInSchemaUId = new Guid("48f06023-1771-45a8-9963-ba4cbb5fb5c4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Position is a bare Integer. The schema sets no uniqueness or range, so ordering rows by
		/// it and handling duplicates are left to the code that reads them.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("f6957cb8-b401-57a6-8e93-b76456103c3e"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("48f06023-1771-45a8-9963-ba4cbb5fb5c4"),
				ModifiedInSchemaUId = new Guid("48f06023-1771-45a8-9963-ba4cbb5fb5c4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysProcessUserTaskSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessUserTaskSchema(this, true);
		}

		#endregion

	}

	#endregion

}
