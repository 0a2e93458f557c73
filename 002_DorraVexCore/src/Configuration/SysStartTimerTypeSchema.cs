/*
 * Builds SysStartTimerType as a code lookup schema that adds no columns of its own, so every
 * column comes from SysCodeLookupSchema. Unlike the plain schemas in this document, it creates its
 * rows as typed SysStartTimerType entities.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysStartTimerTypeSchema

	/// <exclude/>
	public class SysStartTimerTypeSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysStartTimerTypeSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysStartTimerTypeSchema(SysStartTimerTypeSchema source)
			: base(source) {
		}

		public SysStartTimerTypeSchema(SysStartTimerTypeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("e9e75b38-e75f-47a8-bf37-adc220014fb6");
			Name = "SysStartTimerType";
			ParentSchemaUId = new Guid("28699730-9cf0-4702-87a9-c64d612e4b14");
		}

		protected override void InitializeColumns() {
			// Only the inherited columns are set up here; a column specific to this lookup would
			// have to be added after this call.
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysStartTimerType(userConnection);
		}

		public override object Clone() {
			return new SysStartTimerTypeSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysStartTimerTypeSchema(this, true);
		}

		#endregion

	}

	#endregion

}
