/*
 * Defines the SysEntitySchemaRecRightSource code lookup schema, which adds no columns and creates
 * plain Entity instances bound to itself.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntitySchemaRecRightSourceSchema

	/// <summary>
	/// Schema of the sources of record rights, looked up by code (SysEntitySchemaRecRightSource table).
	/// </summary>
	public class SysEntitySchemaRecRightSourceSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysEntitySchemaRecRightSourceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntitySchemaRecRightSourceSchema(SysEntitySchemaRecRightSourceSchema source)
			: base(source) {
		}

		public SysEntitySchemaRecRightSourceSchema(SysEntitySchemaRecRightSourceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Set after the base call so these values win; the parent UId is the same as in
			// SysEntityOperationSchema.
			UId = new Guid("F990AC27-1B3C-4090-BEA2-694E259C8C2C");
			Name = "SysEntitySchemaRecRightSource";
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// There is no typed entity class, so callers get an Entity whose Schema is this instance
		/// and read its columns by name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysEntitySchemaRecRightSourceSchema(this);
		}

		/// <summary>
		/// CloneShallow passes true, while Clone above makes the full copy.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysEntitySchemaRecRightSourceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
