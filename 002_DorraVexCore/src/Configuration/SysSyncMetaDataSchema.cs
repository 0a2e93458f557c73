/*
 * Builds the SysSyncMetaData schema. Each row pairs a local record id with a remote item id and
 * holds a schema name, store ids, a DateTime version, local and remote states, deleted flags,
 * extra parameters and an order number. InitializeColumns adds fourteen columns through virtual
 * factory methods, after the inherited ones. CreateEntity returns a typed SysSyncMetaData entity
 * rather than a plain Entity.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSyncMetaDataSchema

	/// <exclude/>
	public class SysSyncMetaDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSyncMetaDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSyncMetaDataSchema(SysSyncMetaDataSchema source)
			: base(source) {
		}

		public SysSyncMetaDataSchema(SysSyncMetaDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// The upper-case literal parses to the same Guid as a lower-case one. Each column
			// below repeats it as CreatedInSchemaUId and ModifiedInSchemaUId, so a new schema UId
			// must be copied into all fourteen columns.
			UId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D");
			Name = "SysSyncMetaData";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// The fourteen columns are appended in this order after the inherited ones. Removing a
			// line here drops that column even if its factory method remains.
			Columns.Add(CreateSyncSchemaNameColumn());
			Columns.Add(CreateLocalIdColumn());
			Columns.Add(CreateRemoteIdColumn());
			Columns.Add(CreateRemoteItemNameColumn());
			Columns.Add(CreateRemoteStoreIdColumn());
			Columns.Add(CreateCreatedInStoreIdColumn());
			Columns.Add(CreateModifiedInStoreIdColumn());
			Columns.Add(CreateVersionColumn());
			Columns.Add(CreateLocalStateColumn());
			Columns.Add(CreateRemoteStateColumn());
			Columns.Add(CreateIsLocalDeletedColumn());
			Columns.Add(CreateIsRemoteDeletedColumn());
			Columns.Add(CreateExtraParametersColumn());
			Columns.Add(CreateSchemaOrderColumn());
		}

		/// <summary>
		/// SyncSchemaName and LocalId are the only indexed columns, so searches by schema name and
		/// local id are backed by an index from this schema, while searches by RemoteId or the
		/// state columns are not.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSyncSchemaNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("46a8ffa4-6e03-5404-9ea3-cd2b22e4d628"),
				Name = "SyncSchemaName",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// LocalId is a Guid with no ReferenceSchemaUId, so the schema does not tie it to any one
		/// table.
		/// </summary>
		protected virtual EntitySchemaColumn CreateLocalIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("4a0ff09e-62cf-52d9-ba40-499511de2990"),
				Name = "LocalId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// RemoteId is unbounded text rather than a Guid, so a remote identifier of any form fits;
		/// it is not indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRemoteIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("8a1c2071-ae2e-573c-900e-1f8c02f9576c"),
				Name = "RemoteId",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateRemoteItemNameColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("b359b36a-87ae-503c-9225-d23c8cdfc2e8"),
				Name = "RemoteItemName",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// RemoteStoreId, CreatedInStoreId and ModifiedInStoreId are plain Guids with no
		/// ReferenceSchemaUId, so nothing in this schema checks them against another table.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRemoteStoreIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("04ade792-4f77-57d9-b0cc-993306c30a95"),
				Name = "RemoteStoreId",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCreatedInStoreIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("9fa3614a-0ab0-55e4-b64a-83e025f4484e"),
				Name = "CreatedInStoreId",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateModifiedInStoreIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("c9da00d6-dd2e-596a-881e-338184cfdf93"),
				Name = "ModifiedInStoreId",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Version is a DateTime rather than a counter, so comparing two versions means comparing
		/// timestamps.
		/// </summary>
		protected virtual EntitySchemaColumn CreateVersionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("4b6b3ab1-3c38-5dae-a8f7-8a34a11af25a"),
				Name = "Version",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// LocalState and RemoteState are bare integers; this schema gives no range or meaning for
		/// their values.
		/// </summary>
		protected virtual EntitySchemaColumn CreateLocalStateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("abff243a-efb3-57c1-8970-adc475a43b79"),
				Name = "LocalState",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateRemoteStateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("f09045c8-fd30-5f08-995e-5c6617d5ccee"),
				Name = "RemoteState",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// IsLocalDeleted and IsRemoteDeleted are separate flags, so a row can mark a deletion on
		/// one side while the other side's flag stays false.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsLocalDeletedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("ba74bbb7-6fd4-5bfd-90d7-2050a4b210b2"),
				Name = "IsLocalDeleted",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsRemoteDeletedColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("e84c0d18-5e09-5fc8-ad5b-27b9e83a8b17"),
				Name = "IsRemoteDeleted",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ExtraParameters is unbounded text, and this schema defines no format for it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateExtraParametersColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("de55d4b6-2136-5916-affb-8f0ca8b55476"),
				Name = "ExtraParameters",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// SchemaOrder is a plain integer; this schema sets no default or range for it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSchemaOrderColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("85064586-8f33-5511-ab86-31694463ef85"),
				Name = "SchemaOrder",
				CreatedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				ModifiedInSchemaUId = new Guid("909DA302-DE10-490E-8715-5B0F973F043D"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Unlike most schemas here, this one returns rows as the typed SysSyncMetaData entity,
			// so code that casts entities of this schema depends on this override.
			return new SysSyncMetaData(userConnection);
		}

		public override object Clone() {
			return new SysSyncMetaDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysSyncMetaDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
