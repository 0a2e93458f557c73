/*
 * Declares the SysLookup entity schema with a fixed UId, name and parent, and adds no columns
 * beyond the inherited ones. CreateEntity returns a plain Entity bound to this schema, because
 * there is no typed class.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLookupSchema

	/// <summary>
	/// Schema of the list of lookups (SysLookup table).
	/// </summary>
	public class SysLookupSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysLookupSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLookupSchema(SysLookupSchema source)
			: base(source) {
		}

		public SysLookupSchema(SysLookupSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("AA3CC352-3095-43C9-ACE8-6301F50A0A80");
			Name = "SysLookup";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// There are no typed properties as in SysLicUser; the row's values are reached only
			// through Entity's general column access.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysLookupSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysLookupSchema(this, true);
		}

		#endregion

	}

	#endregion

}
