/*
 * Defines a value list with two items, BeforePackage (0) and AfterPackage (1). Each override calls
 * its base version first, then sets this list's identity or appends its items. Flags and
 * AutoValues are false, and each item gives its Value explicitly.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	
	#region Class: SysPackageSqlScriptInstallTypeSchema

	/// <exclude/>
	public class SysPackageSqlScriptInstallTypeSchema : ValueListSchema
	{
		
		public SysPackageSqlScriptInstallTypeSchema(ValueListSchemaManager valueListSchemaManager) : 
				base(valueListSchemaManager) {
		}

		public SysPackageSqlScriptInstallTypeSchema(SysPackageSqlScriptInstallTypeSchema source, bool isShallowClone) : 
				base(source, isShallowClone) {
		}

		
		public SysPackageSqlScriptInstallTypeSchema(SysPackageSqlScriptInstallTypeSchema source) : 
				base(source) {
		}

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("{62BCB208-2504-4935-BC86-5852B9E316DA}");
			Name = "SysPackageSqlScriptInstallType";
			ParentSchemaUId = new Guid("ffd66d1f-f7a2-4812-88bf-7df6ddb90753");
			CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			Flags = false;
			AutoValues = false;
		}

		/// <summary>
		/// Items are appended after the base items, in order, so BeforePackage is added before
		/// AfterPackage.
		/// </summary>
		protected override void InitializeItems() {
			base.InitializeItems();
			Items.Add(new ValueListSchemaItem {
				Name = "BeforePackage",
				Value = 0,
			});
			Items.Add(new ValueListSchemaItem {
				Name = "AfterPackage",
				Value = 1,
			});
		}
	}
	#endregion
}
