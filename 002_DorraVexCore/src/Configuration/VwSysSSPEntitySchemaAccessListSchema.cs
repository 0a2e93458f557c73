/*
 * Describes the VwSysSSPEntitySchemaAccessList view on top of the base entity schema and adds no
 * columns. Code reading it sees only the base columns, through generic entities bound to this
 * schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysSSPEntitySchemaAccessListSchema

	/// <summary>
	/// Schema of the view of the entity schemas granted to the portal (VwSysSSPEntitySchemaAccessList view).
	/// </summary>
	[IsDBView]
	public class VwSysSSPEntitySchemaAccessListSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public VwSysSSPEntitySchemaAccessListSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysSSPEntitySchemaAccessListSchema(VwSysSSPEntitySchemaAccessListSchema source)
			: base(source) {
		}

		public VwSysSSPEntitySchemaAccessListSchema(VwSysSSPEntitySchemaAccessListSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so the identity set here replaces the base's values.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("a7982d2c-1ee2-43ce-a6e1-43d6c67c5a51");
			Name = "VwSysSSPEntitySchemaAccessList";
			// Same parent id as the other SysBaseEntitySchema descendants in this namespace.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// No typed entity exists, so a plain Entity gets this schema attached.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Uses this class's copy constructor, so the copy keeps the
		/// VwSysSSPEntitySchemaAccessListSchema type.
		/// </summary>
		public override object Clone() {
			return new VwSysSSPEntitySchemaAccessListSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new VwSysSSPEntitySchemaAccessListSchema(this, true);
		}

		#endregion

	}

	#endregion

}
