/*
 * Builds the SysLocalizableValue entity schema: one row holds a resource value for a package,
 * schema and culture. InitializeProperties fixes its identity and parent. InitializeColumns adds
 * three lookups, two unbounded text columns, an integer kind column and a binary column after the
 * inherited columns. CreateEntity returns a SysLocalizableValue, which maps the integer column to
 * LocalizableResourceType and the binary column to a Stream.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLocalizableValueSchema

	/// <exclude/>
	public class SysLocalizableValueSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysLocalizableValueSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLocalizableValueSchema(SysLocalizableValueSchema source)
			: base(source) {
		}

		public SysLocalizableValueSchema(SysLocalizableValueSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2");
			Name = "SysLocalizableValue";
			// Same parent GUID as SysLicUserSchema, only written in lower case; Guid parsing
			// ignores case, so the two parents are equal.
			ParentSchemaUId = new Guid("1bab9dcf-17d5-49f8-9536-8e0064f1dce0");
		}

		protected override void InitializeColumns() {
			// The seven columns follow the inherited ones in the order of these calls.
			base.InitializeColumns();
			Columns.Add(CreateSysPackageColumn());
			Columns.Add(CreateSysSchemaColumn());
			Columns.Add(CreateSysCultureColumn());
			Columns.Add(CreateKeyColumn());
			Columns.Add(CreateValueColumn());
			Columns.Add(CreateResourceTypeColumn());
			Columns.Add(CreateImageDataColumn());
		}

		protected virtual EntitySchemaColumn CreateSysPackageColumn() {
			// Indexed lookup; SysLocalizableValue loads it by the name SysPackage and casts it to
			// SysPackage.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("CA400A85-EC48-4B42-8E50-271929D27871"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("0e598a5b-b86f-5bbc-a56e-74a835b3edb4"),
				Name = "SysPackage",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysSchemaColumn() {
			// Also indexed; the entity casts the loaded object to SysSchema.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("db1b635e-060d-5bcd-9faf-540647fb9913"),
				Name = "SysSchema",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateSysCultureColumn() {
			// Unlike the package and schema lookups, this one does not set IsIndexed.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("FFC193E1-04BC-472B-BDC0-3333D1DF84E4"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("e51e292a-8ca1-5e93-aeb5-a3b134159f36"),
				Name = "SysCulture",
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateKeyColumn() {
			// The resource key uses the unbounded text type, as does Value below.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("17755e62-a7bc-5c11-905c-e1fe7e52d932"),
				Name = "Key",
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateValueColumn() {
			// Holds the text form of the value; image values go in ImageData instead.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("8bce426d-72b4-54f2-9f17-c1b163d1fa0f"),
				Name = "Value",
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateResourceTypeColumn() {
			// Stored as an integer. SysLocalizableValue reads and writes it typed as
			// LocalizableResourceType, so the enum's numbers are what the column holds.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("dc47d220-dda3-56b4-abbe-65d92bb1e85b"),
				Name = "ResourceType",
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateImageDataColumn() {
			// Binary column that the entity reaches through GetStreamValue and SetStreamValue, not
			// through typed column values.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("fc19013d-d906-5007-bd3f-d23fd74f8b7b"),
				Name = "ImageData",
				CreatedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				ModifiedInSchemaUId = new Guid("f20585be-79d4-4608-9c61-b5b8c4b703e2"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed entity whose property names match these column names.
			return new SysLocalizableValue(userConnection);
		}

		public override object Clone() {
			return new SysLocalizableValueSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new SysLocalizableValueSchema(this, true);
		}

		#endregion

	}

	#endregion

}
