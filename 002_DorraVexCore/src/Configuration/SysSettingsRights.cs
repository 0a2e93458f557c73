namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysSettingsRights

	/// <summary>
	/// Operations that grant reading and changing a system setting.
	/// </summary>
	public class SysSettingsRights : SysBaseEntity
	{

		#region Constructors: Public

		public SysSettingsRights(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysSettingsRights";
		}

		public SysSettingsRights(SysSettingsRights source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Code of the system setting.
		/// </summary>
		public string SysSettingsCode {
			get => GetTypedColumnValue<string>("SysSettingsCode");
			set => SetColumnValue("SysSettingsCode", value);
		}

		/// <summary>
		/// Code of the operation that grants reading.
		/// </summary>
		public string ReadOperationCode {
			get => GetTypedColumnValue<string>("ReadOperationCode");
			set => SetColumnValue("ReadOperationCode", value);
		}

		/// <summary>
		/// Code of the operation that grants reading and changing.
		/// </summary>
		public string ReadWriteOperationCode {
			get => GetTypedColumnValue<string>("ReadWriteOperationCode");
			set => SetColumnValue("ReadWriteOperationCode", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysSettingsRights(this);
		}

		#endregion

	}

	#endregion

}
