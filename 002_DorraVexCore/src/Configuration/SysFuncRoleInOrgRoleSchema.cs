/*
 * Defines the SysFuncRoleInOrgRole entity schema, a link table whose two indexed lookup columns,
 * OrgRole and FuncRole, both reference the same schema, so each row pairs two records of that one
 * schema. InitializeProperties sets the schema's identity, and InitializeColumns appends the two
 * columns after the inherited ones. CreateEntity hands out plain Entity objects bound to this
 * schema, and the two clone methods rebuild the schema through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysFuncRoleInOrgRoleSchema

	/// <summary>
	/// Schema of the functional roles of organizational roles (SysFuncRoleInOrgRole table).
	/// </summary>
	public class SysFuncRoleInOrgRoleSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysFuncRoleInOrgRoleSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysFuncRoleInOrgRoleSchema(SysFuncRoleInOrgRoleSchema source)
			: base(source) {
		}

		public SysFuncRoleInOrgRoleSchema(SysFuncRoleInOrgRoleSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// These assignments come after the base call, so they replace any identity the base
			// sets; this UId is repeated as CreatedInSchemaUId and ModifiedInSchemaUId on both
			// columns below and has to stay in step with them.
			UId = new Guid("D9BF8007-9380-4EF1-AC05-A27B9B44FC63");
			Name = "SysFuncRoleInOrgRole";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// The Add order fixes the column order: inherited columns first, then OrgRole, then
			// FuncRole.
			Columns.Add(CreateOrgRoleColumn());
			Columns.Add(CreateFuncRoleColumn());
		}

		protected virtual EntitySchemaColumn CreateOrgRoleColumn() {
			// Virtual, so a subclass can replace the column; FuncRole below has the same
			// ReferenceSchemaUId, so both lookups resolve against one schema.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e1bf3878-19c8-5b9b-86c2-d4d2c19d25b1"),
				Name = "OrgRole",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("D9BF8007-9380-4EF1-AC05-A27B9B44FC63"),
				ModifiedInSchemaUId = new Guid("D9BF8007-9380-4EF1-AC05-A27B9B44FC63"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateFuncRoleColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("1afe44aa-ce9d-5cd3-a710-45457a8ab80e"),
				Name = "FuncRole",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("D9BF8007-9380-4EF1-AC05-A27B9B44FC63"),
				ModifiedInSchemaUId = new Guid("D9BF8007-9380-4EF1-AC05-A27B9B44FC63"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// No typed entity class is used; the row is a plain Entity whose Schema is this
			// instance, so its values go through the generic column accessors rather than typed
			// properties.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysFuncRoleInOrgRoleSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysFuncRoleInOrgRoleSchema(this, true);
		}

		#endregion

	}

	#endregion

}
