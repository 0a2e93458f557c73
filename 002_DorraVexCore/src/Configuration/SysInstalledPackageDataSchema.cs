/*
 * Describes the SysInstalledPackageData schema: SysSchema and SysPackage lookup columns plus a
 * RecordId GUID column, added after the inherited ones in that order. RecordId is a plain Guid
 * with no reference schema, so the schema ties it to no table, unlike the two lookups. Rows are
 * plain Entity objects bound to this schema, and the clone methods rebuild it through the copy
 * constructors.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysInstalledPackageDataSchema

	/// <summary>
	/// Schema of the records that installed package data wrote (SysInstalledPackageData table).
	/// </summary>
	public class SysInstalledPackageDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysInstalledPackageDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysInstalledPackageDataSchema(SysInstalledPackageDataSchema source)
			: base(source) {
		}

		public SysInstalledPackageDataSchema(SysInstalledPackageDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF");
			Name = "SysInstalledPackageData";
			// This ParentSchemaUId equals the ReferenceSchemaUId of the SysPackage column below,
			// whereas the other SysBaseEntitySchema subclasses in these files share a different
			// parent.
			ParentSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// Order is SysSchema, SysPackage, RecordId, after the base columns.
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateSysPackageColumn());
			Columns.Add(CreateRecordIdColumn());
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			// Both lookups are indexed, so filtering rows by schema or by package can use a
			// database index.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e9b1b656-f0a9-5ba0-b7d4-0206ef3eb396"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF"),
				ModifiedInSchemaUId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysPackageColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("54138362-67ce-5386-9122-0370017bca5f"),
				Name = "SysPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF"),
				ModifiedInSchemaUId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateRecordIdColumn() {
			// Typed Guid without ReferenceSchemaUId or IsIndexed, so any GUID is accepted and
			// queries on RecordId alone get no index from this definition.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("14305d49-526e-56c9-831e-609e7ae82b76"),
				Name = "RecordId",
				CreatedInSchemaUId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF"),
				ModifiedInSchemaUId = new Guid("54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Plain Entity bound to this schema; no typed class exposes these columns.
			return new Entity(userConnection) { Schema = this };
		}

		public override object Clone() {
			return new SysInstalledPackageDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysInstalledPackageDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
