/*
 * Describes the SysRegistrationData table, adding to the inherited columns a single indexed
 * SysAdminUnit lookup resolved through SystemEntitySchemaManager. Rows are plain Entity objects
 * bound to this schema, and the clone methods go through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysRegistrationDataSchema

	/// <summary>
	/// Schema of the registration data of users (SysRegistrationData table).
	/// </summary>
	public class SysRegistrationDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysRegistrationDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysRegistrationDataSchema(SysRegistrationDataSchema source)
			: base(source) {
		}

		public SysRegistrationDataSchema(SysRegistrationDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("EDAAA2DB-E52F-47BD-8C6D-6ACB5D2D85CF");
			Name = "SysRegistrationData";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Only one column is added, so every other field comes from SysBaseEntitySchema.
			Columns.Add(CreateSysAdminUnitColumn());
		}

		/// <summary>
		/// IsWeakReference is not set here, unlike the weak lookups of SysProcessLogSchema, so this
		/// reference keeps whatever default EntitySchemaColumn gives it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("03177736-4d28-5216-8ef8-967580ef86cc"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("EDAAA2DB-E52F-47BD-8C6D-6ACB5D2D85CF"),
				ModifiedInSchemaUId = new Guid("EDAAA2DB-E52F-47BD-8C6D-6ACB5D2D85CF"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns an untyped Entity, so callers reach SysAdminUnit by column name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysRegistrationDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysRegistrationDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
