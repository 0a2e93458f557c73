/*
 * Describes the SysInstalledAppStatus schema, a code lookup that declares no columns of its own
 * and keeps only those of SysCodeLookupSchema. Its UId is the target of the status lookup in
 * SysInstalledAppSchema, and CreateEntity returns the typed SysInstalledAppStatus entity.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysInstalledAppStatusSchema

	/// <exclude/>
	public class SysInstalledAppStatusSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysInstalledAppStatusSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysInstalledAppStatusSchema(SysInstalledAppStatusSchema source)
			: base(source) {
		}

		public SysInstalledAppStatusSchema(SysInstalledAppStatusSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("7f5115ca-22b4-42ee-b01d-c8846c1a6fa9");
			Name = "SysInstalledAppStatus";
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		protected override void InitializeColumns() {
			// Nothing is added after the base call, so the columns are exactly those the base
			// InitializeColumns sets up.
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysInstalledAppStatus(userConnection);
		}

		public override object Clone() {
			return new SysInstalledAppStatusSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysInstalledAppStatusSchema(this, true);
		}

		#endregion

	}

	#endregion

}
