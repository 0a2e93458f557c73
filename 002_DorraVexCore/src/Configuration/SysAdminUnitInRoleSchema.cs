/*
 * Describes the SysAdminUnitInRole schema, which ties a row of the SysAdminUnit schema to a role
 * value. It holds one indexed lookup, a raw indexed Guid for the role, an Integer Source and a
 * Guid SourceAdminUnitId. The initialize overrides extend the base setup in order, and the column
 * factories are virtual so each column can be replaced alone. CreateEntity returns a typed
 * SysAdminUnitInRole record.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAdminUnitInRoleSchema

	/// <exclude/>
	public class SysAdminUnitInRoleSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysAdminUnitInRoleSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAdminUnitInRoleSchema(SysAdminUnitInRoleSchema source)
			: base(source) {
		}

		public SysAdminUnitInRoleSchema(SysAdminUnitInRoleSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4");
			Name = "SysAdminUnitInRole";
			// Same parent schema UId as SysAdminUnitGrantedRightSchema. These values overwrite
			// what the base InitializeProperties set.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// The four columns are appended after the inherited ones in this order; reordering the
		/// calls changes their positions in Columns.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateSysAdminUnitRoleIdColumn());
			Columns.Add(CreateSourceColumn());
			Columns.Add(CreateSourceAdminUnitIdColumn());
		}

		/// <summary>
		/// Lookup to the schema whose UId SysAdminUnitSchema sets for itself, resolved through the
		/// system schema manager and indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("8136afbf-ca90-5f61-89c9-7f62ab817547"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				ModifiedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A plain Guid rather than a Lookup, so no ReferenceSchemaUId or manager is set and the
		/// schema binds the value to no other record. It is indexed like SysAdminUnit.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitRoleIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("1e044c18-f5da-5970-8185-c9b0aba90834"),
				Name = "SysAdminUnitRoleId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				ModifiedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Plain Integer with no reference and no index; this definition puts no range on its
		/// values, so valid numbers are up to the code that writes rows.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSourceColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("a7c91344-bce4-5835-bee1-a87b57317b78"),
				Name = "Source",
				CreatedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				ModifiedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Also a plain unreferenced Guid, but unlike SysAdminUnitRoleId it carries no index.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSourceAdminUnitIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("604cd305-0792-57ae-9615-372e9c30c429"),
				Name = "SourceAdminUnitId",
				CreatedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				ModifiedInSchemaUId = new Guid("54BE68F8-96C2-4418-B83B-286C226C0AC4"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysAdminUnitInRole record rather than a generic Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysAdminUnitInRole(userConnection);
		}

		public override object Clone() {
			return new SysAdminUnitInRoleSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Shallow copy through the constructor overload that takes isShallowClone.
			return new SysAdminUnitInRoleSchema(this, true);
		}

		#endregion

	}

	#endregion

}
