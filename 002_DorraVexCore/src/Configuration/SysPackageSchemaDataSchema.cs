/*
 * Defines the entity schema named SysPackageSchemaData, a package element schema that adds six
 * columns: a lookup to a schema record, an install type, two binary columns, a NeedInstall flag
 * and a LastError text. Its UId is the ReferenceSchemaUId of the lookup in
 * SysPackageSchemaDataColumnSchema, so the two must change together. CreateEntity yields
 * SysPackageSchemaData objects, whose typed properties cover SysSchema, InstallType and Data, with
 * Data read and written as a stream.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysPackageSchemaDataSchema

	/// <exclude/>
	public class SysPackageSchemaDataSchema : SysBasePackageElementSchema
	{

		#region Constructors: Public

		public SysPackageSchemaDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysPackageSchemaDataSchema(SysPackageSchemaDataSchema source)
			: base(source) {
		}

		public SysPackageSchemaDataSchema(SysPackageSchemaDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Besides identifying this schema, this value is the CreatedInSchemaUId and
			// ModifiedInSchemaUId of each column below and the reference target of
			// SysPackageSchemaDataColumnSchema.
			UId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167");
			Name = "SysPackageSchemaData";
			// Same parent as SysPackageSqlScriptSchema; both classes derive from
			// SysBasePackageElementSchema.
			ParentSchemaUId = new Guid("BF346BE1-475D-4330-84FD-BEA156AC7783");
		}

		/// <summary>
		/// These six columns are appended after those the base element schema adds.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateInstallTypeColumn());
			Columns.Add(CreateDataColumn());
			Columns.Add(CreateFilterDataColumn());
			Columns.Add(CreateNeedInstallColumn());
			Columns.Add(CreateLastErrorColumn());
		}

		/// <summary>
		/// The only indexed column here. SysPackageSchemaData resolves the referenced record
		/// through LookupColumnEntities under the name "SysSchema" and clears its cached copy
		/// whenever SysSchemaId is set.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2eaeae02-5408-584f-b75d-047920f66533"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				ModifiedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateInstallTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("20ec4f43-6e73-5cc7-86b0-cf0639cb645d"),
				Name = "InstallType",
				CreatedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				ModifiedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Data and FilterData are both Binary; the entity class reaches Data through
		/// GetStreamValue and SetStreamValue rather than a typed column value.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("55b20b89-2c5f-5845-95db-23eeb40549e5"),
				Name = "Data",
				CreatedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				ModifiedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateFilterDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("fb4a6e54-9933-4bdf-9f89-bc5fea9073e8"),
				Name = "FilterData",
				CreatedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				ModifiedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// NeedInstall and LastError also appear in SysPackageSqlScriptSchema with the same names
		/// and types, but each schema gives them its own column UIds.
		/// </summary>
		protected virtual EntitySchemaColumn CreateNeedInstallColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("541a20c2-8a0e-43e8-9fc9-c0bec7475b73"),
				Name = "NeedInstall",
				CreatedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				ModifiedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLastErrorColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("a9f8ac44-6322-4346-9cc3-94786c7c353d"),
				Name = "LastError",
				CreatedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				ModifiedInSchemaUId = new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Records of this schema are built as SysPackageSchemaData objects.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysPackageSchemaData(userConnection);
		}

		public override object Clone() {
			// Returns the concrete type through the copy constructor.
			return new SysPackageSchemaDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Passes true so the base takes the shallow clone path.
			return new SysPackageSchemaDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
