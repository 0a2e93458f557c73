/*
 * Supplies the EntitySchemaRecordRightLevel value list with the same three names and values as the
 * record operation right level list, but with LocalizableString captions. Constructors forward to
 * ValueListSchema, and the two protected overrides set the identity first and then the items.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;

	#region Class: EntitySchemaRecordRightLevelSchema

	/// <summary>
	/// Value list of access levels for records, with captions looked up by resource key in
	/// DorraVex.Core.
	/// </summary>
	public class EntitySchemaRecordRightLevelSchema : ValueListSchema
	{

		#region Constructors: Public

		public EntitySchemaRecordRightLevelSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public EntitySchemaRecordRightLevelSchema(EntitySchemaRecordRightLevelSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public EntitySchemaRecordRightLevelSchema(EntitySchemaRecordRightLevelSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base call comes first, so the UId, Name and parent set here replace any base
		/// defaults.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("{CBBD239E-452B-430C-957C-B07C7AD73BD0}");
			Name = "EntitySchemaRecordRightLevel";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = false;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Each key is the list name followed by the item name, for example
			// EntitySchemaRecordRightLevel.Deny, so renaming an item and renaming its key go
			// together.
			Items.Add(new ValueListSchemaItem() {Name = "Deny", Value = 0, Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordRightLevel.Deny")});
			Items.Add(new ValueListSchemaItem() {Name = "Allow", Value = 1, Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordRightLevel.Allow")});
			Items.Add(new ValueListSchemaItem() {Name = "AllowAndGrant", Value = 2, Caption = new LocalizableString("DorraVex.Core", "EntitySchemaRecordRightLevel.AllowAndGrant")});
		}

		#endregion
	}

	#endregion
}
