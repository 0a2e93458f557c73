/*
 * Describes the table of dependency records that tie a client unit schema, held as a lookup, to
 * another schema given by its UId and manager name. The identity and parent are fixed Guids set
 * after the base initialization. InitializeColumns appends seven columns, and each comes from a
 * virtual factory that stamps this schema's own UId as where it was created and modified.
 * CreateEntity hands out the typed SysClientUnitSchemaDependency, whose column-name strings match
 * the columns declared here.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysClientUnitSchemaDependencySchema

	/// <exclude/>
	public class SysClientUnitSchemaDependencySchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysClientUnitSchemaDependencySchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysClientUnitSchemaDependencySchema(SysClientUnitSchemaDependencySchema source)
			: base(source) {
		}

		public SysClientUnitSchemaDependencySchema(SysClientUnitSchemaDependencySchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The parent UId 1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0 is also set by
		/// SysClientUnitSchemaSourceSchema and SysEntityOperationGranteeSchema.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404");
			Name = "SysClientUnitSchemaDependency";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// Appended after the inherited columns: first the SysSchema lookup, then the record's own
		/// UId and Name, then its created and modified schema UIds, and last the target SchemaUId
		/// and ManagerName.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateUIdColumn());
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateCreatedInSchemaUIdColumn());
			Columns.Add(CreateModifiedInSchemaUIdColumn());
			Columns.Add(CreateSchemaUIdColumn());
			Columns.Add(CreateManagerNameColumn());
		}

		/// <summary>
		/// SysClientUnitSchemaDependency.SysSchema resolves its value with
		/// LookupColumnEntities.GetEntity("SysSchema"), so renaming this column breaks that
		/// property. The column references the same schema UId as the SysSchema column of
		/// SysClientUnitSchemaSourceSchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c2339c96-2608-526e-bbbb-463bf87de05d"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Unlike SysSchema, the record's UId and the two schema-tracking columns are plain Guid
		/// columns with no index.
		/// </summary>
		protected virtual EntitySchemaColumn CreateUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("d51fb1db-f239-590d-95f8-6c1f5454ccda"),
				Name = "UId",
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Name and ManagerName use MediumText, and the entity reads both through
		/// GetTypedColumnValue&lt;string&gt;.
		/// </summary>
		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("4c00a610-8ec8-52e5-90f8-172db301744e"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCreatedInSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("1f1a23b2-a274-544a-b8d7-81fa5f4843bf"),
				Name = "CreatedInSchemaUId",
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateModifiedInSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("64590fc8-a64a-52e2-8f11-ca5b648b25e4"),
				Name = "ModifiedInSchemaUId",
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The schema depended on is held as a bare Guid plus a manager name rather than as a
		/// lookup, so nothing here ties it to rows of a particular table.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("3eff3d2a-d5e7-5462-bbf2-c7b97e0a7284"),
				Name = "SchemaUId",
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateManagerNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("6d7fe97a-0ccd-57f2-a96d-b2e2fd4dc124"),
				Name = "ManagerName",
				CreatedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				ModifiedInSchemaUId = new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed entity, whose constructor sets SchemaName to
		/// "SysClientUnitSchemaDependency" to match the Name given in InitializeProperties.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysClientUnitSchemaDependency(userConnection);
		}

		/// <summary>
		/// Clone and CloneShallow rebuild this type so copies keep its overridden column factories.
		/// </summary>
		public override object Clone() {
			return new SysClientUnitSchemaDependencySchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysClientUnitSchemaDependencySchema(this, true);
		}

		#endregion

	}

	#endregion

}
