/*
 * Describes the SysProfileData table: a Contact lookup, an indexed ObjectId Guid, a Key text and a
 * Binary ObjectData column. CreateEntity returns the typed SysProfileData entity, whose properties
 * read and write these columns by name, so the names here and there must stay in step. Each column
 * has its own protected virtual factory for a subclass to override.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysProfileDataSchema

	/// <exclude/>
	public class SysProfileDataSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysProfileDataSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysProfileDataSchema(SysProfileDataSchema source)
			: base(source) {
		}

		public SysProfileDataSchema(SysProfileDataSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B");
			Name = "SysProfileData";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateContactColumn());
			Columns.Add(CreateObjectIdColumn());
			Columns.Add(CreateKeyColumn());
			Columns.Add(CreateObjectDataColumn());
		}

		/// <summary>
		/// An indexed Lookup whose name, Contact, is the one SysProfileData passes to
		/// LookupColumnEntities.GetEntity. Unlike the lookups of SysProcessLogSchema, it does not
		/// set IsWeakReference.
		/// </summary>
		protected virtual EntitySchemaColumn CreateContactColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("4a2dfc5c-dd8c-59d8-8c17-c12e14477c5a"),
				Name = "Contact",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				ModifiedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// ObjectId is indexed but Key is not, so reads filtered on Key alone get no index from
		/// this schema.
		/// </summary>
		protected virtual EntitySchemaColumn CreateObjectIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("a3c5c383-3f4e-5491-8f0a-3e27bdc51f10"),
				Name = "ObjectId",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				ModifiedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateKeyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("2be22616-e936-5378-81d6-7edd4bbe201c"),
				Name = "Key",
				CreatedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				ModifiedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// A Binary column that the typed entity reaches through GetStreamValue and SetStreamValue
		/// rather than through a typed value.
		/// </summary>
		protected virtual EntitySchemaColumn CreateObjectDataColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("32ef8a11-97dc-574d-9d2e-08087ce23dca"),
				Name = "ObjectData",
				CreatedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				ModifiedInSchemaUId = new Guid("A3251D81-1788-4245-88F1-23AE03E4057B"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed entity, not a bare Entity as SysProcessLogSchema does.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysProfileData(userConnection);
		}

		public override object Clone() {
			return new SysProfileDataSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysProfileDataSchema(this, true);
		}

		#endregion

	}

	#endregion

}
