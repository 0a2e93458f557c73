namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysLicUser

	/// <summary>
	/// Licence of a licence package given to a user.
	/// </summary>
	public class SysLicUser : SysBaseEntity
	{

		#region Fields: Private

		private SysLicPackage _sysLicPackage;
		private SysAdminUnit _sysUser;

		#endregion

		#region Constructors: Public

		public SysLicUser(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysLicUser";
		}

		public SysLicUser(SysLicUser source)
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
		/// Identifier of the user.
		/// </summary>
		public Guid SysUserId {
			get => GetTypedColumnValue<Guid>("SysUserId");
			set {
				SetColumnValue("SysUserId", value);
				_sysUser = null;
			}
		}

		/// <summary>
		/// User.
		/// </summary>
		public SysAdminUnit SysUser {
			get => _sysUser ?? (_sysUser = LookupColumnEntities.GetEntity("SysUser") as SysAdminUnit);
		}

		/// <summary>
		/// Whether the licence is in use.
		/// </summary>
		public bool Active {
			get => GetTypedColumnValue<bool>("Active");
			set => SetColumnValue("Active", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysLicUser(this);
		}

		#endregion

	}

	#endregion

}
