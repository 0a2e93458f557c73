/*
 * Describes a database view as an entity schema. InitializeProperties sets fixed identity values
 * over the base defaults. CreateEntity and the two clone methods then hand out objects bound to
 * this schema type.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysSqlScriptInPackageSchema

	/// <summary>
	/// Schema of the view of the SQL scripts of packages (VwSysSqlScriptInPackage view).
	/// </summary>
	[IsDBView]
	public class VwSysSqlScriptInPackageSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public VwSysSqlScriptInPackageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysSqlScriptInPackageSchema(VwSysSqlScriptInPackageSchema source)
			: base(source) {
		}

		public VwSysSqlScriptInPackageSchema(VwSysSqlScriptInPackageSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			// The base call runs first so that the three assignments below overwrite whatever it
			// set.
			base.InitializeProperties();
			UId = new Guid("3b22f861-0501-4221-b705-3daedc216df1");
			Name = "VwSysSqlScriptInPackage";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// The new entity is bound to this very schema instance rather than to a copy of it.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new VwSysSqlScriptInPackageSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true through to the base copy constructor, while Clone uses the one-argument
			// form.
			return new VwSysSqlScriptInPackageSchema(this, true);
		}

		#endregion

	}

	#endregion

}
