/*
 * Describes the SysEntityPrcStartEvent table: InitializeProperties sets the schema identity, and
 * InitializeColumns appends eight columns, each built by its own virtual factory, after the
 * inherited ones. Every column records this schema's UId as the schema it was created and last
 * modified in, and the base package as its origin. CreateEntity returns the typed
 * SysEntityPrcStartEvent, whose properties read and write these columns by the same names, so a
 * column name changed here must change there too.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysEntityPrcStartEventSchema

	/// <exclude/>
	public class SysEntityPrcStartEventSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysEntityPrcStartEventSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysEntityPrcStartEventSchema(SysEntityPrcStartEventSchema source)
			: base(source) {
		}

		public SysEntityPrcStartEventSchema(SysEntityPrcStartEventSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// This UId must stay equal to the CreatedInSchemaUId and ModifiedInSchemaUId of every
			// column below. The parent UId is the same value the other schemas here write in upper
			// case, because Guid parsing ignores case.
			UId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05");
			Name = "SysEntityPrcStartEvent";
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Columns are added after base.InitializeColumns, so the inherited columns come first,
			// then these eight in this order.
			Columns.Add(CreateProcessSchemaIdColumn());
			Columns.Add(CreateProcessSchemaElementUIdColumn());
			Columns.Add(CreateEntitySchemaUIdColumn());
			Columns.Add(CreateRecordChangeTypeColumn());
			Columns.Add(CreateWaitingRandomSignalColumn());
			Columns.Add(CreateSignalColumn());
			Columns.Add(CreateConditionDataColumn());
			Columns.Add(CreateChangedColumnsColumn());
		}

		/// <summary>
		/// Indexed, as is EntitySchemaUId; the other six columns are not.
		/// </summary>
		protected virtual EntitySchemaColumn CreateProcessSchemaIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("53b73817-7985-5c18-9fb2-74e90195aff8"),
				Name = "ProcessSchemaId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateProcessSchemaElementUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("24cec295-9d23-579e-9d1d-0e8c44f15e4d"),
				Name = "ProcessSchemaElementUId",
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateEntitySchemaUIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("ff3cd679-73de-52d8-be2a-704644bef157"),
				Name = "EntitySchemaUId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Plain Integer column, read back as int by SysEntityPrcStartEvent.RecordChangeType.
		/// </summary>
		protected virtual EntitySchemaColumn CreateRecordChangeTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("4a836d76-311c-5c43-95be-1cff90deab33"),
				Name = "RecordChangeType",
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Boolean flag read by SysEntityPrcStartEvent.WaitingRandomSignal.
		/// </summary>
		protected virtual EntitySchemaColumn CreateWaitingRandomSignalColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("3cc2ebf9-c24d-5358-bf9b-52845da8f0f6"),
				Name = "WaitingRandomSignal",
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Uses MediumText rather than the MaxSizeText of the two columns below.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSignalColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("90c21c74-27a5-542a-bdb3-5eda45a0b77a"),
				Name = "Signal",
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Stored as MaxSizeText; the schema puts no structure on the content of the filter text.
		/// </summary>
		protected virtual EntitySchemaColumn CreateConditionDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("69f116c3-5395-52ad-9eca-4260e7d456cc"),
				Name = "ConditionData",
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateChangedColumnsColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("df00ee0b-d131-5b76-a11a-dcc0a78023aa"),
				Name = "ChangedColumns",
				CreatedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				ModifiedInSchemaUId = new Guid("242f3dc6-e518-471f-a378-bdcc0dd39f05"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysEntityPrcStartEvent rather than a plain Entity, and that entity
		/// sets its own SchemaName.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysEntityPrcStartEvent(userConnection);
		}

		/// <summary>
		/// Full copy through the copy constructor; CloneShallow below passes true for
		/// isShallowClone down the same base constructor chain.
		/// </summary>
		public override object Clone() {
			return new SysEntityPrcStartEventSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysEntityPrcStartEventSchema(this, true);
		}

		#endregion

	}

	#endregion

}
