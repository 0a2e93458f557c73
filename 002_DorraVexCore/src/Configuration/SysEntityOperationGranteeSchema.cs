/*
 * Declares the SysEntityOperationGrantee table, whose rows link a schema UId, an entity-operation
 * lookup and an administration-unit lookup. All three appended columns are indexed, and the two
 * lookups resolve through the system entity schema manager. The identity is fixed after the base
 * initialization, and records are generic Entity objects.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntityOperationGranteeSchema

	/// <summary>
	/// Schema of the entity operations granted to administration units on a schema (SysEntityOperationGrantee table).
	/// </summary>
	public class SysEntityOperationGranteeSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysEntityOperationGranteeSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntityOperationGranteeSchema(SysEntityOperationGranteeSchema source)
			: base(source) {
		}

		public SysEntityOperationGranteeSchema(SysEntityOperationGranteeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED");
			Name = "SysEntityOperationGrantee";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// After the inherited columns, the order is schema UId, then operation, then
		/// administration unit.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSchemaUIdColumn());
			Columns.Add(CreateSysEntityOperationColumn());
			Columns.Add(CreateSysAdminUnitColumn());
		}

		/// <summary>
		/// The schema is referenced by a bare Guid rather than a lookup, as
		/// SysBaseSchemaOperationRightSchema does for SubjectSchemaUId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("5eeeb923-0935-52ae-a3e7-041c6521544f"),
				Name = "SysSchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED"),
				ModifiedInSchemaUId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup to the schema with UId A6AF1D7B-0BBA-4146-8868-C677C0FB9212, resolved through
		/// SystemEntitySchemaManager.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysEntityOperationColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("A6AF1D7B-0BBA-4146-8868-C677C0FB9212"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("24921a75-618c-5acb-b9ad-6539502a30e9"),
				Name = "SysEntityOperation",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED"),
				ModifiedInSchemaUId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Points at the same schema UId as the SysAdminUnit column of
		/// SysBaseSchemaOperationRightSchema but has its own column UId,
		/// e1bf5431-f48b-518d-a4c2-a9171a2abf03.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e1bf5431-f48b-518d-a4c2-a9171a2abf03"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED"),
				ModifiedInSchemaUId = new Guid("94E2445E-1960-43CA-A869-B1BE8B0772ED"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Callers receive a plain Entity. Clone and CloneShallow keep the
		/// SysEntityOperationGranteeSchema type.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysEntityOperationGranteeSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntityOperationGranteeSchema(this, true);
		}

		#endregion

	}

	#endregion

}
