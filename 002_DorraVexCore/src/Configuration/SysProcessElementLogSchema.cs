/*
 * Defines the SysProcessElementLog entity schema. Its columns hold name and type text, the
 * process, the schema element, an iterator element and iteration number, start and completion
 * times, status, owner, error text and client IP. InitializeColumns appends these twelve columns
 * after the base ones through virtual factories. SysPrcElementTraceLogSchema refers to this schema
 * by its UId, so trace rows attach to these log rows. CreateEntity returns plain Entity objects
 * bound to this schema, and the clone methods use the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessElementLogSchema

	/// <summary>
	/// Schema of the log of process elements runs (SysProcessElementLog table).
	/// </summary>
	public class SysProcessElementLogSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProcessElementLogSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessElementLogSchema(SysProcessElementLogSchema source)
			: base(source) {
		}

		public SysProcessElementLogSchema(SysProcessElementLogSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId is the reference target of the SysProcessElementLog column in
			// SysPrcElementTraceLogSchema, so changing it here would break that link.
			UId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151");
			Name = "SysProcessElementLog";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Columns land in the order of these twelve calls, after the base columns. A subclass
			// can override any single factory to redefine one column without touching this list.
			Columns.Add(CreateNameColumn());
			Columns.Add(CreateSysProcessColumn());
			Columns.Add(CreateTypeColumn());
			Columns.Add(CreateSchemaElementUIdColumn());
			Columns.Add(CreateIteratorElementUIdColumn());
			Columns.Add(CreateIterationNumberColumn());
			Columns.Add(CreateStartDateColumn());
			Columns.Add(CreateCompleteDateColumn());
			Columns.Add(CreateStatusColumn());
			Columns.Add(CreateOwnerColumn());
			Columns.Add(CreateErrorDescriptionColumn());
			Columns.Add(CreateClientIPColumn());
		}

		protected virtual EntitySchemaColumn CreateNameColumn() {
			// Name and Type are both MediumText rather than lookups, so an element's type is
			// recorded here as free text.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("1fe4b884-f8ef-5994-a255-03460254ddb9"),
				Name = "Name",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysProcessColumn() {
			// Marked weak and indexed, so log rows can be queried by process. The weak flag sets
			// it apart from the SysProcess lookup in SysProcessElementDataSchema, which is not
			// weak.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("0cf99b00-b32e-58df-a1b8-5ebb0a376d6c"),
				Name = "SysProcess",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("a8cfe776-be79-5bbb-80ca-8a3300ca3da1"),
				Name = "Type",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSchemaElementUIdColumn() {
			// SchemaElementUId is indexed here, unlike the columns of the same name in
			// SysProcessDataSchema and SysProcessElementDataSchema, which serves searches of log
			// rows by element.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("2fe270e6-6e5c-57e3-8564-896f0c21ce11"),
				Name = "SchemaElementUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIteratorElementUIdColumn() {
			// IteratorElementUId is an unreferenced, unindexed Guid, so nothing here checks it
			// against an element; it is paired with IterationNumber below.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("9e26c7a5-14ca-5524-83b5-dcb830a7b538"),
				Name = "IteratorElementUId",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIterationNumberColumn() {
			// IterationNumber is a bare Integer, and whether counting starts at zero or one is up
			// to the code that writes it.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("0806ac55-2bbf-57f1-9bb0-59718c849d0e"),
				Name = "IterationNumber",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStartDateColumn() {
			// StartDate and CompleteDate share the DateTime type, so a run's duration is their
			// difference; for example, a start at 10:00:00 and a completion at 10:00:05 give five
			// seconds.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("f62cb1a9-89f1-570c-b867-56c12bdfae12"),
				Name = "StartDate",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateCompleteDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("d3e774e9-55b9-5501-ad78-6670ae4e126e"),
				Name = "CompleteDate",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateStatusColumn() {
			// Status shares its reference schema with the Status columns of SysProcessDataSchema
			// and SysProcessElementDataSchema, but only here is it both weak and indexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("dc1e2217-9af0-4216-935b-ace805adc929"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c8649ca8-0dc9-563c-8cfc-ec4e2933a90c"),
				Name = "Status",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateOwnerColumn() {
			// Owner is weak and indexed here as well, while the Owner columns in the process data
			// and element data schemas are neither.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("8205326b-16d5-5d21-9893-9c3dd4477676"),
				Name = "Owner",
				IsWeakReference = true,
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateErrorDescriptionColumn() {
			// ErrorDescription uses MaxSizeText, the same type as the Data column of the trace log
			// schema, while every other text column in this schema is MediumText.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("ba9541fc-a8fa-5487-916c-d9a5bc18976e"),
				Name = "ErrorDescription",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateClientIPColumn() {
			// ClientIP is kept as MediumText, and this schema applies no format rule to the value.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("0814cf6e-c888-5e02-ada1-78903e5f6c56"),
				Name = "ClientIP",
				CreatedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				ModifiedInSchemaUId = new Guid("ff6c1cb5-16bf-4f8c-adc8-64c0b7762151"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysProcessElementLogSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessElementLogSchema(this, true);
		}

		#endregion

	}

	#endregion

}
