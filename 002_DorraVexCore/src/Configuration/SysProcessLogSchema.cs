/*
 * Describes the SysProcessLog table, holding for each row a name, the schema, package and version
 * involved, start and completion times, status, owner, error text and client address.
 * InitializeColumns appends thirteen columns after the base ones, each from its own protected
 * virtual factory, so a subclass changes one column by overriding its factory. Five of them are
 * Lookups resolved through SystemEntitySchemaManager, and one of those, Parent, points back at
 * this same schema. Rows are plain Entity objects bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessLogSchema

	/// <summary>
	/// Schema of the log of process runs (SysProcessLog table).
	/// </summary>
	public class SysProcessLogSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessLogSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessLogSchema(SysProcessLogSchema source)
			: base(source) {
		}

		public SysProcessLogSchema(SysProcessLogSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2");
			Name = "SysProcessLog";
			// Upper-case spelling of the same parent UId written in lower case elsewhere; Guid
			// parsing ignores case.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// The order here is the order in Columns after the base columns. Each factory is called
		/// once per initialization, so an overriding factory supplies the only instance of that
		/// column.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateParentColumn());
			Columns.Add(CreateSysWorkspaceColumn());
			Columns.Add(CreatePackageUIdColumn());
			Columns.Add(CreatePackageNameColumn());
			Columns.Add(CreateVersionColumn());
			Columns.Add(CreateStartDateColumn());
			Columns.Add(CreateCompleteDateColumn());
			Columns.Add(CreateStatusColumn());
			Columns.Add(CreateOwnerColumn());
			Columns.Add(CreateErrorDescriptionColumn());
			Columns.Add(CreateClientIPColumn());
		}

		/// <summary>
		/// A plain MediumText Name. This schema does not make it the primary display column, unlike
		/// SysRepositorySchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("9b61134a-9fcb-5785-9858-42daaa5cdfd9"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Like the other four Lookups here, it is both weak and indexed and names
		/// SystemEntitySchemaManager as the manager that resolves its ReferenceSchemaUId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("d006a323-aec1-58a4-a08c-354bc7df0150"),
				Name = "SysSchema",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ReferenceSchemaUId equals this schema's own UId, so Parent links one log row to another
		/// row of the same table and rows can nest.
		/// </summary>
		protected virtual EntitySchemaColumn CreateParentColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("edb9d5eb-50cc-5198-9f43-713f04dea52e"),
				Name = "Parent",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysWorkspaceColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7f9653ec-2e91-4aaa-a065-7b1d46edd292"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("6531b2be-9625-5f04-a87f-34c67588bbda"),
				Name = "SysWorkspace",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The package is kept as a bare Guid plus the separate PackageName text, not as a Lookup,
		/// so neither value is resolved through a reference schema.
		/// </summary>
		protected virtual EntitySchemaColumn CreatePackageUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("acd6d97d-a676-574f-a1f5-92ce4e51a044"),
				Name = "PackageUId",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePackageNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("fb6d6362-2fee-501e-a335-aa64ae90a7e2"),
				Name = "PackageName",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Version is a plain Integer, and nothing in the schema ties it to the package columns.
		/// </summary>
		protected virtual EntitySchemaColumn CreateVersionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("412a4542-2f62-5c96-b34b-db2c981f4dcd"),
				Name = "Version",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// StartDate and CompleteDate are separate DateTime columns; the schema itself does not
		/// require CompleteDate to follow StartDate or to be filled.
		/// </summary>
		protected virtual EntitySchemaColumn CreateStartDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("2af333a4-b8c6-5f01-89db-2040821d19bc"),
				Name = "StartDate",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCompleteDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("03bd8442-be7f-5298-bb1c-c758d9c38651"),
				Name = "CompleteDate",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Its ReferenceSchemaUId is the UId that SysProcessStatusSchema gives itself, so status
		/// values are rows of that lookup table.
		/// </summary>
		protected virtual EntitySchemaColumn CreateStatusColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("dc1e2217-9af0-4216-935b-ace805adc929"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2e4f2110-bf39-55db-ba3f-5b9159b1a300"),
				Name = "Status",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// References the same schema UId as the Contact column of SysProfileDataSchema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateOwnerColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("85506f7e-86be-5261-988d-131e23a5f97a"),
				Name = "Owner",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Uses MaxSizeText, unlike the MediumText columns Name, PackageName and ClientIP.
		/// </summary>
		protected virtual EntitySchemaColumn CreateErrorDescriptionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("f4d394ce-6b61-50dd-9f43-174bbfe6e5c6"),
				Name = "ErrorDescription",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The client address is stored as MediumText, not as an address-specific type, so the
		/// schema does not check its format.
		/// </summary>
		protected virtual EntitySchemaColumn CreateClientIPColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("6ad58994-2c29-501d-961d-cfda50e37add"),
				Name = "ClientIP",
				CreatedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				ModifiedInSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns an untyped Entity with Schema set to this instance, so columns are reached by
		/// name rather than through typed properties.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		/// <summary>
		/// Clone uses the one-argument copy constructor, while CloneShallow passes isShallowClone
		/// as true; what differs between the two is decided in the base class.
		/// </summary>
		public override object Clone() {
			return new SysProcessLogSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessLogSchema(this, true);
		}

		#endregion

	}

	#endregion

}
