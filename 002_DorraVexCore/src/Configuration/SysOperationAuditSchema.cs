/*
 * Builds the SysOperationAudit entity schema. Each row holds when an operation happened, its type,
 * result and owner, the client IP and a description. InitializeProperties fixes the UId, name and
 * parent, and InitializeColumns adds the six columns after the inherited ones through virtual
 * factories. The columns match SysOperationAuditArchSchema in name, type, order and lookup
 * references, with different UIds. CreateEntity returns a plain Entity bound to the schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysOperationAuditSchema

	/// <summary>
	/// Schema of the log of audited operations (SysOperationAudit table).
	/// </summary>
	public class SysOperationAuditSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysOperationAuditSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysOperationAuditSchema(SysOperationAuditSchema source)
			: base(source) {
		}

		public SysOperationAuditSchema(SysOperationAuditSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId is repeated in every column as the schema that created and last modified
			// it, so it must change together with them.
			UId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6");
			Name = "SysOperationAudit";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			// The column order here mirrors the archive schema, and subclasses can override any
			// single factory.
			base.InitializeColumns();
			Columns.Add(CreateDateColumn());
			Columns.Add(CreateTypeColumn());
			Columns.Add(CreateResultColumn());
			Columns.Add(CreateOwnerColumn());
			Columns.Add(CreateClientIPColumn());
			Columns.Add(CreateDescriptionColumn());
		}

		protected virtual EntitySchemaColumn CreateDateColumn() {
			// An indexed DateTime column holding both date and time.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("7efcec67-cdcf-5a09-8dc7-c43bf7c38bd8"),
				Name = "Date",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				ModifiedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateTypeColumn() {
			// Shares its reference schema UId with the archive's Type column.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7a8084be-bb98-48f0-b227-bae6050a1a40"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c5cfde3c-1d9c-5500-9ddf-ff539de9092a"),
				Name = "Type",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				ModifiedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateResultColumn() {
			// Indexed lookup for the outcome; the same reference schema as in the archive.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("D13590DC-314E-4EDC-A2C2-7DB0E82E672E"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("6bf76197-889f-56d4-87d9-4cc73bfdd5c7"),
				Name = "Result",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				ModifiedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateOwnerColumn() {
			// Indexed lookup for the owner; its reference schema UId matches the archive's Owner
			// column.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("2248322d-690f-56a7-9f76-5e040f1792bf"),
				Name = "Owner",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				ModifiedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateClientIPColumn() {
			// Medium-length text without an index.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("47c50faa-cb45-5d2b-9818-482b2a2ce644"),
				Name = "ClientIP",
				CreatedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				ModifiedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDescriptionColumn() {
			// Unbounded text for the free description.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("fb2fbfae-179e-5a11-ae0c-7e8d247159fb"),
				Name = "Description",
				CreatedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				ModifiedInSchemaUId = new Guid("1685a98f-d6cc-4c1b-bcdc-c38145963ae6"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// No typed entity class; the untyped Entity carries this schema.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysOperationAuditSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// The true flag asks the base for a shallow copy; Clone above makes the full one.
			return new SysOperationAuditSchema(this, true);
		}

		#endregion

	}

	#endregion

}
