namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysSettingsValue

	/// <summary>
	/// Value of a system setting for an administration unit, in the column of the setting's value type.
	/// </summary>
	public class SysSettingsValue : SysBaseEntity
	{

		#region Fields: Private

		private SysSettings _sysSettings;
		private SysAdminUnit _sysAdminUnit;

		#endregion

		#region Constructors: Public

		public SysSettingsValue(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysSettingsValue";
		}

		public SysSettingsValue(SysSettingsValue source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the system setting.
		/// </summary>
		public Guid SysSettingsId {
			get => GetTypedColumnValue<Guid>("SysSettingsId");
			set {
				SetColumnValue("SysSettingsId", value);
				_sysSettings = null;
			}
		}

		/// <summary>
		/// System setting.
		/// </summary>
		public SysSettings SysSettings {
			get => _sysSettings ?? (_sysSettings = LookupColumnEntities.GetEntity("SysSettings") as SysSettings);
		}

		/// <summary>
		/// Identifier of the administration unit.
		/// </summary>
		public Guid SysAdminUnitId {
			get => GetTypedColumnValue<Guid>("SysAdminUnitId");
			set {
				SetColumnValue("SysAdminUnitId", value);
				_sysAdminUnit = null;
			}
		}

		/// <summary>
		/// Administration unit.
		/// </summary>
		public SysAdminUnit SysAdminUnit {
			get => _sysAdminUnit ?? (_sysAdminUnit = LookupColumnEntities.GetEntity("SysAdminUnit") as SysAdminUnit);
		}

		/// <summary>
		/// Whether this is the default value.
		/// </summary>
		public bool IsDef {
			get => GetTypedColumnValue<bool>("IsDef");
			set => SetColumnValue("IsDef", value);
		}

		/// <summary>
		/// Position, which orders the values of a setting.
		/// </summary>
		public int Position {
			get => GetTypedColumnValue<int>("Position");
			set => SetColumnValue("Position", value);
		}

		/// <summary>
		/// Text value.
		/// </summary>
		public string TextValue {
			get => GetTypedColumnValue<string>("TextValue");
			set => SetColumnValue("TextValue", value);
		}

		/// <summary>
		/// Integer value.
		/// </summary>
		public int IntegerValue {
			get => GetTypedColumnValue<int>("IntegerValue");
			set => SetColumnValue("IntegerValue", value);
		}

		/// <summary>
		/// Float value.
		/// </summary>
		public decimal FloatValue {
			get => GetTypedColumnValue<decimal>("FloatValue");
			set => SetColumnValue("FloatValue", value);
		}

		/// <summary>
		/// Boolean value.
		/// </summary>
		public bool BooleanValue {
			get => GetTypedColumnValue<bool>("BooleanValue");
			set => SetColumnValue("BooleanValue", value);
		}

		/// <summary>
		/// Date and time value.
		/// </summary>
		public DateTime DateTimeValue {
			get => GetTypedColumnValue<DateTime>("DateTimeValue");
			set => SetColumnValue("DateTimeValue", value);
		}

		/// <summary>
		/// Guid value.
		/// </summary>
		public Guid GuidValue {
			get => GetTypedColumnValue<Guid>("GuidValue");
			set => SetColumnValue("GuidValue", value);
		}

		/// <summary>
		/// Binary value.
		/// </summary>
		public Stream BinaryValue {
			get => GetStreamValue("BinaryValue");
			set => SetStreamValue("BinaryValue", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysSettingsValue(this);
		}

		#endregion

	}

	#endregion

}
