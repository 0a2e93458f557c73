/*
 * Schema definition for SysSSPCustomerSchema records. It sets only the schema's UId, name and
 * parent and adds no columns beyond those the base provides. Entities are created as plain Entity
 * objects bound to this schema rather than as a typed subclass.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSSPCustomerSchemaSchema

	/// <summary>
	/// Schema of the portal customer schemas (SysSSPCustomerSchema table).
	/// </summary>
	public class SysSSPCustomerSchemaSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSSPCustomerSchemaSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSSPCustomerSchemaSchema(SysSSPCustomerSchemaSchema source)
			: base(source) {
		}

		public SysSSPCustomerSchemaSchema(SysSSPCustomerSchemaSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("85ED8ED0-F906-49DB-ABAC-2310DD47DA67");
			Name = "SysSSPCustomerSchema";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Setting Schema to this instance ties the generic entity's columns to this
			// definition.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysSSPCustomerSchemaSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSSPCustomerSchemaSchema(this, true);
		}

		#endregion

	}

	#endregion

}
