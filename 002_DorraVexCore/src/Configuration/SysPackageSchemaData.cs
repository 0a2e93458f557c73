namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysPackageSchemaData

	/// <summary>
	/// Data of an entity schema that a package carries.
	/// </summary>
	public class SysPackageSchemaData : SysBasePackageElement
	{

		#region Fields: Private

		private SysSchema _sysSchema;

		#endregion

		#region Constructors: Public

		public SysPackageSchemaData(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysPackageSchemaData";
		}

		public SysPackageSchemaData(SysPackageSchemaData source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the entity schema.
		/// </summary>
		public Guid SysSchemaId {
			get => GetTypedColumnValue<Guid>("SysSchemaId");
			set {
				SetColumnValue("SysSchemaId", value);
				_sysSchema = null;
			}
		}

		/// <summary>
		/// Entity schema.
		/// </summary>
		public SysSchema SysSchema {
			get => _sysSchema ?? (_sysSchema = LookupColumnEntities.GetEntity("SysSchema") as SysSchema);
		}

		/// <summary>
		/// Install type.
		/// </summary>
		public int InstallType {
			get => GetTypedColumnValue<int>("InstallType");
			set => SetColumnValue("InstallType", value);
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
			return new SysPackageSchemaData(this);
		}

		#endregion

	}

	#endregion

}
