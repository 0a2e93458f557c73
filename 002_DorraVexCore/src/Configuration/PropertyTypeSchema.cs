/*
 * Declares the PropertyType value list of ten property data kinds, from String to Object, each
 * with a caption equal to its name. Constructors forward to ValueListSchema. InitializeProperties
 * fixes the identity and turns AutoValues on, and InitializeItems adds the items in a fixed order
 * after the base call.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: PropertyTypeSchema

	public class PropertyTypeSchema : ValueListSchema
	{

		#region Constructors: Public

		public PropertyTypeSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public PropertyTypeSchema(PropertyTypeSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public PropertyTypeSchema(PropertyTypeSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Same parent UId and package id as the sibling value lists, so only UId and Name set this
		/// schema apart.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("b4741095-de0a-46b9-9db1-3fac82a753b7");
			Name = "PropertyType";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = true;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Every item is written with Value 0 while AutoValues is on. The items are therefore
			// told apart here by Name and Caption, and insertion order is the only ordering this
			// code gives.
			Items.Add(new ValueListSchemaItem() {Name = "String", Value = 0, Caption = "String"});
			Items.Add(new ValueListSchemaItem() {Name = "Integer", Value = 0, Caption = "Integer"});
			Items.Add(new ValueListSchemaItem() {Name = "Numeric", Value = 0, Caption = "Numeric"});
			Items.Add(new ValueListSchemaItem() {Name = "Date", Value = 0, Caption = "Date"});
			Items.Add(new ValueListSchemaItem() {Name = "DateTime", Value = 0, Caption = "DateTime"});
			Items.Add(new ValueListSchemaItem() {Name = "Time", Value = 0, Caption = "Time"});
			Items.Add(new ValueListSchemaItem() {Name = "Boolean", Value = 0, Caption = "Boolean"});
			Items.Add(new ValueListSchemaItem() {Name = "List", Value = 0, Caption = "List"});
			Items.Add(new ValueListSchemaItem() {Name = "LocalizableString", Value = 0, Caption = "LocalizableString"});
			Items.Add(new ValueListSchemaItem() {Name = "Object", Value = 0, Caption = "Object"});
		}

		#endregion
	}

	#endregion
}
