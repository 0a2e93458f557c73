namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Store;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Вспомогательные методы для работы с <see cref="UserConnection"/>.
	/// </summary>
	internal static class UserConnectionUtilities
	{
		#region Methods: Private

		/// <summary>
		/// Splits "Schema.Column" paths into schema keys. "Account.Name" adds Name under Account,
		/// while a plain "Account" only ensures the key with an empty list.
		/// </summary>
		private static Dictionary<string, IEnumerable<string>> GetIgnoreSelectRightsSchemaColumns(
				IEnumerable<string> schemaColumnPaths) {
			var columnsBySchemaNames = new Dictionary<string, IEnumerable<string>>();
			foreach (string schemaColumnPath in schemaColumnPaths) {
				// Only the first dot separates, so in "A.B.C" the schema is A and the column is
				// "B.C".
				int nextIndex = schemaColumnPath.IndexOf('.');
				bool isSchemaColumnPath = nextIndex != -1;
				string schemaName = isSchemaColumnPath
					? schemaColumnPath.Substring(0, nextIndex)
					: schemaColumnPath;
				string columnName = isSchemaColumnPath ? schemaColumnPath.Substring(nextIndex + 1) : string.Empty;
				if (!columnsBySchemaNames.ContainsKey(schemaName)) {
					columnsBySchemaNames.Add(schemaName, new List<string>());
				}
				// Duplicate paths add the column again because the lists are never deduplicated.
				if (columnName.IsNotNullOrEmpty()) {
					(columnsBySchemaNames[schemaName] as List<string>).Add(columnName);
				}
			}
			return columnsBySchemaNames;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает кешируемый элемент из сессионного кеша по имени с учетом кеширования
		/// в <see cref="UserConnection.RequestData"/>.
		/// Предварительно создаёт локальную копию сессионного кеша с синхронизацией по сессии
		/// для обеспечения консистентности данных в сессионном локальном кеше. 
		/// </summary>
		/// <typeparam name="T">Тип кешируемого объекта.</typeparam>
		/// <param name="source">
		/// Источник <see cref="UserConnection"/> для 
		/// получения кешируемой информации из 
		/// <see cref="UserConnection.RequestData"/>
		/// или <see cref="UserConnection.SessionCache"/>.
		/// </param>
		/// <param name="name">Имя элемента в кеше.</param>
		/// <returns>Значение элемента в кеше или null.</returns>
		public static T GetSessionCacheItemWithRequestDataCaching<T>(this UserConnection source, string name)
				where T : class {
			// The request-level copy is checked first so repeated reads in one request skip the
			// session cache.
			if (source.RequestData[name] is T item) {
				return item;
			}
			item = source.
					SessionCache.WithLocalCaching(source.SessionId)[name] as T;
			// A miss is stored as null too, so the next read in the same request again falls
			// through to the session cache.
			source.RequestData[name] = item;
			return item;
		}

		/// <summary>
		/// Записывает кешируемый элемент в сессионный кеш по имени, а также выполняет запись
		/// в <see cref="UserConnection.RequestData"/>.
		/// Для синхронизации с локальными копиями сессионного кеша, также выполняет запись
		/// в сессионный кеш в виде локальной копии с синхронизацией.
		/// </summary>
		/// <typeparam name="T">Тип кешируемого объекта.</typeparam>
		/// <param name="source">Источник <see cref="UserConnection" />.</param>
		/// <param name="name">Имя элемента в кеше.</param>
		/// <param name="value">Значение элемента. Допускается запись <see langword="null"/> .
		/// В таком случае элемент будет удален.</param>
		public static void SetSessionCacheItemWithRequestDataCaching<T>(
				this UserConnection source, string name, T value)
				where T : class {
			// Both stores are written so later reads in this request and in other copies of the
			// session cache agree.
			source.RequestData[name] = value;
			source.SessionCache.WithLocalCaching(source.SessionId).SetOrRemoveValue(name, value);
		}

		/// <summary>
		/// Возвращает закешированные пути колонок схем из системной настройки 
		/// "IgnoreSelectRightsSchemaList",
		/// предназначенных для проверки прав. У записей без пути колонки ключом является имя
		/// схемы; значением в таком случае будет пустая коллекция.
		/// </summary>
		/// <param name="source">Источник <see cref="UserConnection"/>.</param>
		/// <returns>Закешированные пути колонок схем.</returns>
		public static Dictionary<string, IEnumerable<string>> GetIgnoreSelectRightsSchemaNames(
				this UserConnection source) {
			string sysSettingName = "IgnoreSelectRightsSchemaList";
			// The raw setting string is cached and is parsed again on every call.
			string resultString = source.GetSessionCacheItemWithRequestDataCaching<string>(sysSettingName);
			if (resultString == null) {
				if (GlobalAppSettings.FeatureUseSysSettingsEngine) {
					SysSettings.TryGetValueWithRightsChecking(source, sysSettingName, out object value);
					// A missing value is stored as an empty string instead of null, so the setting
					// is not looked up again on later calls.
					resultString = (string)value ?? string.Empty;
				} else {
					resultString =
							SysSettings.GetValue(source, sysSettingName, string.Empty);
				}
				source.SetSessionCacheItemWithRequestDataCaching(sysSettingName, resultString);
			}
			// An empty setting gives null, not an empty dictionary. Entries are trimmed, so "A;
			// B.C" yields A and B with [C].
			return resultString.IsNullOrEmpty() ? null
					: GetIgnoreSelectRightsSchemaColumns(resultString.Split(';')
							.Select(name => name.Trim())
							.ToList());
		}

		#endregion

	}
}
