/*
 * Defines the SysPackageHierarchy schema, whose rows hold a base package, a package it depends on,
 * an integer Level and the workspace the row belongs to. Its columns come after the base columns
 * through overridable factories, and three of them are indexed lookups. No typed entity class is
 * used, so CreateEntity returns a plain Entity bound to this schema, and callers reach values by
 * column name. The clone methods rebuild the schema through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageHierarchySchema

	/// <summary>
	/// Schema of the packages that each package of a workspace depends on, with their level (SysPackageHierarchy table).
	/// </summary>
	public class SysPackageHierarchySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysPackageHierarchySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageHierarchySchema(SysPackageHierarchySchema source)
			: base(source) {
		}

		public SysPackageHierarchySchema(SysPackageHierarchySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("42f9648a-f518-42e8-a680-3ace45689359");
			Name = "SysPackageHierarchy";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// The workspace column is added last, after the two package lookups and Level.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateBaseSysPackageColumn());
			Columns.Add(CreateDependOnPackageColumn());
			Columns.Add(CreateLevelColumn());
			Columns.Add(CreateSysWorkspaceColumn());
		}

		/// <summary>
		/// BaseSysPackage and DependOnPackage share one ReferenceSchemaUId, so both point at rows
		/// of the same schema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateBaseSysPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("38c9f6dc-6420-51bf-8259-9278b6af8479"),
				Name = "BaseSysPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				ModifiedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDependOnPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e9ee907f-6065-5b5c-8968-93bcc2086351"),
				Name = "DependOnPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				ModifiedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// An integer column with no reference and no index. This schema sets no range or default
		/// for it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateLevelColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("3261304e-d1b9-5dfb-b899-f0f104ba4c86"),
				Name = "Level",
				CreatedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				ModifiedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// An indexed lookup whose reference schema UId differs from the one used by the two
		/// package lookups.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysWorkspaceColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e412f50f-0182-5163-8a6c-7b7a6a44e44b"),
				Name = "SysWorkspace",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				ModifiedInSchemaUId = new Guid("42f9648a-f518-42e8-a680-3ace45689359"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// There is no dedicated entity type, so this builds a generic Entity and assigns this
		/// schema to it. Values are then read and written by column name, for example "Level".
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysPackageHierarchySchema(this);
		}

		/// <summary>
		/// Passes isShallowClone as true, while Clone above uses the one-argument copy constructor.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysPackageHierarchySchema(this, true);
		}

		#endregion

	}

	#endregion

}
