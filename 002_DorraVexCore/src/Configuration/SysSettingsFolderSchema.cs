/*
 * Registers the SysSettingsFolder schema on top of the folder base schema, setting its identity
 * and parent and producing SysSettingsFolder entities.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsFolderSchema

	/// <exclude/>
	public class SysSettingsFolderSchema : SysBaseFolderSchema
	{

		#region Constructors: Public

		public SysSettingsFolderSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSettingsFolderSchema(SysSettingsFolderSchema source)
			: base(source) {
		}

		public SysSettingsFolderSchema(SysSettingsFolderSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// SysSettingsSchema points its SysFolder lookup at this UId, so changing it breaks
			// that reference.
			UId = new Guid("81996156-45E6-40DE-931E-6DDC6F75CD7E");
			Name = "SysSettingsFolder";
			ParentSchemaUId = new Guid("d602bf96-d029-4b07-9755-63c8f5cb5ed5");
		}

		protected override void InitializeColumns() {
			// All columns come from the base folder schema; this override adds none.
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysSettingsFolder(userConnection);
		}

		public override object Clone() {
			return new SysSettingsFolderSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Shallow variant of Clone, passing true to the base constructor.
			return new SysSettingsFolderSchema(this, true);
		}

		#endregion

	}

	#endregion

}
