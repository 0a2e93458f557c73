/*
 * Describes the VwSysSchemaInPackage view on top of the base entity schema, with no columns added
 * here. It sets only the identity and parent, and it binds generic entities to itself.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysSchemaInPackageSchema

	/// <summary>
	/// Schema of the view of the schemas of packages (VwSysSchemaInPackage view).
	/// </summary>
	[IsDBView]
	public class VwSysSchemaInPackageSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public VwSysSchemaInPackageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysSchemaInPackageSchema(VwSysSchemaInPackageSchema source)
			: base(source) {
		}

		public VwSysSchemaInPackageSchema(VwSysSchemaInPackageSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("a594c3c0-91bd-400f-a209-6d38cf0d7548");
			Name = "VwSysSchemaInPackage";
			// Lower-case form of the parent id that other schemas here write in upper case. Guid
			// parsing ignores case, so this is the same parent.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A plain Entity bound to this schema, since there is no typed entity class.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Uses this class's copy constructor, so the copy keeps the VwSysSchemaInPackageSchema
		/// type.
		/// </summary>
		public override object Clone() {
			return new VwSysSchemaInPackageSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new VwSysSchemaInPackageSchema(this, true);
		}

		#endregion

	}

	#endregion

}
