/*
 * Declares the StoringObjectState value list of four object states, NotChanged, New, Changed and
 * Deleted, with readable captions. Constructors forward to ValueListSchema, and identity and items
 * come from the two protected overrides, each run after its base method.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: StoringObjectStateSchema

	public class StoringObjectStateSchema : ValueListSchema
	{

		#region Constructors: Public

		public StoringObjectStateSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public StoringObjectStateSchema(StoringObjectStateSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public StoringObjectStateSchema(StoringObjectStateSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// AutoValues is true, as in PropertyType and RightType, while Flags stays false.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("2eb7d01f-24f3-47c4-a450-cbd0903b9b96");
			Name = "StoringObjectState";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = true;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Each item is given Value 0, as in PropertyType, so only Name and Caption separate
			// them. The caption for NotChanged adds a space between the words.
			Items.Add(new ValueListSchemaItem() {Name = "NotChanged", Value = 0, Caption = "Not Changed"});
			Items.Add(new ValueListSchemaItem() {Name = "New", Value = 0, Caption = "New"});
			Items.Add(new ValueListSchemaItem() {Name = "Changed", Value = 0, Caption = "Changed"});
			Items.Add(new ValueListSchemaItem() {Name = "Deleted", Value = 0, Caption = "Deleted"});
		}

		#endregion
	}

	#endregion
}
