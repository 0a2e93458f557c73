/*
 * Builds the SysUserInRole link schema, made of two indexed lookup columns, SysUser and SysRole,
 * which are added after the inherited properties and columns. CreateEntity returns a plain Entity
 * bound to the schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysUserInRoleSchema

	/// <summary>
	/// Schema of the users put into roles (SysUserInRole table).
	/// </summary>
	public class SysUserInRoleSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysUserInRoleSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysUserInRoleSchema(SysUserInRoleSchema source)
			: base(source) {
		}

		public SysUserInRoleSchema(SysUserInRoleSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("4B27F502-C296-47CF-AF5D-3197D54E0D2A");
			Name = "SysUserInRole";
			// This is the same parent UId as the other plain schemas, written in upper case; the
			// Guid parser ignores letter case.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysUserColumn());
			// Both lookups carry the same ReferenceSchemaUId, which SysUserSession's SysUser
			// column also uses, so the user and the role are records of one referenced schema.
			// Only the column name tells the two sides apart.
			Columns.Add(CreateSysRoleColumn());
		}

		/// <summary>
		/// SysUser and SysRole are both indexed, so rows can be found from the user side or from
		/// the role side.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysUserColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("fd0db86b-8981-55ac-a37a-293bd04f4049"),
				Name = "SysUser",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("4B27F502-C296-47CF-AF5D-3197D54E0D2A"),
				ModifiedInSchemaUId = new Guid("4B27F502-C296-47CF-AF5D-3197D54E0D2A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysRoleColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("483775af-ff9c-5fc7-9d3c-5c8dd6581a92"),
				Name = "SysRole",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("4B27F502-C296-47CF-AF5D-3197D54E0D2A"),
				ModifiedInSchemaUId = new Guid("4B27F502-C296-47CF-AF5D-3197D54E0D2A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			// Clone copies through the copy constructor, while CloneShallow passes true to the
			// base constructor instead.
			return new SysUserInRoleSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysUserInRoleSchema(this, true);
		}

		#endregion

	}

	#endregion

}
