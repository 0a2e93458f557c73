namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysPackageDataLcz

	/// <summary>
	/// Localized data of package schema data in a culture.
	/// </summary>
	public class SysPackageDataLcz : SysBaseEntity
	{

		#region Fields: Private

		private SysPackageSchemaData _sysPackageSchemaData;
		private SysCulture _sysCulture;

		#endregion

		#region Constructors: Public

		public SysPackageDataLcz(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPackageDataLcz";
		}

		public SysPackageDataLcz(SysPackageDataLcz source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the package schema data.
		/// </summary>
		public Guid SysPackageSchemaDataId {
			get => GetTypedColumnValue<Guid>("SysPackageSchemaDataId");
			set {
				SetColumnValue("SysPackageSchemaDataId", value);
				_sysPackageSchemaData = null;
			}
		}

		/// <summary>
		/// Package schema data.
		/// </summary>
		public SysPackageSchemaData SysPackageSchemaData {
			get => _sysPackageSchemaData ?? (_sysPackageSchemaData = LookupColumnEntities.GetEntity("SysPackageSchemaData") as SysPackageSchemaData);
		}

		/// <summary>
		/// Identifier of the culture.
		/// </summary>
		public Guid SysCultureId {
			get => GetTypedColumnValue<Guid>("SysCultureId");
			set {
				SetColumnValue("SysCultureId", value);
				_sysCulture = null;
			}
		}

		/// <summary>
		/// Culture.
		/// </summary>
		public SysCulture SysCulture {
			get => _sysCulture ?? (_sysCulture = LookupColumnEntities.GetEntity("SysCulture") as SysCulture);
		}

		/// <summary>
		/// Data.
		/// </summary>
		public Stream Data {
			get => GetStreamValue("Data");
			set => SetStreamValue("Data", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPackageDataLcz(this);
		}

		#endregion

	}

	#endregion

}
