/*
 * Defines the schema for rights records that pair an administration unit with a subject schema,
 * four Boolean permissions and an integer position. InitializeProperties takes the schema's
 * identity and parent from shared constants. InitializeColumns appends seven columns after the
 * inherited ones, and each column is built by its own virtual factory so a subclass can replace a
 * single column. Clone and CloneShallow rebuild this exact type. CreateEntity returns a plain
 * Entity bound to this schema rather than a typed entity class.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysBaseSchemaOperationRightSchema

	/// <summary>
	/// Base schema of the operation rights of administration units to schemas.
	/// </summary>
	[IsVirtual]
	public class SysBaseSchemaOperationRightSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysBaseSchemaOperationRightSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysBaseSchemaOperationRightSchema(SysBaseSchemaOperationRightSchema source)
			: base(source) {
		}

		public SysBaseSchemaOperationRightSchema(SysBaseSchemaOperationRightSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Calls the base first so the identity assigned here replaces whatever the base assigns to
		/// UId, Name and ParentSchemaUId; reversing the order would let the base values win.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = Constants.SysBaseSchemaOperationRightSchemaUId;
			Name = Constants.SysBaseSchemaOperationRightSchemaName;
			ParentSchemaUId = Constants.SysBaseEntitySchemaUId;
		}

		/// <summary>
		/// Inherited columns come first, then these seven in the order listed. Every column goes
		/// through a virtual factory, so overriding one factory changes only that column.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateSubjectSchemaUIdColumn());
			Columns.Add(CreateCanReadColumn());
			Columns.Add(CreateCanAppendColumn());
			Columns.Add(CreateCanEditColumn());
			Columns.Add(CreateCanDeleteColumn());
			Columns.Add(CreatePositionColumn());
		}

		/// <summary>
		/// Lookup column pointing at the schema with UId 84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C
		/// through the system entity schema manager, and indexed. The SysAdminUnit column of
		/// SysEntityOperationGranteeSchema uses the same reference target.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("18d9d92b-9bb4-50a9-b149-d5e71ba484f6"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Stores the subject schema as a bare indexed Guid rather than a lookup, so no
		/// ReferenceSchemaUId ties it to another schema's rows.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSubjectSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("a8278e99-f858-5bf9-b1ee-31cc80e3265a"),
				Name = "SubjectSchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// CanRead, CanAppend, CanEdit and CanDelete are four separate Boolean columns with no
		/// default declared here. Every column in this schema records the same fixed UId as the
		/// schema it was created and modified in.
		/// </summary>
		protected virtual EntitySchemaColumn CreateCanReadColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("e0cc665c-bdb1-5f27-9b9e-18fbbd4c33fc"),
				Name = "CanRead",
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCanAppendColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("44bafd50-09c0-5b25-a3d0-086e37d3a507"),
				Name = "CanAppend",
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCanEditColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("3f083b3f-82b7-5cb5-9769-c7ddd4aeae0e"),
				Name = "CanEdit",
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCanDeleteColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("5cb4bc59-7b8d-5850-a61c-961f4cd66509"),
				Name = "CanDelete",
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Position is the only column here with a declared default: a constant source with value
		/// 0.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("4a1fbf80-a754-56b2-a76b-e2d2d4cb9daa"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				ModifiedInSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D"),
				CreatedInPackageId = Constants.BasePackageId,
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.Const,
					ValueSource = 0
				}
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// No typed entity class is used, so the returned Entity is generic and knows its columns
		/// only through this schema.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Both clone methods build this exact type so a copy keeps these overrides. CloneShallow
		/// passes true to the base's shallow-copy constructor.
		/// </summary>
		public override object Clone() {
			return new SysBaseSchemaOperationRightSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysBaseSchemaOperationRightSchema(this, true);
		}

		#endregion

	}

	#endregion

}
