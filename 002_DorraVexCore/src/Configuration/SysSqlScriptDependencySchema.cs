/*
 * Builds the SysSqlScriptDependency schema, a link table of two lookup columns that both point at
 * the same referenced script schema, so each row pairs one script with another. The framework
 * fills the schema's identity through InitializeProperties and its columns through
 * InitializeColumns. CreateEntity, Clone and CloneShallow then hand out rows and copies of the
 * finished schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSqlScriptDependencySchema

	/// <summary>
	/// Schema of the SQL scripts that an SQL script of a package depends on (SysSqlScriptDependency table).
	/// </summary>
	public class SysSqlScriptDependencySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSqlScriptDependencySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSqlScriptDependencySchema(SysSqlScriptDependencySchema source)
			: base(source) {
		}

		public SysSqlScriptDependencySchema(SysSqlScriptDependencySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("59b473c1-b952-4f6c-b6e3-285cedf4f31c");
			Name = "SysSqlScriptDependency";
			// The Guid parser ignores letter case, so this upper-case value is the same parent UId
			// that the other schemas here write in lower case.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// SysSqlScript goes in first and DependOnSqlScript second. Both use the same
			// ReferenceSchemaUId, so only the column name tells which script depends on which, and
			// swapping the values in a row reverses that dependency.
			Columns.Add(CreateSysSqlScriptColumn());
			Columns.Add(CreateDependOnSqlScriptColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSqlScriptColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("5c98acfc-fd44-5e32-9deb-d23f5373d0f1"),
				Name = "SysSqlScript",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("59b473c1-b952-4f6c-b6e3-285cedf4f31c"),
				ModifiedInSchemaUId = new Guid("59b473c1-b952-4f6c-b6e3-285cedf4f31c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDependOnSqlScriptColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("d06ec721-ade7-4d80-b187-059f61168f9d"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("3821c15b-a418-5fcc-8e93-539c65832905"),
				Name = "DependOnSqlScript",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("59b473c1-b952-4f6c-b6e3-285cedf4f31c"),
				ModifiedInSchemaUId = new Guid("59b473c1-b952-4f6c-b6e3-285cedf4f31c"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Rows come back as a plain Entity bound to this schema, not as a typed subclass.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysSqlScriptDependencySchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSqlScriptDependencySchema(this, true);
		}

		#endregion

	}

	#endregion

}
