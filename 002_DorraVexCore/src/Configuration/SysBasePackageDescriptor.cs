namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysBasePackageDescriptor

	/// <summary>
	/// Base record of what a package holds: its own UId, a Name and the package it belongs to.
	/// </summary>
	public class SysBasePackageDescriptor : SysBaseEntity
	{

		#region Fields: Private

		private SysPackage _sysPackage;

		#endregion

		#region Constructors: Public

		public SysBasePackageDescriptor(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysBasePackageDescriptor";
		}

		public SysBasePackageDescriptor(SysBasePackageDescriptor source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the element, the same in every configuration.
		/// </summary>
		public Guid UId {
			get => GetTypedColumnValue<Guid>("UId");
			set => SetColumnValue("UId", value);
		}

		/// <summary>
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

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
		/// Name of the package.
		/// </summary>
		public string SysPackageName {
			get => GetTypedColumnValue<string>("SysPackageName");
			set {
				SetColumnValue("SysPackageName", value);
				if (_sysPackage != null) {
					_sysPackage.Name = value;
				}
			}
		}

		/// <summary>
		/// Package.
		/// </summary>
		public SysPackage SysPackage {
			get => _sysPackage ?? (_sysPackage = LookupColumnEntities.GetEntity("SysPackage") as SysPackage);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysBasePackageDescriptor(this);
		}

		#endregion

	}

	#endregion

}
