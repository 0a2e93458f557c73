/*
 * Defines the EntitySchemaRecordOperationRightLevel value list: Deny, Allow and AllowAndGrant,
 * with explicit values 0, 1 and 2 and literal captions. The constructors only pass through to
 * ValueListSchema. The two protected overrides supply the schema identity and its items, and each
 * calls its base method first.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: EntitySchemaRecordOperationRightLevelSchema

	public class EntitySchemaRecordOperationRightLevelSchema : ValueListSchema
	{

		#region Constructors: Public

		public EntitySchemaRecordOperationRightLevelSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public EntitySchemaRecordOperationRightLevelSchema(EntitySchemaRecordOperationRightLevelSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public EntitySchemaRecordOperationRightLevelSchema(EntitySchemaRecordOperationRightLevelSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Flags and AutoValues are both false, as in the DBEngineType and column right level
		/// lists.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("{D88DFEF0-0766-4B83-A23B-73597E0E3362}");
			Name = "EntitySchemaRecordOperationRightLevel";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = false;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Items are added in rising Value order, so list order matches Deny 0, Allow 1,
			// AllowAndGrant 2.
			Items.Add(new ValueListSchemaItem() {Name = "Deny", Value = 0, Caption = "Deny"});
			Items.Add(new ValueListSchemaItem() {Name = "Allow", Value = 1, Caption = "Allow"});
			Items.Add(new ValueListSchemaItem() {Name = "AllowAndGrant", Value = 2, Caption = "Allow and Grant"});
		}

		#endregion
	}

	#endregion
}
