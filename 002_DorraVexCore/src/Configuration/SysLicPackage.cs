namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysLicPackage

	/// <summary>
	/// Licence package: the operations it grants and the key that signs them.
	/// </summary>
	public class SysLicPackage : SysBaseLookup
	{

		#region Constructors: Public

		public SysLicPackage(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysLicPackage";
		}

		public SysLicPackage(SysLicPackage source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Operations of the package.
		/// </summary>
		public string Operations {
			get => GetTypedColumnValue<string>("Operations");
			set => SetColumnValue("Operations", value);
		}

		/// <summary>
		/// Key of the operations.
		/// </summary>
		public string Key {
			get => GetTypedColumnValue<string>("Key");
			set => SetColumnValue("Key", value);
		}

		/// <summary>
		/// Public key the keys are checked with.
		/// </summary>
		public string PublicKey {
			get => GetTypedColumnValue<string>("PublicKey");
			set => SetColumnValue("PublicKey", value);
		}

		/// <summary>
		/// Whether the package licenses portal users.
		/// </summary>
		public bool IsSsp {
			get => GetTypedColumnValue<bool>("IsSsp");
			set => SetColumnValue("IsSsp", value);
		}

		/// <summary>
		/// Whether licences are given to users.
		/// </summary>
		public bool UseUserAssociation {
			get => GetTypedColumnValue<bool>("UseUserAssociation");
			set => SetColumnValue("UseUserAssociation", value);
		}

		/// <summary>
		/// Largest count of a server licence.
		/// </summary>
		public int ServerConditionMaxCount {
			get => GetTypedColumnValue<int>("ServerConditionMaxCount");
			set => SetColumnValue("ServerConditionMaxCount", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysLicPackage(this);
		}

		#endregion

	}

	#endregion

}
