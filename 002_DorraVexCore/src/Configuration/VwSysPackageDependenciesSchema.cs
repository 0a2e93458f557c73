/*
 * Describes the VwSysPackageDependencies view as a lookup-based schema with no columns of its own.
 * It only sets its identity and parent, and it binds generic entities to itself.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysPackageDependenciesSchema

	/// <summary>
	/// Schema of the view of the dependencies of packages (VwSysPackageDependencies view).
	/// </summary>
	[IsDBView]
	public class VwSysPackageDependenciesSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public VwSysPackageDependenciesSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysPackageDependenciesSchema(VwSysPackageDependenciesSchema source)
			: base(source) {
		}

		public VwSysPackageDependenciesSchema(VwSysPackageDependenciesSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so the identity assigned here replaces any values the base sets.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("73648c2b-1ef9-4e28-b2db-a4d5b6a5d69a");
			Name = "VwSysPackageDependencies";
			// Same parent id as VwSSPSysAdminUnitSchema.
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A plain Entity with this schema attached, because there is no typed entity class.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Uses this class's copy constructor, so the copy keeps the VwSysPackageDependenciesSchema
		/// type.
		/// </summary>
		public override object Clone() {
			return new VwSysPackageDependenciesSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new VwSysPackageDependenciesSchema(this, true);
		}

		#endregion

	}

	#endregion

}
