/*
 * Gives the SysCronTriggerState schema its identity on top of SysCodeLookupSchema and inherits the
 * Code column without adding any columns of its own.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysCronTriggerStateSchema

	/// <summary>
	/// Schema of the states of cron triggers (SysCronTriggerState table).
	/// </summary>
	public class SysCronTriggerStateSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysCronTriggerStateSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysCronTriggerStateSchema(SysCronTriggerStateSchema source)
			: base(source) {
		}

		public SysCronTriggerStateSchema(SysCronTriggerStateSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("b66ce7af-f391-4504-a6e5-552ba42f2016");
			Name = "SysCronTriggerState";
			// The parent here is 28699730-9cf0-4702-87a9-c64d612e4b14, not the parent UId shared
			// by SysCodeImageLookupSchema and SysEntityChangeTypeSchema.
			ParentSchemaUId = new Guid("28699730-9cf0-4702-87a9-c64d612e4b14");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Replaces the SysCodeLookup returned by the base with a generic Entity, so the typed Code
		/// property is not available on its records.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysCronTriggerStateSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysCronTriggerStateSchema(this, true);
		}

		#endregion

	}

	#endregion

}
