/*
 * Describes the SysLastUserPassword schema: each row pairs an indexed SysAdminUnit lookup with a
 * Password column of the HashText data value type. The SysAdminUnit lookup targets the same schema
 * as the OrgRole and FuncRole columns of SysFuncRoleInOrgRoleSchema. Rows are created as plain
 * Entity objects bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLastUserPasswordSchema

	/// <summary>
	/// Schema of the earlier passwords of users (SysLastUserPassword table).
	/// </summary>
	public class SysLastUserPasswordSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysLastUserPasswordSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLastUserPasswordSchema(SysLastUserPasswordSchema source)
			: base(source) {
		}

		public SysLastUserPasswordSchema(SysLastUserPasswordSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("c96e4557-0519-475b-91f1-87157612a911");
			Name = "SysLastUserPassword";
			// Set after the base call so these values win; the UId is repeated as
			// CreatedInSchemaUId and ModifiedInSchemaUId on both columns.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// SysAdminUnit is added before Password, after the base columns.
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreatePasswordColumn());
		}

		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("6b868f12-970a-51cf-bd9d-7e3a4e4764d2"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("c96e4557-0519-475b-91f1-87157612a911"),
				ModifiedInSchemaUId = new Guid("c96e4557-0519-475b-91f1-87157612a911"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePasswordColumn() {
			// The data value type is resolved by the name HashText from DataValueTypeManager, so
			// how the value is stored follows that registered type, not this column definition.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("HashText")) {
				UId = new Guid("10e2087c-6340-5bff-97be-7208b4f4369e"),
				Name = "Password",
				CreatedInSchemaUId = new Guid("c96e4557-0519-475b-91f1-87157612a911"),
				ModifiedInSchemaUId = new Guid("c96e4557-0519-475b-91f1-87157612a911"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Rows are plain Entity objects with this schema attached.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysLastUserPasswordSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysLastUserPasswordSchema(this, true);
		}

		#endregion

	}

	#endregion

}
