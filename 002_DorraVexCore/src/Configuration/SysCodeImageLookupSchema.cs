/*
 * Sets the identity of the SysCodeImageLookup schema on top of SysCodeLookupSchema and adds no
 * columns, so its columns are the inherited ones, including Code.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysCodeImageLookupSchema

	/// <summary>
	/// Base schema of the lookups with a code and an image.
	/// </summary>
	[IsVirtual]
	public class SysCodeImageLookupSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysCodeImageLookupSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysCodeImageLookupSchema(SysCodeImageLookupSchema source)
			: base(source) {
		}

		public SysCodeImageLookupSchema(SysCodeImageLookupSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("c21771d2-01fa-4646-96b0-e4b69e582b44");
			Name = "SysCodeImageLookup";
			// SysEntityChangeTypeSchema sets this same parent UId,
			// 55728900-40F3-4d1b-B2E9-BD4728B5FAB6.
			ParentSchemaUId = new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Replaces the base's SysCodeLookup with a generic Entity, so records from this schema are
		/// not SysCodeLookup instances and its typed Code property is not available on them.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysCodeImageLookupSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysCodeImageLookupSchema(this, true);
		}

		#endregion

	}

	#endregion

}
