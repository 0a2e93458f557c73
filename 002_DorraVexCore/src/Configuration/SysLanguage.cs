/*
 * Pairs a schema with its entity for language records. The schema fixes its identity and parent
 * during initialization, and CreateEntity produces SysLanguage entities tied back to that schema.
 * Both classes clone through copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLanguageSchema

	public class SysLanguageSchema : SysCodeLookupSchema
	{

		#region Constructors: Public

		public SysLanguageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLanguageSchema(SysLanguageSchema source) : base(source) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Base initialization runs first so the fixed identity values below overwrite anything it
		/// assigns.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("2F96CB61-7E14-41E5-980A-BCB856EDAB51");
			Name = "SysLanguage";
			// Links this schema to its parent schema by UId.
			ParentSchemaUId = new Guid("2681062B-DF59-4E52-89ED-F9B7DC909AB2");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Setting Schema to this schema ties the new entity to the schema instance that
			// created it, not to a separately looked-up one.
			return new SysLanguage(userConnection) {
				Schema = this
			};
		}

		public override object Clone() {
			return new SysLanguageSchema(this);
		}

		#endregion

	}

	#endregion

	#region Class: SysLanguage

	public class SysLanguage : SysCodeLookup
	{

		#region Constructors: Public

		public SysLanguage(UserConnection userConnection) : base(userConnection)
		{
			// Uses a literal that matches the schema's Name above.
			SchemaName = "SysLanguage";
		}

		public SysLanguage(SysLanguage source) : base(source) {
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysLanguage(this);
		}

		#endregion

	}

	#endregion

}
