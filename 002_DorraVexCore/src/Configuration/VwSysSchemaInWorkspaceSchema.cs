/*
 * Describes the VwSysSchemaInWorkspace view as ten columns on top of the base entity schema. Three
 * of them are weak, indexed lookups to other schemas; the rest are plain Guid, text and Boolean
 * values. It is also the C# base of VwSysEntitySchemaInWorkspaceSchema, which inherits all ten
 * columns through InitializeColumns and may replace any of them by overriding the virtual
 * factories. Entities are generic and bound to the schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: VwSysSchemaInWorkspaceSchema

	/// <summary>
	/// Schema of the view of the schemas of the packages of each workspace (VwSysSchemaInWorkspace view).
	/// </summary>
	[IsDBView]
	public class VwSysSchemaInWorkspaceSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public VwSysSchemaInWorkspaceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public VwSysSchemaInWorkspaceSchema(VwSysSchemaInWorkspaceSchema source)
			: base(source) {
		}

		public VwSysSchemaInWorkspaceSchema(VwSysSchemaInWorkspaceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so the identity set here replaces the base's values.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This value is reused as the ParentSchemaUId of VwSysEntitySchemaInWorkspaceSchema
			// and repeated in every column's created and modified ids below. Changing it means
			// updating all of them.
			UId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868");
			Name = "VwSysSchemaInWorkspace";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// Base columns first, then these ten in order. A subclass that calls this base method gets
		/// them before any columns it adds itself.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateUIdColumn());
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateManagerNameColumn());
			Columns.Add(CreateParentColumn());
			Columns.Add(CreateExtendParentColumn());
			Columns.Add(CreateIsChangedColumn());
			Columns.Add(CreateNeedUpdateSourceCodeColumn());
			Columns.Add(CreateSysPackageColumn());
			Columns.Add(CreatePackageUIdColumn());
			Columns.Add(CreateSysWorkspaceColumn());
		}

		/// <summary>
		/// A column named UId that holds a Guid value. It is separate from the schema's own UId
		/// property set in InitializeProperties.
		/// </summary>
		protected virtual EntitySchemaColumn CreateUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("ab1bf5e1-2a20-5bf8-b2c0-cd38dc47bec0"),
				Name = "UId",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Name and ManagerName below are both MediumText and differ only in name and column UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("4ff25993-b567-563b-a14e-886aadf094ac"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateManagerNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("6bb6e45b-25a3-55bf-a862-40de948240ce"),
				Name = "ManagerName",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A lookup resolved through SystemEntitySchemaManager and flagged both IsWeakReference and
		/// IsIndexed, like the SysPackage and SysWorkspace columns.
		/// </summary>
		protected virtual EntitySchemaColumn CreateParentColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("a7dfb7b8-b243-5968-9e3a-5f386945e9ac"),
				Name = "Parent",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ExtendParent, IsChanged and NeedUpdateSourceCode are plain Boolean flags without
		/// reference or index settings.
		/// </summary>
		protected virtual EntitySchemaColumn CreateExtendParentColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("a9f94ecd-6ef5-5554-9bd5-b47a5bb7ca50"),
				Name = "ExtendParent",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsChangedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("adf19507-d695-588e-baa8-13b6ab43cd98"),
				Name = "IsChanged",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNeedUpdateSourceCodeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("62f5fa64-ddd2-5402-b7a2-e5daf42f6fac"),
				Name = "NeedUpdateSourceCode",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup to a package schema. PackageUId below stores a Guid next to it as a plain value,
		/// with no reference attached.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("a73901dd-5dea-5c2e-849e-c7113d63f002"),
				Name = "SysPackage",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Holds a plain Guid with no ReferenceSchemaUId, so nothing ties it to the SysPackage
		/// lookup.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePackageUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("a8bcd141-7ac8-57f6-8392-136a2473ed8f"),
				Name = "PackageUId",
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The ReferenceSchemaUId equals the UId set in SysWorkspaceSchema.InitializeProperties, so
		/// this lookup points at the SysWorkspace schema. It is a weak reference and indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysWorkspaceColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2abd8a15-a6e5-5fc9-90ff-5c839ab04bd7"),
				Name = "SysWorkspace",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				ModifiedInSchemaUId = new Guid("4fe60977-c711-48b2-8499-1cebbecf7868"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A plain Entity bound to this schema, because there is no typed entity class.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Builds this exact type. Subclasses such as VwSysEntitySchemaInWorkspaceSchema override
		/// Clone to keep their own type.
		/// </summary>
		public override object Clone() {
			return new VwSysSchemaInWorkspaceSchema(this);
		}

		/// <summary>
		/// Same as Clone, but passes true for isShallowClone to the base copy constructor.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new VwSysSchemaInWorkspaceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
