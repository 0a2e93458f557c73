/*
 * Describes the SysEntitySchemaColumnRight table, which stores per-column rights: the schema and
 * column they concern, the administration unit they belong to, a right level and a position.
 * InitializeProperties sets the identity and InitializeColumns appends five columns after the
 * inherited ones, each from its own virtual factory so a subclass can replace one. No typed entity
 * class is used: CreateEntity returns a plain Entity bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntitySchemaColumnRightSchema

	/// <summary>
	/// Schema of the rights of administration units to the columns of entity schemas (SysEntitySchemaColumnRight table).
	/// </summary>
	public class SysEntitySchemaColumnRightSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysEntitySchemaColumnRightSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntitySchemaColumnRightSchema(SysEntitySchemaColumnRightSchema source)
			: base(source) {
		}

		public SysEntitySchemaColumnRightSchema(SysEntitySchemaColumnRightSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Each column's CreatedInSchemaUId and ModifiedInSchemaUId repeat this UId, so a
			// change here means changing them too.
			UId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B");
			Name = "SysEntitySchemaColumnRight";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Inherited columns first, then these five in this order.
			Columns.Add(CreateSubjectSchemaUIdColumn());
			Columns.Add(CreateSubjectColumnUIdColumn());
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateRightLevelColumn());
			Columns.Add(CreatePositionColumn());
		}

		/// <summary>
		/// Indexed Guid holding the subject schema identifier; SubjectColumnUId below is not
		/// indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSubjectSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("73359a94-5913-535d-a93d-8addcd60b062"),
				Name = "SubjectSchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				ModifiedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSubjectColumnUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("aa2e900e-2a4f-5cff-9315-196cd13cc64f"),
				Name = "SubjectColumnUId",
				CreatedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				ModifiedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Indexed lookup resolved through SystemEntitySchemaManager. Both administration unit
		/// columns of SysEntitySchemaRecordDefRightSchema use the same reference UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("80aeea42-3ba4-5dbd-83a2-8e435b6816ca"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				ModifiedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// RightLevel and Position are plain Integers, and the schema sets no range on either.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRightLevelColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("8384e1c1-1ccd-572f-afa0-df71d49c562e"),
				Name = "RightLevel",
				CreatedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				ModifiedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("d935f33c-e6a3-5481-b34b-619bbb346724"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				ModifiedInSchemaUId = new Guid("5A5B2295-3243-4658-AD19-9B9497605B4B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Plain Entity with Schema set to this instance, so values are reached by column name
		/// rather than through typed properties.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Copy constructor without the flag, giving the full clone.
		/// </summary>
		public override object Clone() {
			return new SysEntitySchemaColumnRightSchema(this);
		}

		/// <summary>
		/// Passes true so the base constructor makes the shallow form of the copy.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysEntitySchemaColumnRightSchema(this, true);
		}

		#endregion

	}

	#endregion

}
