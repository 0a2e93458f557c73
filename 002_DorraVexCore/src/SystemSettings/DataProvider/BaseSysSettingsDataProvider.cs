/*
 * Holds what the database-backed and cache-backed providers share: four loaders built from one
 * UserConnection, and four IDataItem properties. Each subclass assigns the properties in its
 * constructor, choosing whether items query the database directly or go through a cache. The
 * properties stay null until a subclass sets them.
 */
using DorraVex.Core.SystemSettings.DbLoaders;
using DorraVex.Core.SystemSettings.Objects;
using System;

namespace DorraVex.Core.SystemSettings.DataProvider
{
	internal class BaseSysSettingsDataProvider : ISysSettingsDataProvider
	{
		/// <summary>
		/// The loaders are created here, before the subclass constructor body runs, so subclasses
		/// can pass them to the items they build.
		/// </summary>
		protected BaseSysSettingsDataProvider(UserConnection userConnection)
		{
			SysSettingsDataLoader = new SysSettingsMetaDataLoader(userConnection);
			AllSettingsValuesDataLoader = new DbSysSettingsValuesLoader(userConnection);
			AdminUnitsDataLoader = new DbSysAdminUnitLoader(userConnection);
			SysSettingsRightsLoader = new DbSysSettingsRightsLoader(userConnection);
		}

		protected IDataLoader<string, ISysSettings> SysSettingsDataLoader { get; }

		protected IDataLoader<string, SysSettingsValues> AllSettingsValuesDataLoader { get; }

		protected IDataLoader<Guid, SysAdminUnit> AdminUnitsDataLoader { get; }

		protected IDataLoader<string, ISysSettingsRights> SysSettingsRightsLoader { get; }

		public IDataItem<string, ISysSettings> SysSettings { get; protected set; }

		public IDataItem<string, SysSettingsValues> AllSettingsValues { get; protected set; }

		public IDataItem<Guid, SysAdminUnit> AdminUnits { get; protected set; }

		public IDataItem<string, ISysSettingsRights> SettingsRights { get; protected set; }
	}
}
