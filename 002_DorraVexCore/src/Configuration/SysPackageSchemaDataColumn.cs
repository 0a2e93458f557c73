namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysPackageSchemaDataColumn

	/// <summary>
	/// Column of package schema data, with how it is installed.
	/// </summary>
	public class SysPackageSchemaDataColumn : SysBaseEntity
	{

		#region Fields: Private

		private SysPackageSchemaData _sysPackageSchemaData;

		#endregion

		#region Constructors: Public

		public SysPackageSchemaDataColumn(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPackageSchemaDataColumn";
		}

		public SysPackageSchemaDataColumn(SysPackageSchemaDataColumn source)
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
		/// Identifier of the schema column.
		/// </summary>
		public Guid PackageSchemaColumnUId {
			get => GetTypedColumnValue<Guid>("PackageSchemaColumnUId");
			set => SetColumnValue("PackageSchemaColumnUId", value);
		}

		/// <summary>
		/// Name of the column.
		/// </summary>
		public string ColumnName {
			get => GetTypedColumnValue<string>("ColumnName");
			set => SetColumnValue("ColumnName", value);
		}

		/// <summary>
		/// Identifier of the data value type of the column.
		/// </summary>
		public Guid DataValueTypeUId {
			get => GetTypedColumnValue<Guid>("DataValueTypeUId");
			set => SetColumnValue("DataValueTypeUId", value);
		}

		/// <summary>
		/// Whether the column is a key column.
		/// </summary>
		public bool IsKey {
			get => GetTypedColumnValue<bool>("IsKey");
			set => SetColumnValue("IsKey", value);
		}

		/// <summary>
		/// Whether the column is updated on install.
		/// </summary>
		public bool IsForceUpdate {
			get => GetTypedColumnValue<bool>("IsForceUpdate");
			set => SetColumnValue("IsForceUpdate", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysPackageSchemaDataColumn(this);
		}

		#endregion

	}

	#endregion

}
