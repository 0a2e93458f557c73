/*
 * Schema definition for SysSchemaFavorite records. It sets only the schema's UId, name and parent
 * and adds no columns, so its rows carry just the inherited columns. It creates generic Entity
 * objects bound to itself and clones through the copy constructors, with CloneShallow passing true
 * for a shallow copy.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSchemaFavoriteSchema

	/// <summary>
	/// Schema of the favorite schemas (SysSchemaFavorite table).
	/// </summary>
	public class SysSchemaFavoriteSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSchemaFavoriteSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSchemaFavoriteSchema(SysSchemaFavoriteSchema source)
			: base(source) {
		}

		public SysSchemaFavoriteSchema(SysSchemaFavoriteSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Assigned after base.InitializeProperties, so these are the values the schema keeps.
			UId = new Guid("5fd810dc-7c01-4a05-9846-5e852e2b9e1a");
			Name = "SysSchemaFavorite";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysSchemaFavoriteSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSchemaFavoriteSchema(this, true);
		}

		#endregion

	}

	#endregion

}
