/*
 * Supplies the uncached path. Each DbItem forwards directly to its loader, so every read queries
 * the database and nothing is kept between calls. SysSettingsDbDataProvider wraps each of the four
 * base loaders in a DbItem.
 */
using DorraVex.Core.SystemSettings.DbLoaders;
using DorraVex.Core.SystemSettings.Objects;
using System;

namespace DorraVex.Core.SystemSettings.DataProvider
{
	internal class DbItem<TKey, TValue> : IDataItem<TKey, TValue> where TValue : class, ICloneable
	{
		internal DbItem(IDataLoader<TKey, TValue> loader)
		{
			Loader = loader;
		}

		private IDataLoader<TKey, TValue> Loader { get; }

		private System.Collections.Generic.Dictionary<TKey, TValue> LoadAll()
		{
			return Loader.LoadAll();
		}

		private TValue Load(TKey key)
		{
			return Loader.Load(key);
		}

		public System.Collections.Generic.Dictionary<TKey, TValue> GetAll()
		{
			// Values are not cloned, because each LoadAll call builds new objects.
			return LoadAll();
		}

		public bool TryGet(TKey key, out TValue value)
		{
			// A null from the loader means the key does not exist.
			value = Load(key);
			return value != null;
		}

		public bool TryReload(TKey key)
		{
			// There is nothing stored to refresh, so this only reports whether the key still
			// exists in the database.
			return Load(key) != null;
		}

		public void Expire()
		{
			// Очистка кэша не предусмотрена в этом источнике данных
		}
	}

	internal class SysSettingsDbDataProvider : BaseSysSettingsDataProvider
	{
		internal SysSettingsDbDataProvider(UserConnection userConnection) : base(userConnection)
		{
			SysSettings = new DbItem<string, ISysSettings>(SysSettingsDataLoader);
			AllSettingsValues = new DbItem<string, SysSettingsValues>(AllSettingsValuesDataLoader);
			AdminUnits = new DbItem<Guid, SysAdminUnit>(AdminUnitsDataLoader);
			SettingsRights = new DbItem<string, ISysSettingsRights>(SysSettingsRightsLoader);
		}
	}
}
