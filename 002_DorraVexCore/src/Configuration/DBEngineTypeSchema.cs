/*
 * Declares the DBEngineType value list, a fixed two-item enumeration. Its identity and items are
 * set by overriding the base schema's two initialization hooks, not through the constructors,
 * which only forward to ValueListSchema.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: DBEngineTypeSchema

	public class DBEngineTypeSchema : ValueListSchema
	{

		#region Constructors: Public

		public DBEngineTypeSchema(ValueListSchemaManager valueListSchemaManager) : base(valueListSchemaManager) {}

		public DBEngineTypeSchema(DBEngineTypeSchema source, bool isShallowClone) : base(source, isShallowClone) {}

		public DBEngineTypeSchema(DBEngineTypeSchema source) : base(source) { }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base method runs first, so the identity values below overwrite any defaults it
		/// assigns.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("{79F29B29-707C-46D9-9BAA-BC66D412A11F}");
			Name = "DBEngineType";
			ParentSchemaUId = new System.Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = false;
		}

		protected override void InitializeItems() {
			base.InitializeItems();
			// Values are explicit: MSSql is 0 and Oracle is 1, so a stored number maps back to one
			// of these two names.
			Items.Add(new ValueListSchemaItem() {Name = "MSSql", Value = 0});
			Items.Add(new ValueListSchemaItem() {Name = "Oracle", Value = 1});
		}

		#endregion
	}

	#endregion
}
