/*
 * Describes the SysEntitySchemaRecordDefRight table, which pairs an author administration unit
 * with a grantee unit for a subject schema and stores an operation code, a right level and a
 * position. InitializeColumns appends six columns after the inherited ones, each from a virtual
 * factory, and every column records this schema's UId as where it was created and modified.
 * CreateEntity returns a plain Entity bound to this schema, so values are reached by column name.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntitySchemaRecordDefRightSchema

	/// <summary>
	/// Schema of the default record rights that the records of an author give to a grantee (SysEntitySchemaRecordDefRight table).
	/// </summary>
	public class SysEntitySchemaRecordDefRightSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysEntitySchemaRecordDefRightSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntitySchemaRecordDefRightSchema(SysEntitySchemaRecordDefRightSchema source)
			: base(source) {
		}

		public SysEntitySchemaRecordDefRightSchema(SysEntitySchemaRecordDefRightSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Must match the CreatedInSchemaUId and ModifiedInSchemaUId literals in each column
			// factory below.
			UId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008");
			Name = "SysEntitySchemaRecordDefRight";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// This sets the column order after the inherited columns: subject, author, grantee,
			// operation, right level, position.
			Columns.Add(CreateSubjectSchemaUIdColumn());
			Columns.Add(CreateAuthorSysAdminUnitColumn());
			Columns.Add(CreateGranteeSysAdminUnitColumn());
			Columns.Add(CreateOperationColumn());
			Columns.Add(CreateRightLevelColumn());
			Columns.Add(CreatePositionColumn());
		}

		/// <summary>
		/// Indexed, like both administration unit lookups; Operation, RightLevel and Position are
		/// not indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSubjectSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("74a74074-1ca8-5246-a84e-055682561e95"),
				Name = "SubjectSchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				ModifiedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup resolved through SystemEntitySchemaManager. Its reference UId equals the grantee
		/// column's, so both columns point at the same schema and only their names tell the two
		/// roles apart.
		/// </summary>
		protected virtual EntitySchemaColumn CreateAuthorSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e2db62a8-659a-503f-92e1-9788f12e9853"),
				Name = "AuthorSysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				ModifiedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Same referenced schema and manager as AuthorSysAdminUnit, with its own column UId and
		/// name.
		/// </summary>
		protected virtual EntitySchemaColumn CreateGranteeSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("5970d342-6a68-5325-a733-09e8a54c2b42"),
				Name = "GranteeSysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				ModifiedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Operation is a raw Integer, and nothing in this schema ties it to a list of allowed
		/// values.
		/// </summary>
		protected virtual EntitySchemaColumn CreateOperationColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("c17aac03-a78a-5514-9284-b61411261f04"),
				Name = "Operation",
				CreatedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				ModifiedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Same Integer type as RightLevel in SysEntitySchemaColumnRightSchema but with a different
		/// column UId, because each schema gives its columns their own identifiers.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRightLevelColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("2f2f06e0-96a1-51bd-aafa-88754c083483"),
				Name = "RightLevel",
				CreatedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				ModifiedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("39182792-db9a-53c1-8d0d-d361d8cfbaa1"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				ModifiedInSchemaUId = new Guid("0257EB96-DE04-438b-8AA2-7C1E3E4C7008"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Untyped Entity bound to this schema.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysEntitySchemaRecordDefRightSchema(this);
		}

		/// <summary>
		/// Shallow copy that passes true to the base constructor; Clone above makes the full one.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysEntitySchemaRecordDefRightSchema(this, true);
		}

		#endregion

	}

	#endregion

}
