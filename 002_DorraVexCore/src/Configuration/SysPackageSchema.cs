/*
 * Defines the entity schema named SysPackage: its identity, its parent schema and twelve column
 * definitions of its own with fixed identifiers. The overridden Initialize methods set UId, Name
 * and ParentSchemaUId, choose the primary display column and add the columns after those of the
 * base. Each column comes from its own virtual factory method, so a subclass can replace one
 * column definition by overriding only that method. CreateEntity ties the schema to the SysPackage
 * entity class, and Clone and CloneShallow rebuild the schema through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageSchema

	/// <exclude/>
	public class SysPackageSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		/// <summary>
		/// The body is empty; the schema's identity and columns are set only in the overridden
		/// Initialize methods below, not here.
		/// </summary>
		public SysPackageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		/// <summary>
		/// Copy constructor used by Clone; how much of the source is carried over is decided by the
		/// base class.
		/// </summary>
		public SysPackageSchema(SysPackageSchema source)
			: base(source) {
		}

		/// <summary>
		/// Used by CloneShallow with isShallowClone set to true; the flag is passed to the base
		/// unchanged for it to act on.
		/// </summary>
		public SysPackageSchema(SysPackageSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base call comes first so the three values assigned here replace whatever the base
		/// set. The UId assigned here is the same value that every column below records as
		/// CreatedInSchemaUId and ModifiedInSchemaUId, so changing it means changing all of them.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871");
			Name = "SysPackage";
			// SysPersistentStoreSchema, SysPrcElMIHistoryLogSchema and
			// SysPackageSchemaDataColumnSchema use the same parent; the last two write it in lower
			// case, which Guid parsing ignores, so all four hold one value.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializePrimaryDisplayColumn() {
			base.InitializePrimaryDisplayColumn();
			// The Name column object is created here rather than in InitializeColumns; this
			// instance becomes the display column and is the one later added to Columns.
			PrimaryDisplayColumn = CreateNameColumn();
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Columns are appended after the base columns in the order written here; each comes
			// from a separate virtual factory.
			Columns.Add(CreateUIdColumn());
			// Adds the PrimaryDisplayColumn instance instead of calling CreateNameColumn a second
			// time, so the Name column appears once and is the display column; this expects
			// InitializePrimaryDisplayColumn to have assigned it before columns are added.
			Columns.Add(PrimaryDisplayColumn);
			Columns.Add(CreateDescriptionColumn());
			Columns.Add(CreateVersionColumn());
			Columns.Add(CreateMaintainerColumn());
			Columns.Add(CreatePositionColumn());
			Columns.Add(CreateInstallTypeColumn());
			Columns.Add(CreateSysWorkspaceColumn());
			Columns.Add(CreateSysRepositoryColumn());
			Columns.Add(CreateRepositoryRevisionNumberColumn());
			Columns.Add(CreateIsLockedColumn());
			Columns.Add(CreateIsChangedColumn());
		}

		/// <summary>
		/// UId, Name and the SysWorkspace lookup are the only columns of this schema marked
		/// IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateUIdColumn() {
			// Each factory resolves its data value type from DataValueTypeManager by a name
			// string, here "Guid"; the column UId, both schema UIds and CreatedInPackageId are
			// fixed, so every call yields an equal definition.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("3dc5b0c3-b3c7-5d84-8fb7-fe0d4dc8de0e"),
				Name = "UId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Text")) {
				UId = new Guid("154e4062-4080-5426-9ee6-0308329e988c"),
				Name = "Name",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDescriptionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("94b25028-d481-5c02-8b33-c79f02338a7c"),
				Name = "Description",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Version is MediumText, so any comparison made on this column is between strings, not
		/// numbers.
		/// </summary>
		protected virtual EntitySchemaColumn CreateVersionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("3c52da4a-b591-5918-859b-01939df6504c"),
				Name = "Version",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateMaintainerColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("1a749017-f3ca-5ace-b9da-3ed28d7871df"),
				Name = "Maintainer",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("29304e6b-3bf9-5112-be7a-e62c7d67603e"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// InstallType is a plain Integer, as in SysPackageSchemaDataSchema and
		/// SysPackageSqlScriptSchema; this definition puts no range on its values.
		/// </summary>
		protected virtual EntitySchemaColumn CreateInstallTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("8e21d32d-5a47-5412-8e80-c62362fc8670"),
				Name = "InstallType",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// For a lookup, ReferenceSchemaUId names the referenced schema and EntitySchemaManagerName
		/// the manager that holds it; both lookups of this schema use SystemEntitySchemaManager.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysWorkspaceColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("b3d4f37b-1ab6-5841-bd10-125b280e0a31"),
				Name = "SysWorkspace",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A lookup like SysWorkspace, but not marked IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysRepositoryColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7b8d899e-40bf-4430-9665-908f653acf41"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("78628876-c165-545a-9504-5ae41f0ce990"),
				Name = "SysRepository",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// RepositoryRevisionNumber is an Integer column that this schema keeps apart from the text
		/// Version column.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRepositoryRevisionNumberColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("fec05fc2-8410-544c-9b94-e172a480c0cb"),
				Name = "RepositoryRevisionNumber",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// IsLocked and IsChanged are Boolean columns; neither definition sets a default value.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsLockedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("64c7cc73-b1cc-5696-bf4d-7f746261ade2"),
				Name = "IsLocked",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsChangedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("06655f36-564d-5297-9255-9a0408e23e97"),
				Name = "IsChanged",
				CreatedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				ModifiedInSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Records of this schema are built as SysPackage objects; changing this changes the
		/// runtime type of every entity the schema creates.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackage(userConnection);
		}

		public override object Clone() {
			// Returns the concrete SysPackageSchema type through the copy constructor.
			return new SysPackageSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true so the base takes the shallow clone path.
			return new SysPackageSchema(this, true);
		}

		#endregion

	}

	#endregion

}
