/*
 * Defines the SysPackageDependency schema, whose rows link a package to a package it depends on
 * and store the version of that dependency as text. Both package links are indexed lookups with
 * the same reference schema UId, and only their names and column UIds differ. The columns come
 * after the base columns through overridable factories, and CreateEntity returns a typed
 * SysPackageDependency.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageDependencySchema

	/// <exclude/>
	public class SysPackageDependencySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPackageDependencySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageDependencySchema(SysPackageDependencySchema source)
			: base(source) {
		}

		public SysPackageDependencySchema(SysPackageDependencySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e");
			Name = "SysPackageDependency";
			// This is the lowercase spelling of the parent UId that other schemas here write in
			// upper case. Guid parsing ignores case, so both name the same parent.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// Column order follows the Add calls: the owning package, the package it depends on, then
		/// the required version.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysPackageColumn());
			Columns.Add(CreateDependOnPackageColumn());
			Columns.Add(CreateDependOnPackageVersionColumn());
		}

		protected virtual EntitySchemaColumn CreateSysPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("3ad927b0-afe5-5900-b265-35f938381055"),
				Name = "SysPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e"),
				ModifiedInSchemaUId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Uses the same ReferenceSchemaUId as the SysPackage column, so both ends of a dependency
		/// are rows of one schema. Only Name and the column UId tell them apart.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDependOnPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("5ab7de41-dfe6-54e5-90ee-c2d61829d344"),
				Name = "DependOnPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e"),
				ModifiedInSchemaUId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A plain MediumText column with no reference, so nothing in this schema ties the version
		/// text to the package row's own Version value.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDependOnPackageVersionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("0fd13f13-4e09-5f22-9dce-ac1556117cd5"),
				Name = "DependOnPackageVersion",
				CreatedInSchemaUId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e"),
				ModifiedInSchemaUId = new Guid("16e4e4cb-df27-4968-b6aa-53fb05a4930e"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackageDependency(userConnection);
		}

		public override object Clone() {
			return new SysPackageDependencySchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysPackageDependencySchema(this, true);
		}

		#endregion

	}

	#endregion

}
