namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	#region Class: SysBasePackageElementSchema
	[IsVirtual]
	public class SysBasePackageElementSchema : SysBasePackageDescriptorSchema
	{

		#region Constructors: Public

		public SysBasePackageElementSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysBasePackageElementSchema(SysBasePackageElementSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		public SysBasePackageElementSchema(SysBasePackageElementSchema source)
			: base(source) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base runs first so that the identity assigned below replaces the values
			// inherited from the parent.
			base.InitializeProperties();
			UId = new Guid("bf346be1-475d-4330-84fd-bea156ac7783");
			Name = "SysBasePackageElement";
			ParentSchemaUId = new Guid("a44c4103-0bee-438a-bfb4-04c1d7228e83");
			CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
		}

		protected override void InitializeColumns()
		{
			// Parent columns come first, then IsLocked and IsChanged.
			base.InitializeColumns();
			Columns.Add(CreateIsLockedColumn());
			Columns.Add(CreateIsChangedColumn());
		}

		/// <summary>
		/// CreatedInSchemaUId and ModifiedInSchemaUId repeat the schema UId set in
		/// InitializeProperties, so change them together. The default is the constant string
		/// "False", read as a Boolean.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsLockedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("8acd1b9c-b41c-476a-9a09-b2ba6d6812af"),
				Name = "IsLocked",
				IsValueCloneable = false,
				CreatedInSchemaUId = new Guid("bf346be1-475d-4330-84fd-bea156ac7783"),
				ModifiedInSchemaUId = new Guid("bf346be1-475d-4330-84fd-bea156ac7783"),
				CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6"),
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.Const,
					ValueSource = "False"
				}
			};
		}

		protected virtual EntitySchemaColumn CreateIsChangedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("cbde3279-c50c-436b-8182-aec00f9bc8b7"),
				Name = "IsChanged",
				IsValueCloneable = false,
				CreatedInSchemaUId = new Guid("bf346be1-475d-4330-84fd-bea156ac7783"),
				ModifiedInSchemaUId = new Guid("bf346be1-475d-4330-84fd-bea156ac7783"),
				CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6"),
				DefValue = new EntitySchemaColumnDef {
					Source = EntitySchemaColumnDefSource.Const,
					ValueSource = "False"
				}
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Setting Schema ties the new record to this schema instance.
			return new SysBasePackageElement(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysBasePackageElementSchema(this);
		}

		/// <summary>
		/// Both clones go through this type's constructors, so the copy keeps this type rather than
		/// the base type.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysBasePackageElementSchema(this, true);
		}

		#endregion

	}
	#endregion

}
