/*
 * Defines the EntitySchemaColumnRightLevel value list of three column access levels, from Deny at
 * 0 to CanEdit at 2, with plain-text captions. All three constructors only forward to
 * ValueListSchema, and identity and items come from the two overridden initialization methods.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: EntitySchemaColumnRightLevelSchema

	public class EntitySchemaColumnRightLevelSchema : ValueListSchema
	{

		#region Constructors: Public

		public EntitySchemaColumnRightLevelSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public EntitySchemaColumnRightLevelSchema(EntitySchemaColumnRightLevelSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public EntitySchemaColumnRightLevelSchema(EntitySchemaColumnRightLevelSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Identity is set after the base call. The parent UId and package id are the same as the
		/// other value lists in this set.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("0bc13ff7-aec7-40c2-b2d4-8e07ddd03cf2");
			Name = "EntitySchemaColumnRightLevel";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = false;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Captions are given as literal text here, unlike the LocalizableString resource keys
			// used by EntitySchemaRecordRightLevel.
			Items.Add(new ValueListSchemaItem() {Name = "Deny", Value = 0, Caption = "Deny"});
			Items.Add(new ValueListSchemaItem() {Name = "CanRead", Value = 1, Caption = "Can Read"});
			Items.Add(new ValueListSchemaItem() {Name = "CanEdit", Value = 2, Caption = "Can Edit"});
		}

		#endregion
	}

	#endregion
}
