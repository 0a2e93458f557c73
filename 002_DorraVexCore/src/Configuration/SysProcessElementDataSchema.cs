/*
 * Defines the SysProcessElementData entity schema, which ties a per-element row to a
 * SysProcessData row through the SysProcess lookup. It also stores a Binary PropertiesData column,
 * SchemaElementUId and SchemaUId Guids, and Status and Owner lookups. InitializeColumns appends
 * these six columns after the base ones through virtual factories. CreateEntity returns the typed
 * SysProcessElementData entity, whose SysProcess and PropertiesData properties work on the columns
 * of the same names.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessElementDataSchema

	/// <exclude/>
	public class SysProcessElementDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessElementDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessElementDataSchema(SysProcessElementDataSchema source)
			: base(source) {
		}

		public SysProcessElementDataSchema(SysProcessElementDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0");
			Name = "SysProcessElementData";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysProcessColumn());
			Columns.Add(CreatePropertiesDataColumn());
			Columns.Add(CreateSchemaElementUIdColumn());
			Columns.Add(CreateSchemaUIdColumn());
			Columns.Add(CreateStatusColumn());
			Columns.Add(CreateOwnerColumn());
		}

		protected virtual EntitySchemaColumn CreateSysProcessColumn() {
			// The reference UId is the UId of SysProcessDataSchema, so each row's SysProcess value
			// names one SysProcessData record. The column is indexed, which serves fetching all
			// element rows of one process. It is not weak, unlike the SysProcess column in
			// SysProcessElementLogSchema.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("35db7a28-0df7-4ec9-9019-02ab1b2d9954"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c44fa76b-e912-5ec8-8031-f43c073f13af"),
				Name = "SysProcess",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePropertiesDataColumn() {
			// SysProcessElementData.PropertiesData reads and writes this column as a Stream
			// through GetStreamValue and SetStreamValue.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("6bc29719-baa4-543b-9804-5b2b717d1c4e"),
				Name = "PropertiesData",
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSchemaElementUIdColumn() {
			// SchemaElementUId and SchemaUId are plain Guids without reference schemas, so nothing
			// in this schema ties them to an element or schema record.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("55621fe6-ab4b-41c8-a9a7-7f5da6d31214"),
				Name = "SchemaElementUId",
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("488af845-b74c-49e3-99b7-bdbe104f6725"),
				Name = "SchemaUId",
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStatusColumn() {
			// Status and Owner reuse the reference schemas of the matching SysProcessData columns,
			// so an element row and its process row draw values from the same records. Neither
			// column is indexed here.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("dc1e2217-9af0-4216-935b-ace805adc929"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("7ef5fc3a-2d2d-420c-87ef-2d977084c81b"),
				Name = "Status",
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateOwnerColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("49279841-4cbf-4f03-8fa1-a51cb1d8ffff"),
				Name = "Owner",
				CreatedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				ModifiedInSchemaUId = new Guid("a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// The typed entity adds SysProcessId with a cached SysProcess lookup, which is cleared
			// whenever SysProcessId is set, plus the PropertiesData stream property.
			return new SysProcessElementData(userConnection);
		}

		public override object Clone() {
			return new SysProcessElementDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessElementDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
