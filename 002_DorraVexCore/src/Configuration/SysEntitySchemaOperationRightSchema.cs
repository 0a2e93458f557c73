namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntitySchemaOperationRightSchema

	/// <summary>
	/// Schema of the operation rights of administration units to entity schemas (SysEntitySchemaOperationRight table).
	/// </summary>
	public class SysEntitySchemaOperationRightSchema : SysBaseSchemaOperationRightSchema
	{

		#region Constructors: Public

		public SysEntitySchemaOperationRightSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntitySchemaOperationRightSchema(SysEntitySchemaOperationRightSchema source)
			: base(source) {
		}

		public SysEntitySchemaOperationRightSchema(SysEntitySchemaOperationRightSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("F028C2C5-FACC-4109-8CFA-75B2B6620527");
			Name = "SysEntitySchemaOperationRight";
			ParentSchemaUId = new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysEntitySchemaOperationRightSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntitySchemaOperationRightSchema(this, true);
		}

		#endregion

	}

	#endregion

}
