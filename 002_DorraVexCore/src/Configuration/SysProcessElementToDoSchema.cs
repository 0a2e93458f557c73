/*
 * Describes the SysProcessElementToDo table to the entity layer. InitializeProperties gives the
 * schema its UId, name and parent. InitializeColumns then appends fourteen columns after the
 * inherited ones, each built by one private helper from a UId string, a column name and a data
 * value type name. Rows are handled as plain Entity objects bound to this schema, and the two
 * clone methods go through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProcessElementToDoSchema

	/// <summary>
	/// Schema of the to-dos (reminders) of process elements (SysProcessElementToDo table).
	/// </summary>
	public class SysProcessElementToDoSchema : SysBaseEntitySchema
	{

		#region Constants: Private

		/// <summary>
		/// Used both as the schema's UId and as the created-in and modified-in schema of every
		/// column, so changing it here moves all of them together.
		/// </summary>
		private const string SchemaUIdText = "1395aebf-e742-4467-9ce6-bbf0b6a8951b";

		#endregion

		#region Constructors: Public

		public SysProcessElementToDoSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProcessElementToDoSchema(SysProcessElementToDoSchema source)
			: base(source) {
		}

		public SysProcessElementToDoSchema(SysProcessElementToDoSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// This helper is private and not virtual, so a subclass cannot swap a single column the
		/// way it can through the per-column virtual factories of the other schemas. new Guid
		/// throws FormatException on a malformed uid string.
		/// </summary>
		private EntitySchemaColumn CreateColumn(string uid, string name, string dataValueTypeName) {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName(dataValueTypeName)) {
				UId = new Guid(uid),
				Name = name,
				CreatedInSchemaUId = new Guid(SchemaUIdText),
				ModifiedInSchemaUId = new Guid(SchemaUIdText),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid(SchemaUIdText);
			Name = "SysProcessElementToDo";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// Base columns are added first, then these fourteen in a fixed order. Every one is a plain
		/// value column: the Guid ones, such as ContactId and GroupId, set no ReferenceSchemaUId,
		/// so none of them is a Lookup.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateColumn("ce8a37a8-b99a-4d4d-b566-b232c50dde4f", "ContactId", "Guid"));
			Columns.Add(CreateColumn("48749877-27ce-421e-a3d4-6856b8be950f", "OldContactId", "Guid"));
			Columns.Add(CreateColumn("9de35216-3473-4c65-9e17-472611ff63f7", "ElementSchemaUId", "Guid"));
			Columns.Add(CreateColumn("029147bb-555a-418b-bbed-b7443463d585", "ProcessSchemaUId", "Guid"));
			Columns.Add(CreateColumn("1d441ba9-7a78-4ee0-a148-a95175f9e276", "SysProcessDataId", "Guid"));
			Columns.Add(CreateColumn("af77403d-430f-406c-ab0f-207d9156d7f3", "Title", "LongText"));
			Columns.Add(CreateColumn("a2895c93-b865-4979-8071-e298b75000c9", "Subject", "MaxSizeText"));
			Columns.Add(CreateColumn("a58f495a-ca3d-46db-91ac-f85fd036f263", "ManagerName", "MediumText"));
			Columns.Add(CreateColumn("e58c4265-531a-4ade-a139-5d7607824cbb", "StartDate", "DateTime"));
			Columns.Add(CreateColumn("d74525fc-55cf-4c6a-9676-8e06e7019a9c", "GroupId", "Guid"));
			Columns.Add(CreateColumn("08a72688-3fdc-46ad-9353-8cdda28f3ffb", "OldGroupId", "Guid"));
			Columns.Add(CreateColumn("7423e348-4256-4395-97b4-05dea6cf97a4", "GroupType", "Integer"));
			Columns.Add(CreateColumn("f713e213-b55a-4e61-b884-ec9c3967334d", "ExecutionData", "Binary"));
			Columns.Add(CreateColumn("a9784ace-7bf1-4238-8023-b4c3c83254ce", "ExtraData", "Binary"));
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysProcessElementToDoSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProcessElementToDoSchema(this, true);
		}

		#endregion

	}

	#endregion

}
