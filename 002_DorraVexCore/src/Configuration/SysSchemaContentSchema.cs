/*
 * Schema definition for SysSchemaContent records. After the inherited columns it adds a lookup to
 * SysSchema, an integer ContentType and a binary Content column, and it creates SysSchemaContent
 * entities. The SysSchema lookup references the UId that SysSchemaSchema declares for itself, so
 * each content row points to one schema row. Column factories are virtual, and each one stamps
 * this schema's UId as creator and last modifier.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSchemaContentSchema

	/// <exclude/>
	public class SysSchemaContentSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSchemaContentSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSchemaContentSchema(SysSchemaContentSchema source)
			: base(source) {
		}

		public SysSchemaContentSchema(SysSchemaContentSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c");
			Name = "SysSchemaContent";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSchemaColumn());
			// ContentType is a bare Integer with no lookup, so the schema places no limit on which
			// kinds it holds.
			Columns.Add(CreateContentTypeColumn());
			Columns.Add(CreateContentColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			// The referenced UId is SysSchemaSchema's own. IsIndexed is set here, as on the other
			// SysSchema lookups in this folder.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("49abaa56-6a65-503b-86d2-381e57e25d43"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"),
				ModifiedInSchemaUId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateContentTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("64979fd9-716d-5736-8e2d-42090216da25"),
				Name = "ContentType",
				CreatedInSchemaUId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"),
				ModifiedInSchemaUId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateContentColumn() {
			// Binary column that the SysSchemaContent entity reads and writes as a Stream.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("2f24ac3b-c828-52a9-b4bf-348049c40286"),
				Name = "Content",
				CreatedInSchemaUId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"),
				ModifiedInSchemaUId = new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysSchemaContent(userConnection);
		}

		public override object Clone() {
			return new SysSchemaContentSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSchemaContentSchema(this, true);
		}

		#endregion

	}

	#endregion

}
