/*
 * Describes the VwSSPSysAdminUnit view as a lookup-based schema that adds no columns, so its
 * columns are whatever SysBaseLookupSchema supplies. It sets only the identity and parent, and it
 * binds generic entities to itself.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSSPSysAdminUnitSchema

	/// <summary>
	/// Schema of the view of the administration units of the portal (VwSSPSysAdminUnit view).
	/// </summary>
	[IsDBView]
	public class VwSSPSysAdminUnitSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public VwSSPSysAdminUnitSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSSPSysAdminUnitSchema(VwSSPSysAdminUnitSchema source)
			: base(source) {
		}

		public VwSSPSysAdminUnitSchema(VwSSPSysAdminUnitSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("f1216816-1e84-4057-8803-1710de78c14c");
			Name = "VwSSPSysAdminUnit";
			// Same parent id as VwSysPackageDependenciesSchema, the other lookup-based view here.
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// There is no typed entity class: a plain Entity gets this schema attached, so values are
		/// read through the schema's columns.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Uses this class's copy constructor, so the copy keeps the VwSSPSysAdminUnitSchema type.
		/// </summary>
		public override object Clone() {
			return new VwSSPSysAdminUnitSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new VwSSPSysAdminUnitSchema(this, true);
		}

		#endregion

	}

	#endregion

}
