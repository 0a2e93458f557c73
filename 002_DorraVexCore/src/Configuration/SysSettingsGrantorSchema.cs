/*
 * Defines the SysSettingsGrantor table, which links a system setting to an administration unit
 * through two indexed lookup columns. Setup runs through the overridden InitializeProperties and
 * InitializeColumns hooks. Entities are created as plain Entity objects bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsGrantorSchema

	/// <summary>
	/// Schema of the administration units granted a system setting (SysSettingsGrantor table).
	/// </summary>
	public class SysSettingsGrantorSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSettingsGrantorSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSettingsGrantorSchema(SysSettingsGrantorSchema source)
			: base(source) {
		}

		public SysSettingsGrantorSchema(SysSettingsGrantorSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId also appears as CreatedInSchemaUId and ModifiedInSchemaUId on both columns
			// below.
			UId = new Guid("A01A7B12-D451-4492-A655-82C13EBA6826");
			Name = "SysSettingsGrantor";
			// Same parent UId as the SysSchemaUserProperty, SysSettingsReferenceSchema,
			// SysSettingsRights and SysSettingsValue schemas.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSettingsColumn());
			Columns.Add(CreateSysAdminUnitColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSettingsColumn() {
			// References the UId that SysSettingsSchema sets, so each row points at one
			// SysSettings record. The lookup is resolved through SystemEntitySchemaManager.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("7c89d2fd-7194-5e9f-8326-cccb7d9f4ab6"),
				Name = "SysSettings",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("A01A7B12-D451-4492-A655-82C13EBA6826"),
				ModifiedInSchemaUId = new Guid("A01A7B12-D451-4492-A655-82C13EBA6826"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup to the administration unit schema, also resolved through
		/// SystemEntitySchemaManager and indexed like the settings column.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e6e573f6-81a7-5da1-9a34-9ee758236ae5"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("A01A7B12-D451-4492-A655-82C13EBA6826"),
				ModifiedInSchemaUId = new Guid("A01A7B12-D451-4492-A655-82C13EBA6826"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a generic Entity bound to this schema rather than a typed class, so callers read
		/// columns by name, such as "SysAdminUnit".
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysSettingsGrantorSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSettingsGrantorSchema(this, true);
		}

		#endregion

	}

	#endregion

}
