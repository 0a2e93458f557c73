namespace DorraVex.Core.Configuration
{
	using System;
	using System.IO;

	#region Class: SysLocalizableValue

	/// <summary>
	/// Localizable value of a schema resource in a culture, kept per package.
	/// </summary>
	public class SysLocalizableValue : SysBaseEntity
	{

		#region Fields: Private

		private SysPackage _sysPackage;
		private SysSchema _sysSchema;
		private SysCulture _sysCulture;

		#endregion

		#region Constructors: Public

		public SysLocalizableValue(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysLocalizableValue";
		}

		public SysLocalizableValue(SysLocalizableValue source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the package.
		/// </summary>
		public Guid SysPackageId {
			get => GetTypedColumnValue<Guid>("SysPackageId");
			set {
				SetColumnValue("SysPackageId", value);
				_sysPackage = null;
			}
		}

		/// <summary>
		/// Package.
		/// </summary>
		public SysPackage SysPackage {
			get => _sysPackage ?? (_sysPackage = LookupColumnEntities.GetEntity("SysPackage") as SysPackage);
		}

		/// <summary>
		/// Identifier of the schema.
		/// </summary>
		public Guid SysSchemaId {
			get => GetTypedColumnValue<Guid>("SysSchemaId");
			set {
				SetColumnValue("SysSchemaId", value);
				_sysSchema = null;
			}
		}

		/// <summary>
		/// Schema.
		/// </summary>
		public SysSchema SysSchema {
			get => _sysSchema ?? (_sysSchema = LookupColumnEntities.GetEntity("SysSchema") as SysSchema);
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
		/// Key of the resource.
		/// </summary>
		public string Key {
			get => GetTypedColumnValue<string>("Key");
			set => SetColumnValue("Key", value);
		}

		/// <summary>
		/// Text value.
		/// </summary>
		public string Value {
			get => GetTypedColumnValue<string>("Value");
			set => SetColumnValue("Value", value);
		}

		/// <summary>
		/// Kind of the resource.
		/// </summary>
		public DorraVex.Common.LocalizableResourceType ResourceType {
			get => GetTypedColumnValue<DorraVex.Common.LocalizableResourceType>("ResourceType");
			set => SetColumnValue("ResourceType", value);
		}

		/// <summary>
		/// Image value.
		/// </summary>
		public Stream ImageData {
			get => GetStreamValue("ImageData");
			set => SetStreamValue("ImageData", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysLocalizableValue(this);
		}

		#endregion

	}

	#endregion

}
