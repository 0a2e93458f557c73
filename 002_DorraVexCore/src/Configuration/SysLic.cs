namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysLic

	/// <summary>
	/// Licence of a licence package for a period.
	/// </summary>
	public class SysLic : SysBaseLookup
	{

		#region Fields: Private

		private SysLicPackage _sysLicPackage;

		#endregion

		#region Constructors: Public

		public SysLic(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysLic";
		}

		public SysLic(SysLic source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the licence package.
		/// </summary>
		public Guid SysLicPackageId {
			get => GetTypedColumnValue<Guid>("SysLicPackageId");
			set {
				SetColumnValue("SysLicPackageId", value);
				_sysLicPackage = null;
			}
		}

		/// <summary>
		/// Licence package.
		/// </summary>
		public SysLicPackage SysLicPackage {
			get => _sysLicPackage ?? (_sysLicPackage = LookupColumnEntities.GetEntity("SysLicPackage") as SysLicPackage);
		}

		/// <summary>
		/// Licence version.
		/// </summary>
		public string LicVersion {
			get => GetTypedColumnValue<string>("LicVersion");
			set => SetColumnValue("LicVersion", value);
		}

		/// <summary>
		/// Count of licences.
		/// </summary>
		public int Count {
			get => GetTypedColumnValue<int>("Count");
			set => SetColumnValue("Count", value);
		}

		/// <summary>
		/// Start date.
		/// </summary>
		public DateTime StartDate {
			get => GetTypedColumnValue<DateTime>("StartDate");
			set => SetColumnValue("StartDate", value);
		}

		/// <summary>
		/// Due date.
		/// </summary>
		public DateTime DueDate {
			get => GetTypedColumnValue<DateTime>("DueDate");
			set => SetColumnValue("DueDate", value);
		}

		/// <summary>
		/// Key of the licence.
		/// </summary>
		public string Key {
			get => GetTypedColumnValue<string>("Key");
			set => SetColumnValue("Key", value);
		}

		/// <summary>
		/// Licence type.
		/// </summary>
		public SysLicType LicType {
			get => GetTypedColumnValue<SysLicType>("LicType");
			set => SetColumnValue("LicType", value);
		}

		/// <summary>
		/// Count of portal schemas.
		/// </summary>
		public int SSPSchemaCount {
			get => GetTypedColumnValue<int>("SSPSchemaCount");
			set => SetColumnValue("SSPSchemaCount", value);
		}

		/// <summary>
		/// Count of administrated portal schemas.
		/// </summary>
		public int SSPAdministratedSchemaCount {
			get => GetTypedColumnValue<int>("SSPAdministratedSchemaCount");
			set => SetColumnValue("SSPAdministratedSchemaCount", value);
		}

		/// <summary>
		/// Name of the licence package: the value read under this name together with the licence,
		/// or else the name of the licence package record.
		/// </summary>
		public string SysPackageName {
			get {
				DorraVex.Core.Entities.EntityColumnValue columnValue = FindEntityColumnValue("SysPackageName");
				return columnValue != null ? columnValue.Value as string : SysLicPackage?.Name;
			}
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysLic(this);
		}

		#endregion

	}

	#endregion

}
