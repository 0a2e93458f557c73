/*
 * Defines the SysRepository schema: Name as the primary display column, a MaxSizeText Address and
 * a Boolean IsActive. The Name column is created in InitializePrimaryDisplayColumn and only added
 * to Columns in InitializeColumns, so the two steps must run in that order. CreateEntity returns
 * the typed SysRepository entity.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysRepositorySchema

	/// <exclude/>
	public class SysRepositorySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysRepositorySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysRepositorySchema(SysRepositorySchema source)
			: base(source) {
		}

		public SysRepositorySchema(SysRepositorySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41");
			Name = "SysRepository";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializePrimaryDisplayColumn() {
			base.InitializePrimaryDisplayColumn();
			// Replaces whatever the base call set, so overriding CreateNameColumn changes both the
			// display column and the column added later.
			PrimaryDisplayColumn = CreateNameColumn();
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Adds the object stored by InitializePrimaryDisplayColumn. If that method has not run
			// first, the value added is whatever PrimaryDisplayColumn held at that time.
			Columns.Add(PrimaryDisplayColumn);
			Columns.Add(CreateAddressColumn());
			Columns.Add(CreateIsActiveColumn());
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("4f51d844-065d-5023-8436-5f2dacb4af97"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				ModifiedInSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Uses MaxSizeText, where Name uses MediumText, so longer repository addresses fit.
		/// </summary>
		protected virtual EntitySchemaColumn CreateAddressColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("248bcc0c-a8be-5c8b-ae51-3d6fb5eb7b31"),
				Name = "Address",
				CreatedInSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				ModifiedInSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsActiveColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("93a3d476-6eca-5dd6-8918-24608322d45b"),
				Name = "IsActive",
				CreatedInSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				ModifiedInSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns SysRepository, whose properties use the column names Name, Address and IsActive
		/// defined here.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysRepository(userConnection);
		}

		public override object Clone() {
			return new SysRepositorySchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysRepositorySchema(this, true);
		}

		#endregion

	}

	#endregion

}
