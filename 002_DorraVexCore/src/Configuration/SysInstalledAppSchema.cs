/*
 * Describes the SysInstalledApp schema, a code lookup that adds two indexed lookup columns.
 * SysInstalledAppStatus has the UId of SysInstalledAppStatusSchema as its ReferenceSchemaUId, and
 * SysImage has the UId of SysImageSchema. Rows are created as plain Entity objects bound to this
 * schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysInstalledAppSchema

	/// <summary>
	/// Schema of the installed applications (SysInstalledApp table).
	/// </summary>
	public class SysInstalledAppSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysInstalledAppSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysInstalledAppSchema(SysInstalledAppSchema source)
			: base(source) {
		}

		public SysInstalledAppSchema(SysInstalledAppSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("91D3EEB0-086C-4143-B671-DD2B77634D39");
			Name = "SysInstalledApp";
			ParentSchemaUId = new Guid("2681062B-DF59-4E52-89ED-F9B7DC909AB2");
		}

		protected override void InitializeColumns() {
			// The two columns added here follow whatever the SysCodeLookupSchema base adds in its
			// own InitializeColumns.
			base.InitializeColumns();
			Columns.Add(CreateSysInstalledAppStatusColumn());
			Columns.Add(CreateSysImageColumn());
		}

		protected virtual EntitySchemaColumn CreateSysInstalledAppStatusColumn() {
			// The reference UId equals SysInstalledAppStatusSchema's UId; if that schema's UId
			// changes, this lookup has to change with it.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7f5115ca-22b4-42ee-b01d-c8846c1a6fa9"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("31073239-5a1f-520e-890a-429affaa332e"),
				Name = "SysInstalledAppStatus",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("91D3EEB0-086C-4143-B671-DD2B77634D39"),
				ModifiedInSchemaUId = new Guid("91D3EEB0-086C-4143-B671-DD2B77634D39"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysImageColumn() {
			// Points at SysImageSchema by its UId, so each installed app row can hold one SysImage
			// record; it is indexed like the status lookup.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2000afad-2675-501e-9b1c-5baa3daee79a"),
				Name = "SysImage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("91D3EEB0-086C-4143-B671-DD2B77634D39"),
				ModifiedInSchemaUId = new Guid("91D3EEB0-086C-4143-B671-DD2B77634D39"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Rows are plain Entity objects with this schema attached, not a typed subclass.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysInstalledAppSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysInstalledAppSchema(this, true);
		}

		#endregion

	}

	#endregion

}
