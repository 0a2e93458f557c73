/*
 * Schema definition for SysSchemaSource rows. After the inherited columns it adds an indexed
 * SysSchema lookup, a MediumText Name and a binary Source column, and it creates typed
 * SysSchemaSource entities that expose Source as a Stream. The lookup references SysSchemaSchema's
 * UId, so each source row belongs to one schema row. Every column stamps this schema's UId as
 * creator and last modifier.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSchemaSourceSchema

	/// <exclude/>
	public class SysSchemaSourceSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSchemaSourceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSchemaSourceSchema(SysSchemaSourceSchema source)
			: base(source) {
		}

		public SysSchemaSourceSchema(SysSchemaSourceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId is written in mixed case, unlike the others here. Guid parsing ignores
			// case, so it still equals the stamps written on the columns below.
			UId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9");
			Name = "SysSchemaSource";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateSourceColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			// Targets the same schema as the SysSchema lookups in the content and property
			// schemas, but has its own column UId.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("158c5405-42af-528d-bb71-66ccc35733f1"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9"),
				ModifiedInSchemaUId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("3bea3a6f-de9e-56c0-96e0-b5176f4c832e"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9"),
				ModifiedInSchemaUId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSourceColumn() {
			// Binary storage that SysSchemaSource reads and writes through GetStreamValue and
			// SetStreamValue.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("f3855b5a-0ba1-5cde-b7f6-aa6fd64582c3"),
				Name = "Source",
				CreatedInSchemaUId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9"),
				ModifiedInSchemaUId = new Guid("E527F0BA-2048-4f2d-A99D-C50D87B280C9"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed SysSchemaSource, whose Name and Source properties map to the
			// columns defined above.
			return new SysSchemaSource(userConnection);
		}

		public override object Clone() {
			return new SysSchemaSourceSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSchemaSourceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
