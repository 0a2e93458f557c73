namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAdminOperationFolderSchema

	/// <exclude/>
	public class SysAdminOperationFolderSchema : SysBaseFolderSchema
	{

		#region Constructors: Public

		public SysAdminOperationFolderSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAdminOperationFolderSchema(SysAdminOperationFolderSchema source)
			: base(source) {
		}

		public SysAdminOperationFolderSchema(SysAdminOperationFolderSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base runs first so that the identity set below overrides its values.
			base.InitializeProperties();
			UId = new Guid("A3421CCC-16AB-4EF5-A941-A868BBA1AEFD");
			Name = "SysAdminOperationFolder";
			ParentSchemaUId = new Guid("D602BF96-D029-4B07-9755-63C8F5CB5ED5");
		}

		/// <summary>
		/// Adds no columns of its own, so the schema has only the base folder columns.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Entities of this schema are SysAdminOperationFolder instances.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysAdminOperationFolder(userConnection);
		}

		/// <summary>
		/// Both copies are built by this type's constructors, so they keep the identity set above.
		/// </summary>
		public override object Clone() {
			return new SysAdminOperationFolderSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysAdminOperationFolderSchema(this, true);
		}

		#endregion

	}

	#endregion

}
