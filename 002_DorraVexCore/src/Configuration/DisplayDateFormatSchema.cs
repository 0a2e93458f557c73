namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: DisplayDateFormatSchema

	/// <exclude/>
	public class DisplayDateFormatSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public DisplayDateFormatSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public DisplayDateFormatSchema(DisplayDateFormatSchema source)
			: base(source) {
		}

		/// <summary>
		/// isShallowClone is handled by the base copy constructor.
		/// </summary>
		public DisplayDateFormatSchema(DisplayDateFormatSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base runs first so that the identity set below overrides its values.
			base.InitializeProperties();
			// This UId must match CreatedInSchemaUId and ModifiedInSchemaUId of the Format column
			// below.
			UId = new Guid("CE4FA92E-0E75-414F-B1E6-80D5ACF3FA56");
			Name = "DisplayDateFormat";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Base columns are added before Format.
			Columns.Add(CreateFormatColumn());
		}

		protected virtual EntitySchemaColumn CreateFormatColumn() {
			// The MediumText type is looked up by name when the column is created.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("04b7dea3-950a-5c7a-bc65-8e17de5531a5"),
				Name = "Format",
				CreatedInSchemaUId = new Guid("CE4FA92E-0E75-414F-B1E6-80D5ACF3FA56"),
				ModifiedInSchemaUId = new Guid("CE4FA92E-0E75-414F-B1E6-80D5ACF3FA56"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new DisplayDateFormat(userConnection);
		}

		/// <summary>
		/// Both copies are built by this type's constructors, so they keep the overrides above.
		/// </summary>
		public override object Clone() {
			return new DisplayDateFormatSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new DisplayDateFormatSchema(this, true);
		}

		#endregion

	}

	#endregion

}
