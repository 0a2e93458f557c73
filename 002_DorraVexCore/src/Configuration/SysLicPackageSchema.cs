/*
 * Describes the SysLicPackage schema, a base lookup that adds three MaxSizeText columns
 * (Operations, Key, PublicKey), two Boolean flags (IsSsp, UseUserAssociation) and an Integer
 * ServerConditionMaxCount. CreateEntity returns the typed SysLicPackage entity, whose properties
 * read each column under exactly these names, so renaming a column on one side alone breaks the
 * other. SysLic reaches this entity through its SysLicPackage lookup and uses its Name when no
 * SysPackageName value was read with the licence.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysLicPackageSchema

	/// <exclude/>
	public class SysLicPackageSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public SysLicPackageSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysLicPackageSchema(SysLicPackageSchema source)
			: base(source) {
		}

		public SysLicPackageSchema(SysLicPackageSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A");
			Name = "SysLicPackage";
			// The UId set here is also the CreatedInSchemaUId and ModifiedInSchemaUId of each of
			// the six columns below.
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		protected override void InitializeColumns() {
			base.InitializeColumns();
			// The six columns follow the base lookup columns in this order; SysLicPackage finds
			// them by name, not by position.
			Columns.Add(CreateOperationsColumn());
			Columns.Add(CreateKeyColumn());
			Columns.Add(CreatePublicKeyColumn());
			Columns.Add(CreateIsSspColumn());
			Columns.Add(CreateUseUserAssociationColumn());
			Columns.Add(CreateServerConditionMaxCountColumn());
		}

		protected virtual EntitySchemaColumn CreateOperationsColumn() {
			// Operations, Key and PublicKey all use MaxSizeText, while the name columns in the
			// other schemas here use MediumText.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("e9685ca2-4e69-5537-86dd-5404ccbd4405"),
				Name = "Operations",
				CreatedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				ModifiedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateKeyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("93daf547-9953-5027-840d-4ec314477450"),
				Name = "Key",
				CreatedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				ModifiedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePublicKeyColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("f97c42cc-7783-554a-8785-408d2948577b"),
				Name = "PublicKey",
				CreatedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				ModifiedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIsSspColumn() {
			// SysLicPackage reads both flags with GetTypedColumnValue<bool> under these exact
			// column names.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("57b2ab04-a3f0-5d35-8421-55ef65a28709"),
				Name = "IsSsp",
				CreatedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				ModifiedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateUseUserAssociationColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("84aa3ca0-e2f8-5285-b759-977881340e4c"),
				Name = "UseUserAssociation",
				CreatedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				ModifiedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateServerConditionMaxCountColumn() {
			// Integer column, read as int by SysLicPackage.ServerConditionMaxCount.
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("909023bc-004c-5392-b35a-f08523bb4a87"),
				Name = "ServerConditionMaxCount",
				CreatedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				ModifiedInSchemaUId = new Guid("BBA64AD2-FF65-46F4-911D-4068AA0AF48A"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		public override Entity CreateEntity(UserConnection userConnection) {
			// Returns the typed SysLicPackage, whose constructor sets SchemaName to SysLicPackage,
			// the same Name assigned in InitializeProperties.
			return new SysLicPackage(userConnection);
		}

		public override object Clone() {
			return new SysLicPackageSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// The true flag is passed unchanged to the base copy constructor, and a
			// SysLicPackageSchema is returned, so the overridden Create methods and CreateEntity
			// stay in effect on the clone.
			return new SysLicPackageSchema(this, true);
		}

		#endregion

	}

	#endregion

}
