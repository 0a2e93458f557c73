/*
 * Describes the SysEntityCommonPrcEl table, whose rows pair a process element id with an entity
 * schema UId, a record id and an integer change type, plus two text columns. The identity is set
 * after the base initialization. Six columns are appended to the inherited ones through virtual
 * factories that stamp this schema's UId as their origin. Records come out as generic Entity
 * objects bound to this schema.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntityCommonPrcElSchema

	/// <summary>
	/// Schema of the process elements that listen to changes of entity records (SysEntityCommonPrcEl table).
	/// </summary>
	public class SysEntityCommonPrcElSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysEntityCommonPrcElSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntityCommonPrcElSchema(SysEntityCommonPrcElSchema source)
			: base(source) {
		}

		public SysEntityCommonPrcElSchema(SysEntityCommonPrcElSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa");
			Name = "SysEntityCommonPrcEl";
			// The parent is written in lower case, but Guid parsing ignores case, so it equals the
			// 1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0 parent used by other schemas in this folder.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		/// <summary>
		/// The factories are called in this order, so Columns ends with EntitySchemaUId, RecordId,
		/// RecordChangeType, ProcessElementId, ConditionData, ChangedColumns.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateEntitySchemaUIdColumn());
			Columns.Add(CreateRecordIdColumn());
			Columns.Add(CreateRecordChangeTypeColumn());
			Columns.Add(CreateProcessElementIdColumn());
			Columns.Add(CreateConditionDataColumn());
			Columns.Add(CreateChangedColumnsColumn());
		}

		/// <summary>
		/// EntitySchemaUId and RecordId are plain unindexed Guids rather than lookups, so no
		/// ReferenceSchemaUId links them to another schema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateEntitySchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("8d997267-c73b-5b46-be51-74b6a70935a9"),
				Name = "EntitySchemaUId",
				CreatedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				ModifiedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateRecordIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("d8eb0fe7-964a-5e23-98ec-f867084ef661"),
				Name = "RecordId",
				CreatedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				ModifiedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// RecordChangeType is stored as an Integer, with no lookup or default declared here.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRecordChangeTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("1019635b-a94e-5d2b-b6c2-6953046b7cf6"),
				Name = "RecordChangeType",
				CreatedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				ModifiedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ProcessElementId is the only one of the six columns declared with IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateProcessElementIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("3eca057c-5cd8-5039-b4ee-76a6d51eba8c"),
				Name = "ProcessElementId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				ModifiedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ConditionData and ChangedColumns both use MaxSizeText, unlike the MediumText columns
		/// elsewhere in this folder. Nothing here constrains their content or format.
		/// </summary>
		protected virtual EntitySchemaColumn CreateConditionDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("1a7b9be0-5013-4126-8194-ddd9771c34cb"),
				Name = "ConditionData",
				CreatedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				ModifiedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateChangedColumnsColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("879571ce-d3a0-466e-9340-712c2acacee6"),
				Name = "ChangedColumns",
				CreatedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				ModifiedInSchemaUId = new Guid("6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// No typed entity class is used for these rows. The clone methods return this exact type
		/// so copies keep the six column factories.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysEntityCommonPrcElSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntityCommonPrcElSchema(this, true);
		}

		#endregion

	}

	#endregion

}
