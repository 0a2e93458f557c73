/*
 * Describes the SysAdminUnit schema on top of the base lookup schema. InitializeProperties fixes
 * its UId, Name and parent, and InitializeColumns appends twenty-two columns: five lookups and
 * seventeen plain columns of Boolean, Integer, text and date types. Each column comes from its own
 * virtual factory, so a subclass can override one column while the rest stay as they are. The
 * granted-right and in-role schemas point their lookups at the UId set here, and CreateEntity
 * returns a typed SysAdminUnit record.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysAdminUnitSchema

	/// <exclude/>
	public class SysAdminUnitSchema : SysBaseLookupSchema
	{

		#region Constructors: Public

		public SysAdminUnitSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysAdminUnitSchema(SysAdminUnitSchema source)
			: base(source) {
		}

		public SysAdminUnitSchema(SysAdminUnitSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Base setup runs first. The UId set here is the one the ParentRole lookup references, and
		/// the one every column records as CreatedInSchemaUId and ModifiedInSchemaUId. It is also
		/// what SysAdminUnitGrantedRightSchema and SysAdminUnitInRoleSchema reference, so changing
		/// it means changing all of those.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C");
			Name = "SysAdminUnit";
			ParentSchemaUId = new Guid("DD293514-679A-43a5-B682-34F087AF1178");
		}

		/// <summary>
		/// Twenty-two columns are appended after the inherited ones in exactly this order. The
		/// calls do not depend on each other, so inserting a new one only shifts the positions of
		/// the columns after it.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateParentRoleColumn());
			Columns.Add(CreateContactColumn());
			Columns.Add(CreateAccountColumn());
			Columns.Add(CreateIsDirectoryEntryColumn());
			Columns.Add(CreateTimeZoneIdColumn());
			Columns.Add(CreateUserPasswordColumn());
			Columns.Add(CreateSysAdminUnitTypeValueColumn());
			Columns.Add(CreateSysCultureColumn());
			Columns.Add(CreateActiveColumn());
			Columns.Add(CreateLoggedInColumn());
			Columns.Add(CreateLoginAttemptCountColumn());
			Columns.Add(CreateSourceControlLoginColumn());
			Columns.Add(CreateSourceControlPasswordColumn());
			Columns.Add(CreateConnectionTypeColumn());
			Columns.Add(CreateUnblockTimeColumn());
			Columns.Add(CreatePasswordExpireDateColumn());
			Columns.Add(CreateForceChangePasswordColumn());
			Columns.Add(CreateDateTimeFormatColumn());
			Columns.Add(CreateLDAPEntryDNColumn());
			Columns.Add(CreateSynchronizeWithLDAPColumn());
			Columns.Add(CreateEmailColumn());
			Columns.Add(CreateOpenIDSubColumn());
		}

		/// <summary>
		/// Self-referencing lookup: ReferenceSchemaUId equals this schema's own UId, so a unit can
		/// name another unit of the same schema as its parent and the rows can be linked into a
		/// hierarchy. The column is indexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateParentRoleColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("770292cf-6019-5d96-8ef7-8835c0a9e090"),
				Name = "ParentRole",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Indexed lookup resolved through the system schema manager. Of the five lookups here,
		/// only this one and ParentRole set IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateContactColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("eb53ca4f-0c04-5f70-a614-37f6cdf574ec"),
				Name = "Contact",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Same shape as Contact but without IsIndexed, so this definition gives filtering on
		/// Account no index.
		/// </summary>
		protected virtual EntitySchemaColumn CreateAccountColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("25D7C1AB-1DE0-4501-B402-02E0E5A72D6E"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("a23290bd-39de-5994-a777-2a3a3bb5659d"),
				Name = "Account",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Boolean with no index and no default set in this definition, like the other Boolean
		/// columns this schema adds.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsDirectoryEntryColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("76e4210f-4780-5849-8947-7c67a51fe44a"),
				Name = "IsDirectoryEntry",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Kept as MediumText rather than a lookup, so the schema checks neither its format nor
		/// that it names an existing zone.
		/// </summary>
		protected virtual EntitySchemaColumn CreateTimeZoneIdColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("a5b341d6-14d4-5d5c-b95e-eae43a9ba110"),
				Name = "TimeZoneId",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Typed HashText, while SourceControlPassword is SecureText. The two password columns
		/// resolve to different data value types by name, so keep them apart when editing either.
		/// </summary>
		protected virtual EntitySchemaColumn CreateUserPasswordColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("HashText")) {
				UId = new Guid("2921bdb5-5a0e-534c-97bf-a384778f2467"),
				Name = "UserPassword",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Integer type code with no reference schema, so this definition does not constrain which
		/// values are allowed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitTypeValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("2873f5e9-9047-538e-b210-c015d8e90116"),
				Name = "SysAdminUnitTypeValue",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup resolved through the system schema manager, without an index.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysCultureColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("FFC193E1-04BC-472B-BDC0-3333D1DF84E4"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("260afea8-3b64-5775-b6ac-86d7b1a67d73"),
				Name = "SysCulture",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Plain Boolean without index; its value is not tied here to LoggedIn, UnblockTime or any
		/// other column.
		/// </summary>
		protected virtual EntitySchemaColumn CreateActiveColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("b3a039d0-525a-540a-85df-421fedbca36f"),
				Name = "Active",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateLoggedInColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("f813f4e7-9349-5e8d-a07d-6f79b6f78821"),
				Name = "LoggedIn",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Integer with no range or default set here, so any bounds on the count come from the code
		/// that updates it.
		/// </summary>
		protected virtual EntitySchemaColumn CreateLoginAttemptCountColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("9e497af7-b66f-5eb5-880f-d6104819d681"),
				Name = "LoginAttemptCount",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Plain MediumText login that sits beside the SecureText SourceControlPassword column
		/// added next.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSourceControlLoginColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("99cca738-35c3-5f06-95d6-133336af2c85"),
				Name = "SourceControlLogin",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// SecureText, a different data value type from the HashText used by UserPassword.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSourceControlPasswordColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("SecureText")) {
				UId = new Guid("6aa2c40b-d5ee-5687-975f-294df11acf20"),
				Name = "SourceControlPassword",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Integer code with no reference schema, like SysAdminUnitTypeValue; its valid values are
		/// not listed in this definition.
		/// </summary>
		protected virtual EntitySchemaColumn CreateConnectionTypeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("e11eeaf9-205d-5182-b3cc-607bb60b79f0"),
				Name = "ConnectionType",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// DateTime with no default. Together with PasswordExpireDate, these are the only two date
		/// columns this schema adds.
		/// </summary>
		protected virtual EntitySchemaColumn CreateUnblockTimeColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("82ba79dd-5235-5451-aaf5-8154207f24e5"),
				Name = "UnblockTime",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePasswordExpireDateColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("e669fde8-6a08-5ac0-a586-eaab0b95858d"),
				Name = "PasswordExpireDate",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Boolean flag stored independently of PasswordExpireDate; the schema does not link the
		/// two.
		/// </summary>
		protected virtual EntitySchemaColumn CreateForceChangePasswordColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("60927072-4526-5267-903b-44054959a040"),
				Name = "ForceChangePassword",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup to another schema through the system manager, not indexed, like SysCulture.
		/// </summary>
		protected virtual EntitySchemaColumn CreateDateTimeFormatColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("2F96CB61-7E14-41E5-980A-BCB856EDAB51"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("5ce2b29c-a136-5386-a939-c417dcdc4829"),
				Name = "DateTimeFormat",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The only MaxSizeText column here; the other text columns use MediumText, HashText or
		/// SecureText.
		/// </summary>
		protected virtual EntitySchemaColumn CreateLDAPEntryDNColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("72924c40-4948-5237-b1ce-d08861c85fc0"),
				Name = "LDAPEntryDN",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Boolean kept next to LDAPEntryDN, but the schema does not tie one to the other.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSynchronizeWithLDAPColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("7dc58edc-8cc3-548f-b6ce-c0534f614a58"),
				Name = "SynchronizeWithLDAP",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The only text column in this schema with IsIndexed set.
		/// </summary>
		protected virtual EntitySchemaColumn CreateEmailColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("351dc8de-67ba-511e-a2b2-e43a7d989f12"),
				Name = "Email",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// MediumText without index, unlike Email.
		/// </summary>
		protected virtual EntitySchemaColumn CreateOpenIDSubColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("d62e4ad6-6afc-5bdd-bb64-e80356685c6b"),
				Name = "OpenIDSub",
				CreatedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				ModifiedInSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysAdminUnit record rather than a generic Entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysAdminUnit(userConnection);
		}

		public override object Clone() {
			return new SysAdminUnitSchema(this);
		}

		public override EntitySchema CloneShallow() {
			// Shallow copy, with true passed for isShallowClone.
			return new SysAdminUnitSchema(this, true);
		}

		#endregion

	}

	#endregion

}
