/*
 * Declares the value list of record operations Read, Edit and Delete, numbered 0 to 2. Its schema
 * Name is RightType rather than the class's own name. Constructors only forward to
 * ValueListSchema. InitializeProperties sets the identity and switches, and InitializeItems adds
 * the three items after the base call.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;

	#region Class: EntitySchemaRecordRightOperationSchema

	public class EntitySchemaRecordRightOperationSchema : ValueListSchema
	{

		#region Constructors: Public

		public EntitySchemaRecordRightOperationSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public EntitySchemaRecordRightOperationSchema(EntitySchemaRecordRightOperationSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public EntitySchemaRecordRightOperationSchema(EntitySchemaRecordRightOperationSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Unlike the right level lists, AutoValues is true here, while the items still carry
		/// explicit values.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("{E73BF101-8840-4D5A-BCC0-9C7A93C36DA5}");
			Name = "RightType";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = true;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Each caption is a resource key in DorraVex.Core, not display text.
			Items.Add(new ValueListSchemaItem() {Name = "Read", Value = 0, Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordRightOperation.Read")});
			// Edit and Delete follow the same key pattern as Read,
			// EntitySchemaRecordRightOperation plus the item name. The key prefix differs from the
			// schema Name, RightType.
			Items.Add(new ValueListSchemaItem() {Name = "Edit", Value = 1, Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordRightOperation.Edit")});
			Items.Add(new ValueListSchemaItem() {Name = "Delete", Value = 2, Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordRightOperation.Delete")});
		}

		#endregion
	}

	#endregion
}
