/*
 * Describes the SysOperationType entity schema, which takes all of its columns from
 * SysCodeLookupSchema, sets only its own identity in InitializeProperties and makes its rows as
 * SysOperationType entities.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysOperationTypeSchema

	/// <exclude/>
	public class SysOperationTypeSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysOperationTypeSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysOperationTypeSchema(SysOperationTypeSchema source)
			: base(source) {
		}

		public SysOperationTypeSchema(SysOperationTypeSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("7a8084be-bb98-48f0-b227-bae6050a1a40");
			Name = "SysOperationType";
			// These assignments run after base.InitializeProperties, so they replace any identity
			// values the base class set.
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		/// <summary>
		/// Adds no columns of its own, so the column set is exactly what the base class builds.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysOperationType(userConnection);
		}

		public override object Clone() {
			return new SysOperationTypeSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysOperationTypeSchema(this, true);
		}

		#endregion

	}

	#endregion

}
