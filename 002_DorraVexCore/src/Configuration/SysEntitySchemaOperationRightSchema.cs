/*
 * Names the SysEntitySchemaOperationRight table on top of SysBaseSchemaOperationRightSchema. It
 * takes its identity from Constants and its columns from the base class, since there is no
 * InitializeColumns override here.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntitySchemaOperationRightSchema

	/// <summary>
	/// Schema of the operation rights of administration units to entity schemas (SysEntitySchemaOperationRight table).
	/// </summary>
	public class SysEntitySchemaOperationRightSchema : SysBaseSchemaOperationRightSchema
	{

		#region Constructors: Public

		public SysEntitySchemaOperationRightSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntitySchemaOperationRightSchema(SysEntitySchemaOperationRightSchema source)
			: base(source) {
		}

		public SysEntitySchemaOperationRightSchema(SysEntitySchemaOperationRightSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// UId, name and parent come from shared Constants rather than literals, so other code
			// that uses the same Constants stays in step with this schema.
			UId = Constants.SysEntitySchemaOperationRightSchemaUId;
			Name = Constants.SysEntitySchemaOperationRightSchemaName;
			ParentSchemaUId = Constants.SysBaseSchemaOperationRightSchemaUId;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns an untyped Entity bound to this schema.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysEntitySchemaOperationRightSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntitySchemaOperationRightSchema(this, true);
		}

		#endregion

	}

	#endregion

}
