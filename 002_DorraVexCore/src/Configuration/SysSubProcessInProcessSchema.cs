/*
 * Builds the SysSubProcessInProcess schema from four plain Guid columns rather than lookups, so
 * the process UIds it stores are not checked against any referenced schema. Setup runs in the
 * usual order: inherited properties and columns first, then this schema's identity and its own
 * columns from overridable factory methods. CreateEntity and the clone methods then serve rows and
 * copies.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSubProcessInProcessSchema

	/// <summary>
	/// Schema of the sub-processes that processes call (SysSubProcessInProcess table).
	/// </summary>
	public class SysSubProcessInProcessSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSubProcessInProcessSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSubProcessInProcessSchema(SysSubProcessInProcessSchema source)
			: base(source) {
		}

		public SysSubProcessInProcessSchema(SysSubProcessInProcessSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4");
			Name = "SysSubProcessInProcess";
			// This is the same parent schema UId used by the other plain schemas here, written in
			// lower case; Guid comparison does not depend on letter case.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// ProcessUId and SubProcessUId are the indexed pair, so searches in either direction
			// hit an index: which sub-processes a process uses, or which processes use a
			// sub-process. ParentProcessUId and ParentSubProcessUId are not indexed.
			Columns.Add(CreateProcessUIdColumn());
			Columns.Add(CreateParentProcessUIdColumn());
			Columns.Add(CreateSubProcessUIdColumn());
			Columns.Add(CreateParentSubProcessUIdColumn());
		}

		protected virtual EntitySchemaColumn CreateProcessUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("3b8789e3-c6d3-5a97-8b2c-f2e8e986785a"),
				Name = "ProcessUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				ModifiedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateParentProcessUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("3c43ee94-ad7c-5218-bbbd-b338a2b9fc4a"),
				Name = "ParentProcessUId",
				CreatedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				ModifiedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSubProcessUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("b8d67507-428b-57e6-8ff3-bd3930e4ad8a"),
				Name = "SubProcessUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				ModifiedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateParentSubProcessUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("6ba015c1-e951-566c-85eb-8100b66a120f"),
				Name = "ParentSubProcessUId",
				CreatedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				ModifiedInSchemaUId = new Guid("40bba32d-291c-41a1-8445-64f60f26b2d4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			// Clone makes a full copy through the copy constructor, while CloneShallow below
			// passes isShallowClone as true and leaves the choice of what to share to the base
			// constructor.
			return new SysSubProcessInProcessSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSubProcessInProcessSchema(this, true);
		}

		#endregion

	}

	#endregion

}
