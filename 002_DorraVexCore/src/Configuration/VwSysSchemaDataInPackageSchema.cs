/*
 * Describes the VwSysSchemaDataInPackage view on top of the base entity schema, with no columns
 * added here. It sets only the identity and parent, and it binds generic entities to itself.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysSchemaDataInPackageSchema

	/// <summary>
	/// Schema of the view of the schema data of packages (VwSysSchemaDataInPackage view).
	/// </summary>
	[IsDBView]
	public class VwSysSchemaDataInPackageSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public VwSysSchemaDataInPackageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysSchemaDataInPackageSchema(VwSysSchemaDataInPackageSchema source)
			: base(source) {
		}

		public VwSysSchemaDataInPackageSchema(VwSysSchemaDataInPackageSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Written in upper case; the letter case of a Guid string does not change its value.
			UId = new Guid("58E1EA45-0642-4E35-B0CC-5C00627529D7");
			Name = "VwSysSchemaDataInPackage";
			// Same parent id as the other SysBaseEntitySchema descendants in this namespace.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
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
		/// Uses this class's copy constructor, so the copy keeps the VwSysSchemaDataInPackageSchema
		/// type.
		/// </summary>
		public override object Clone() {
			return new VwSysSchemaDataInPackageSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new VwSysSchemaDataInPackageSchema(this, true);
		}

		#endregion

	}

	#endregion

}
