/*
 * Describes the SysAppTemplate schema, which adds no columns of its own. It only overrides
 * InitializeProperties to set its UId, Name and parent on top of the code-and-image lookup base.
 * CreateEntity hands back a plain Entity bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAppTemplateSchema

	/// <summary>
	/// Schema of the templates of applications (SysAppTemplate table).
	/// </summary>
	public class SysAppTemplateSchema : SysCodeImageLookupSchema
	{

		#region Constructors: Public

		public SysAppTemplateSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAppTemplateSchema(SysAppTemplateSchema source)
			: base(source) {
		}

		public SysAppTemplateSchema(SysAppTemplateSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Calls the base first so these three values replace the inherited ones. With no
		/// InitializeColumns override, the column set is the base one unchanged.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("97e71819-5bc7-45a7-b0d9-f22f154dd0e2");
			Name = "SysAppTemplate";
			ParentSchemaUId = new Guid("c21771d2-01fa-4646-96b0-e4b69e582b44");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// No typed record class is used, so callers read columns through the generic Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysAppTemplateSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysAppTemplateSchema(this, true);
		}

		#endregion

	}

	#endregion

}
