/*
 * Defines the SysEntitySchemaReferenceUsageType value list schema, with the items General,
 * Advanced and None. It does this by overriding the base initialization methods: one sets the
 * schema's identity and options, the other adds the items.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: SysEntitySchemaReferenceUsageTypeSchema

	/// <summary>
	/// SysEntitySchemaReferenceUsageType class.
	/// </summary>
	public class SysEntitySchemaReferenceUsageTypeSchema : ValueListSchema
	{

		#region Constructors: Public

		public SysEntitySchemaReferenceUsageTypeSchema(ValueListSchemaManager valueListSchemaManager)
			: base(valueListSchemaManager) {
		}

		/// <summary>
		/// Copy constructor: isShallowClone is only forwarded to the base copy constructor.
		/// </summary>
		public SysEntitySchemaReferenceUsageTypeSchema(SysEntitySchemaReferenceUsageTypeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		public SysEntitySchemaReferenceUsageTypeSchema(SysEntitySchemaReferenceUsageTypeSchema source)
			: base(source) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base initialization runs first, so the identity and option values assigned below
			// are the ones left in place.
			base.InitializeProperties();
			UId = new System.Guid("{460C42CE-7D90-4EAD-B041-1C6245DCFFC4}");
			Name = "SysEntitySchemaReferenceUsageType";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = true;
		}
		protected override void InitializeItems() {
			base.InitializeItems();
			// Added after any base items, in the order General, Advanced, None; each is given
			// Value 0 here, and its Name also serves as its caption text.
			Items.Add(new ValueListSchemaItem() { Name = "General", Value = 0, Caption = new DorraVex.Common.LocalizableString("General") });
			Items.Add(new ValueListSchemaItem() { Name = "Advanced", Value = 0, Caption = new DorraVex.Common.LocalizableString("Advanced") });
			Items.Add(new ValueListSchemaItem() { Name = "None", Value = 0, Caption = new DorraVex.Common.LocalizableString("None") });
		}

		#endregion
	}

	#endregion

}
