/*
 * Builds the SysOperationAuditArch entity schema. InitializeProperties fixes its identity and
 * parent, and InitializeColumns appends six columns after the inherited ones: an indexed date and
 * time, three indexed lookups, and two text columns. The column names, value types, order and
 * lookup reference UIds are the same as in SysOperationAuditSchema; only the schema and column
 * UIds differ. CreateEntity returns a plain Entity, since there is no typed class for this table.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysOperationAuditArchSchema

	/// <summary>
	/// Schema of the archive of the log of audited operations (SysOperationAuditArch table).
	/// </summary>
	public class SysOperationAuditArchSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysOperationAuditArchSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysOperationAuditArchSchema(SysOperationAuditArchSchema source)
			: base(source) {
		}

		public SysOperationAuditArchSchema(SysOperationAuditArchSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId is repeated as CreatedInSchemaUId and ModifiedInSchemaUId in every column
			// factory below.
			UId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7");
			Name = "SysOperationAuditArch";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			// The base columns come first, then these six in the same order as in
			// SysOperationAuditSchema.
			base.InitializeColumns();
			Columns.Add(CreateDateColumn());
			Columns.Add(CreateTypeColumn());
			Columns.Add(CreateResultColumn());
			Columns.Add(CreateOwnerColumn());
			Columns.Add(CreateClientIPColumn());
			Columns.Add(CreateDescriptionColumn());
		}

		protected virtual EntitySchemaColumn CreateDateColumn() {
			// Uses DateTime, so it keeps the time of day, unlike the date-only columns in
			// SysLicSchema. It is indexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("786225ff-5f34-593c-ac18-79affe0047a1"),
				Name = "Date",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				ModifiedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateTypeColumn() {
			// Indexed lookup with the same reference schema UId as the Type column in
			// SysOperationAuditSchema.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("7a8084be-bb98-48f0-b227-bae6050a1a40"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("5b8a428d-f742-52d9-9878-96619aa59ae4"),
				Name = "Type",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				ModifiedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateResultColumn() {
			// Result points at the same reference schema as the live table's Result column.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("D13590DC-314E-4EDC-A2C2-7DB0E82E672E"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("09a8168c-cac7-56ab-8116-8738ef1f40a2"),
				Name = "Result",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				ModifiedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateOwnerColumn() {
			// Owner also shares its reference schema UId with the live table, so owners resolve
			// against the same schema in both.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("34dd1fdf-e6b9-59f3-a1b3-563b8349cef2"),
				Name = "Owner",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				ModifiedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateClientIPColumn() {
			// Medium-length text with no index, like the live table's ClientIP column.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("6315af56-c0ec-5641-999f-43cbdd3f978e"),
				Name = "ClientIP",
				CreatedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				ModifiedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDescriptionColumn() {
			// Unbounded text; it is the only column here with no size limit.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("bdcde812-decc-5308-8316-e106cac32c4b"),
				Name = "Description",
				CreatedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				ModifiedInSchemaUId = new Guid("ad2cf340-cf67-4694-b1ab-a07d163420a7"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns a plain Entity bound to this schema; values are reached by column name.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			// Clone uses the full copy constructor, and CloneShallow passes true for the shallow
			// form.
			return new SysOperationAuditArchSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysOperationAuditArchSchema(this, true);
		}

		#endregion

	}

	#endregion

}
