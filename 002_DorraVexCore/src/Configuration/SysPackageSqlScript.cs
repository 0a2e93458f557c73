/*
 * Typed entity wrapper over the SysPackageSqlScript schema: each property reads or writes a named
 * column through the base class's typed accessors, so the object keeps no column data of its own.
 * The only extra state is a cached SysPackage lookup, which the SysPackageId setter drops so that
 * a changed key is looked up again. Clone builds its copy through the copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;
	using DorraVex.Core.Packages;

	public class SysPackageSqlScript : SysBaseEntity
	{
		private SysPackage _sysPackage;

		public SysPackageSqlScript(UserConnection userConnection)
			: base(userConnection)
		{
			SchemaName = "SysPackageSqlScript";
		}

		/// <summary>
		/// The private lookup cache is not copied here, so a clone starts with an empty cache and
		/// does its own lookup on first read.
		/// </summary>
		public SysPackageSqlScript(SysPackageSqlScript source)
			: base(source)
		{ }

		public Guid UId
		{
			get => GetTypedColumnValue<Guid>("UId");
			set => SetColumnValue("UId", value);
		}

		public Guid SysPackageId
		{
			get => GetTypedColumnValue<Guid>("SysPackageId");
			set
			{
				SetColumnValue("SysPackageId", value);
				_sysPackage = null;
			}
		}

		public string Name
		{
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Caches the lookup entity on first read; if the lookup is not a SysPackage, the cast
		/// gives null, so nothing is cached and each later read looks it up again.
		/// </summary>
		public SysPackage SysPackage => _sysPackage ?? (_sysPackage =
			LookupColumnEntities.GetEntity("SysPackage") as SysPackage);

		public DBEngineType DBEngineType
		{
			get => GetTypedColumnValue<DBEngineType>("DBEngineType");
			set => SetColumnValue("DBEngineType", value);
		}

		public SysPackageSqlScriptInstallType InstallType
		{
			get => GetTypedColumnValue<SysPackageSqlScriptInstallType>("InstallType");
			set => SetColumnValue("InstallType", value);
		}

		public bool IsChanged
		{
			get => GetTypedColumnValue<bool>("IsChanged");
			set => SetColumnValue("IsChanged", value);
		}

		public bool IsLocked
		{
			get => GetTypedColumnValue<bool>("IsLocked");
			set => SetColumnValue("IsLocked", value);
		}

		public bool NeedInstall
		{
			get => GetTypedColumnValue<bool>("NeedInstall");
			set => SetColumnValue("NeedInstall", value);
		}

		public string LastError
		{
			get => GetTypedColumnValue<string>("LastError");
			set => SetColumnValue("LastError", value);
		}

		public override object Clone()
		{
			return new SysPackageSqlScript(this);
		}
	}
}
