/*
 * Schema definition for SysSSPEntitySchemaAccessList records. After the inherited columns, each
 * row holds an entity schema UId and an IsPreset flag. EntitySchemaUId is a plain indexed Guid
 * column rather than a lookup, so it names no reference schema. Entities are generic Entity
 * objects bound to this schema, not a typed class.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSSPEntitySchemaAccessListSchema

	/// <summary>
	/// Schema of the entity schemas granted to the portal (SysSSPEntitySchemaAccessList table).
	/// </summary>
	public class SysSSPEntitySchemaAccessListSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSSPEntitySchemaAccessListSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSSPEntitySchemaAccessListSchema(SysSSPEntitySchemaAccessListSchema source)
			: base(source) {
		}

		public SysSSPEntitySchemaAccessListSchema(SysSSPEntitySchemaAccessListSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("3F07DEE2-B2D5-4A28-9A59-1EF7D6FA85AB");
			Name = "SysSSPEntitySchemaAccessList";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// EntitySchemaUId is added before IsPreset. Overriding either factory changes that
			// column without changing this order.
			Columns.Add(CreateEntitySchemaUIdColumn());
			Columns.Add(CreateIsPresetColumn());
		}

		protected virtual EntitySchemaColumn CreateEntitySchemaUIdColumn() {
			// The type is Guid rather than Lookup, so no ReferenceSchemaUId or manager name is set
			// and no related entity is resolved. IsIndexed is still set.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("f4625f84-12c8-5651-8060-fb18276e144f"),
				Name = "EntitySchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("3F07DEE2-B2D5-4A28-9A59-1EF7D6FA85AB"),
				ModifiedInSchemaUId = new Guid("3F07DEE2-B2D5-4A28-9A59-1EF7D6FA85AB"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsPresetColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("2b88d165-e39b-51cf-ba89-4425e160bbb4"),
				Name = "IsPreset",
				CreatedInSchemaUId = new Guid("3F07DEE2-B2D5-4A28-9A59-1EF7D6FA85AB"),
				ModifiedInSchemaUId = new Guid("3F07DEE2-B2D5-4A28-9A59-1EF7D6FA85AB"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// The returned entity exposes its values only through generic by-name column access.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysSSPEntitySchemaAccessListSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSSPEntitySchemaAccessListSchema(this, true);
		}

		#endregion

	}

	#endregion

}
