/*
 * Builds the SysAdminUnitGrantedRight schema, whose rows pair two administration units: a grantor
 * and a grantee. Both are lookups to the schema UId that SysAdminUnitSchema assigns to itself.
 * Properties are fixed first, then the two columns are appended after the inherited ones.
 * CreateEntity returns a plain Entity bound to this schema instead of a typed record class.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAdminUnitGrantedRightSchema

	/// <summary>
	/// Schema of the rights delegated by one administration unit to another (SysAdminUnitGrantedRight table).
	/// </summary>
	public class SysAdminUnitGrantedRightSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysAdminUnitGrantedRightSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAdminUnitGrantedRightSchema(SysAdminUnitGrantedRightSchema source)
			: base(source) {
		}

		public SysAdminUnitGrantedRightSchema(SysAdminUnitGrantedRightSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Shares its ParentSchemaUId with SysAdminUnitInRoleSchema. The base setup runs first, so
		/// these three values win over the inherited ones.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("7273D66E-49EA-43E9-92EA-20F3D542407C");
			Name = "SysAdminUnitGrantedRight";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// Grantor is added before grantee, which fixes their order in Columns after the inherited
		/// columns.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateGrantorSysAdminUnitColumn());
			Columns.Add(CreateGranteeSysAdminUnitColumn());
		}

		/// <summary>
		/// Indexed, as is the grantee column. Both reference the same schema UId through the system
		/// schema manager, so one grant row joins two records of that schema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateGrantorSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("9edfbf2e-3412-58d8-8613-405ef2edd423"),
				Name = "GrantorSysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("7273D66E-49EA-43E9-92EA-20F3D542407C"),
				ModifiedInSchemaUId = new Guid("7273D66E-49EA-43E9-92EA-20F3D542407C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Same shape as the grantor column; only UId and Name differ, and the two UIds must stay
		/// distinct.
		/// </summary>
		protected virtual EntitySchemaColumn CreateGranteeSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("93dd781e-53b8-56a5-b4fb-6222cf271f24"),
				Name = "GranteeSysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("7273D66E-49EA-43E9-92EA-20F3D542407C"),
				ModifiedInSchemaUId = new Guid("7273D66E-49EA-43E9-92EA-20F3D542407C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Builds a generic Entity and attaches this schema to it, so callers work with its columns
		/// through the generic Entity API rather than typed properties.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysAdminUnitGrantedRightSchema(this);
		}

		/// <summary>
		/// Shallow copy via the two-argument constructor, with true passed for isShallowClone.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysAdminUnitGrantedRightSchema(this, true);
		}

		#endregion

	}

	#endregion

}
