/*
 * Defines the SysProcessIntermediateEvent schema: an indexed Guid SysProcessElementId column and a
 * MediumText Message column on top of the inherited ones. Each column comes from its own virtual
 * factory, so a subclass can replace one. CreateEntity returns the typed
 * SysProcessIntermediateEvent, whose properties read and write these columns by the same names, so
 * renaming a column here also breaks those accessors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessIntermediateEventSchema

	/// <exclude/>
	public class SysProcessIntermediateEventSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessIntermediateEventSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessIntermediateEventSchema(SysProcessIntermediateEventSchema source)
			: base(source) {
		}

		public SysProcessIntermediateEventSchema(SysProcessIntermediateEventSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("0b8d365b-7348-4ef1-97d7-c5dbd6c86141");
			Name = "SysProcessIntermediateEvent";
			// Same parent UId as the other SysBaseEntitySchema descendants here. Guid parsing
			// ignores case, so the upper-case spelling in some files names the same parent.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysProcessElementIdColumn());
			Columns.Add(CreateMessageColumn());
		}

		/// <summary>
		/// An indexed plain Guid rather than a Lookup, so no ReferenceSchemaUId is set for it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysProcessElementIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("866584d8-de30-5af8-a275-5a517ab5e66a"),
				Name = "SysProcessElementId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("0b8d365b-7348-4ef1-97d7-c5dbd6c86141"),
				ModifiedInSchemaUId = new Guid("0b8d365b-7348-4ef1-97d7-c5dbd6c86141"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateMessageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("fbb0e032-0402-5236-9664-8df78bcbf5d3"),
				Name = "Message",
				CreatedInSchemaUId = new Guid("0b8d365b-7348-4ef1-97d7-c5dbd6c86141"),
				ModifiedInSchemaUId = new Guid("0b8d365b-7348-4ef1-97d7-c5dbd6c86141"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed entity, whose constructor sets SchemaName rather than assigning
		/// Schema, unlike the schemas here that return a bare Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysProcessIntermediateEvent(userConnection);
		}

		public override object Clone() {
			return new SysProcessIntermediateEventSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessIntermediateEventSchema(this, true);
		}

		#endregion

	}

	#endregion

}
