/*
 * Defines the SysEntityOperation entity schema as a code lookup that adds no columns of its own,
 * and hands out SysEntityOperation entities and copies of itself.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntityOperationSchema

	/// <exclude/>
	public class SysEntityOperationSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysEntityOperationSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntityOperationSchema(SysEntityOperationSchema source)
			: base(source) {
		}

		public SysEntityOperationSchema(SysEntityOperationSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Identity values are set after the base call, so they replace whatever the base
			// initialization assigned; the parent UId is the same one
			// SysEntitySchemaRecRightSourceSchema uses.
			UId = new Guid("A6AF1D7B-0BBA-4146-8868-C677C0FB9212");
			Name = "SysEntityOperation";
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		protected override void InitializeColumns() {
			// Keeps only the inherited columns; nothing is added here.
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysEntityOperation(userConnection);
		}

		public override object Clone() {
			return new SysEntityOperationSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntityOperationSchema(this, true);
		}

		#endregion

	}

	#endregion

}
