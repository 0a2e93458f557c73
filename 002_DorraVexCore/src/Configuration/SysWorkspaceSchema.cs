/*
 * Defines the SysWorkspace entity schema as a lookup-based schema with eight added columns, and it
 * creates typed SysWorkspace entities. InitializeProperties sets the schema's identity and parent.
 * InitializeColumns then appends one column per virtual factory method, after whatever the base
 * lookup schema adds. The schema UId is repeated as a literal in every column's CreatedInSchemaUId
 * and ModifiedInSchemaUId, so all of these values must change together.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysWorkspaceSchema

	/// <exclude/>
	public class SysWorkspaceSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		/// <summary>
		/// Builds a fresh schema bound to the given manager and leaves all further setup to the
		/// base constructor.
		/// </summary>
		public SysWorkspaceSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		/// <summary>
		/// Copy constructor used by Clone. Everything is forwarded to the base copy constructor,
		/// because this class keeps no fields of its own.
		/// </summary>
		public SysWorkspaceSchema(SysWorkspaceSchema source)
			: base(source) {
		}

		/// <summary>
		/// Copy constructor used by CloneShallow with isShallowClone set to true. The flag is
		/// passed through unchanged, and its effect is decided by the base class.
		/// </summary>
		public SysWorkspaceSchema(SysWorkspaceSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so the UId, Name and parent assigned below replace any values the
		/// base sets instead of being replaced by them.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This value is also the ReferenceSchemaUId of the SysWorkspace lookup column in
			// VwSysSchemaInWorkspaceSchema, so changing it breaks that column's link to this
			// schema.
			UId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292");
			Name = "SysWorkspace";
			// This parent id differs from the one shared by VwSSPSysAdminUnitSchema and
			// VwSysPackageDependenciesSchema, even though those also derive from
			// SysBaseLookupSchema.
			ParentSchemaUId = new Guid("11ab4bcb-9b23-4b6d-9c86-520fae925d75");
		}

		/// <summary>
		/// Base columns come first, then these eight in the listed order, because the order of the
		/// Add calls fixes their position in Columns. Each factory is virtual, so a subclass can
		/// replace a single column without rewriting this list.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateIsDefaultColumn());
			Columns.Add(CreateNumberColumn());
			Columns.Add(CreateVersionColumn());
			Columns.Add(CreateRepositoryUriColumn());
			Columns.Add(CreateWorkingCopyPathColumn());
			Columns.Add(CreateRepositoryRevisionNumberColumn());
			// This is the only lookup among the added columns: it references another schema
			// instead of storing a plain value.
			Columns.Add(CreateBuildODataStartedColumn());
			Columns.Add(CreateAssemblyDataColumn());
		}

		/// <summary>
		/// Each factory builds its column against this schema and resolves the data type by name
		/// through DataValueTypeManager. A misspelled type name therefore shows up at run time, not
		/// at compile time.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsDefaultColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("acda29a2-abae-5fa3-ad24-25873cfbbcb0"),
				Name = "IsDefault",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Number and Version below both use the Integer type and differ only in name and column
		/// UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateNumberColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("00249c70-9cea-528d-8850-40f6d5c05852"),
				Name = "Number",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateVersionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("fb53d2ce-3972-57a7-96af-5f2e432febbc"),
				Name = "Version",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// RepositoryUri and WorkingCopyPath are stored as MaxSizeText, not as the MediumText used
		/// for text columns in the other schemas here.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRepositoryUriColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("be4c39ba-0fca-5896-b1ff-6f3492c9b84a"),
				Name = "RepositoryUri",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateWorkingCopyPathColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("bf3bf6eb-a844-50ea-9a18-91e77ae89cf6"),
				Name = "WorkingCopyPath",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateRepositoryRevisionNumberColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("4559947d-aa86-555f-bbe2-ba19decc8f83"),
				Name = "RepositoryRevisionNumber",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Unlike the other factories, a lookup column also sets ReferenceSchemaUId and
		/// EntitySchemaManagerName, which name the referenced schema and the manager that holds it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateBuildODataStartedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("cfb4c73d-16ad-5751-9b0a-31f3627cba11"),
				Name = "BuildODataStarted",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The final column holds raw bytes through the Binary value type.
		/// </summary>
		protected virtual EntitySchemaColumn CreateAssemblyDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("06b8fa77-f8e6-5678-92b6-72cd6ed35069"),
				Name = "AssemblyData",
				CreatedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				ModifiedInSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysWorkspace entity, whereas the view schemas in this namespace attach
		/// themselves to a plain Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysWorkspace(userConnection);
		}

		/// <summary>
		/// Goes through this class's own copy constructor, so the copy keeps the SysWorkspaceSchema
		/// runtime type.
		/// </summary>
		public override object Clone() {
			return new SysWorkspaceSchema(this);
		}

		/// <summary>
		/// Same as Clone, but passes true for isShallowClone.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysWorkspaceSchema(this, true);
		}

		#endregion

	}

	#endregion

}
