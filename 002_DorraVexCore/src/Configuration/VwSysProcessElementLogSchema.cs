/*
 * Reuses SysProcessElementLogSchema for the VwSysProcessElementLog view. There is no column
 * override, so every column is inherited, and only the UId, Name and parent are replaced. Entities
 * are generic and bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysProcessElementLogSchema

	/// <summary>
	/// View of the log of process elements runs that the run statistics of a process read (VwSysProcessElementLog view).
	/// </summary>
	[IsDBView]
	public class VwSysProcessElementLogSchema : SysProcessElementLogSchema
	{

		#region Constructors: Public

		public VwSysProcessElementLogSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysProcessElementLogSchema(VwSysProcessElementLogSchema source)
			: base(source) {
		}

		public VwSysProcessElementLogSchema(VwSysProcessElementLogSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base runs first, so any UId and Name that SysProcessElementLogSchema assigns are
			// replaced by the view's own.
			base.InitializeProperties();
			UId = new Guid("737dfdef-c0bb-47d2-90dc-90324cb16a27");
			Name = "VwSysProcessElementLog";
			ParentSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A plain Entity bound to this schema rather than an entity type of its own.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Uses this class's copy constructor, so the copy stays a VwSysProcessElementLogSchema.
		/// </summary>
		public override object Clone() {
			return new VwSysProcessElementLogSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new VwSysProcessElementLogSchema(this, true);
		}

		#endregion

	}

	#endregion

}
