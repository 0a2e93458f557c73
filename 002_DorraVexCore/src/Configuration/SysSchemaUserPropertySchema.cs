/*
 * Defines the SysSchemaUserProperty table: its identity, its parent schema and three columns,
 * which are a lookup to a schema plus Name and Value text columns. Setup runs through the
 * overridden InitializeProperties and InitializeColumns hooks. CreateEntity hands out the typed
 * SysSchemaUserProperty entity, whose column name strings must match the names defined here.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSchemaUserPropertySchema

	/// <exclude/>
	public class SysSchemaUserPropertySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSchemaUserPropertySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSchemaUserPropertySchema(SysSchemaUserPropertySchema source)
			: base(source) {
		}

		public SysSchemaUserPropertySchema(SysSchemaUserPropertySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Each column below writes this same UId into CreatedInSchemaUId and
			// ModifiedInSchemaUId, so changing it means changing them too.
			UId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742");
			Name = "SysSchemaUserProperty";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Base columns are added first, then these three in this order. Each comes from a
			// virtual factory, so a subclass can replace one definition.
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateValueColumn());
		}

		/// <summary>
		/// The entity class reads this lookup's value as SysSchemaId and its related entity as
		/// SysSchema. This column is indexed, unlike Name and Value.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2afc0e0b-badb-5aa4-870b-b6d24297eed6"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"),
				ModifiedInSchemaUId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("ab8775e1-8e42-582f-bff8-8c5bce6543d1"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"),
				ModifiedInSchemaUId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateValueColumn() {
			// MaxSizeText lets Value hold longer text than the MediumText Name column.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("564953f2-7045-54ee-86e9-a0bf307d6bd4"),
				Name = "Value",
				CreatedInSchemaUId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"),
				ModifiedInSchemaUId = new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysSchemaUserProperty(userConnection);
		}

		public override object Clone() {
			return new SysSchemaUserPropertySchema(this);
		}

		/// <summary>
		/// Passes true to the base constructor to request a shallow copy, while Clone uses the
		/// one-argument constructor.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysSchemaUserPropertySchema(this, true);
		}

		#endregion

	}

	#endregion

}
