/*
 * Reads system setting values from SysSettings left-joined to SysSettingsValue and groups rows by
 * setting code into one value per admin unit id. The IDataLoader methods, which the cache uses,
 * read only settings flagged IsCacheable and return SecureText and DateTime values raw.
 * IDbSysSettingsValuesLoader.Load ignores that flag and converts every value through
 * GetValueForLoad. Rows with an empty or unknown value type name are logged and skipped. Within a
 * code, the first row for each admin unit wins.
 */
using DorraVex.Core.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.SystemSettings.Objects;
using Common.Logging;

namespace DorraVex.Core.SystemSettings.DbLoaders
{
	internal class DbSysSettingsValuesLoader : IDataLoader<string, SysSettingsValues>, IDbSysSettingsValuesLoader
	{
		private static readonly ILog _logger = LogManager.GetLogger("DorraVex");

		internal DbSysSettingsValuesLoader(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}

		private UserConnection UserConnection { get; }
		
		/// <summary>
		/// The sort by Code and then Position decides which row wins when one admin unit has
		/// several rows for a code.
		/// </summary>
		private Select BuildAllCacheableSettingsValuesQuery()
		{
			return new Select(UserConnection)
				.Column("Code")
				.Column("ValueTypeName")
				.Column("Position")
				.Column("SysAdminUnitId")
				.Column("TextValue")
				.Column("IntegerValue")
				.Column("FloatValue")
				.Column("BooleanValue")
				.Column("DateTimeValue")
				.Column("GuidValue")
				.Column("BinaryValue")
				.From("SysSettings")
				.LeftOuterJoin("SysSettingsValue")
					.On("SysSettings", "Id").IsEqual("SysSettingsValue", "SysSettingsId")
				.Where("SysSettings", "IsCacheable").IsEqual(Column.Parameter(true))
				.OrderByAsc("Code")
				.OrderByAsc("Position") as Select;
		}

		/// <summary>
		/// Same shape as the full query, limited to one code that must also be cacheable, and
		/// sorted by Position only.
		/// </summary>
		private Select BuildCacheableSettingsValuesQuery(string code)
		{
			return new Select(UserConnection)
				.Column("Code")
				.Column("ValueTypeName")
				.Column("Position")
				.Column("SysAdminUnitId")
				.Column("TextValue")
				.Column("IntegerValue")
				.Column("FloatValue")
				.Column("BooleanValue")
				.Column("DateTimeValue")
				.Column("GuidValue")
				.Column("BinaryValue")
				.From("SysSettings")
				.LeftOuterJoin("SysSettingsValue")
					.On("SysSettings", "Id").IsEqual("SysSettingsValue", "SysSettingsId")
				.Where("SysSettings", "Code").IsEqual(Column.Parameter(code))
				.And("SysSettings", "IsCacheable").IsEqual(Column.Parameter(true))
				.OrderByAsc("Position")
				as Select;
		}

		/// <summary>
		/// Unlike the cacheable query, this returns the code's rows whether or not IsCacheable is
		/// set.
		/// </summary>
		private Select BuildSettingsValuesQuery(string code)
		{
			return new Select(UserConnection)
				.Column("Code")
				.Column("ValueTypeName")
				.Column("Position")
				.Column("SysAdminUnitId")
				.Column("TextValue")
				.Column("IntegerValue")
				.Column("FloatValue")
				.Column("BooleanValue")
				.Column("DateTimeValue")
				.Column("GuidValue")
				.Column("BinaryValue")
				.From("SysSettings")
				.LeftOuterJoin("SysSettingsValue")
					.On("SysSettings", "Id").IsEqual("SysSettingsValue", "SysSettingsId")
				.Where("SysSettings", "Code").IsEqual(Column.Parameter(code))
				.OrderByAsc("Position")
				as Select;
		}

		/// <summary>
		/// The value column is the name of the type's base DB type followed by "Value". For
		/// example, a base type named Integer reads IntegerValue. That name must match one of the
		/// selected value columns.
		/// </summary>
		private object GetRawSettingsValueFromDataReader(IDataReader dataReader)
		{
			string valueTypeName = dataReader.GetColumnValue<string>("ValueTypeName");
			DBDataValueType dataValueType = (DBDataValueType)
				UserConnection.DataValueTypeManager.GetInstanceByName(valueTypeName);
			string columnName = dataValueType.GetBaseDBType().Name + "Value";

			// SecureText and DateTime values skip GetValueForLoad. DBNull becomes null, and any
			// other value is returned exactly as the reader gives it.
			if (valueTypeName == "SecureText" || valueTypeName == "DateTime")
			{
				if (DBNull.Value.Equals(dataReader[columnName]))
				{
					return null;
				}
				return dataReader[columnName];
			}
			else
			{
				return dataValueType.GetValueForLoad(UserConnection, dataReader[columnName]);
			}
		}
		
		/// <summary>
		/// Resolves the column the same way, but always converts through GetValueForLoad, including
		/// SecureText and DateTime.
		/// </summary>
		private object GetSettingsValueFromDataReader(IDataReader dataReader)
		{
			string valueTypeName = dataReader.GetColumnValue<string>("ValueTypeName");
			DBDataValueType dataValueType = (DBDataValueType)UserConnection.DataValueTypeManager.GetInstanceByName(valueTypeName);
			string columnName = dataValueType.GetBaseDBType().Name + "Value";

			return dataValueType.GetValueForLoad(UserConnection, dataReader[columnName]);
		}

		/// <summary>
		/// Rejects a row when its type name is empty or not known to the connection's
		/// DataValueTypeManager. It logs the code so the bad setting can be found.
		/// </summary>
		private bool ValidateDataRecord(IDataReader dataReader)
		{
			string valueTypeName = dataReader.GetColumnValue<string>("ValueTypeName");
			if (StringUtilities.IsNullOrEmpty(valueTypeName) ||
				UserConnection.DataValueTypeManager.FindItemByName(valueTypeName) == null)
			{
				_logger.ErrorFormat("System setting item with code {0} has invalid value type", 
					dataReader.GetColumnValue<string>("Code"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds a map from code to a map from admin unit to value, then wraps each inner map's
		/// pairs in a SysSettingsValues. Example: rows (X, Position 1, U1, a), (X, Position 2, U1,
		/// b) and (X, Position 3, U2, c) give X with U1 mapped to a and U2 mapped to c.
		/// </summary>
		Dictionary<string, SysSettingsValues> IDataLoader<string, SysSettingsValues>.LoadAll()
		{
			Select selectQuery = BuildAllCacheableSettingsValuesQuery();
			var collection = new Dictionary<string, Dictionary<Guid, object>>();

			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			using (IDataReader dataReader = selectQuery.ExecuteReader(dbExecutor))
			{
				while (dataReader.Read())
				{
					if (ValidateDataRecord(dataReader))
					{
						string code = dataReader.GetColumnValue<string>("Code");
						if (!collection.TryGetValue(code, out var item))
						{
							item = new Dictionary<Guid, object>();
							collection.Add(code, item);
						}

						Guid adminUnitId = dataReader.GetColumnValue<Guid>("SysAdminUnitId");
						// Rows arrive sorted by Position, so the lowest Position wins for each
						// admin unit and later rows are ignored.
						if (!item.ContainsKey(adminUnitId))
						{
							object value = GetRawSettingsValueFromDataReader(dataReader);
							item.Add(adminUnitId, value);
						}
					}
				}
			}
			// A code whose rows all failed validation never gets an entry. Codes are keyed with
			// the default ordinal, case-sensitive string comparer.
			return collection.ToDictionary(x => x.Key, x => new SysSettingsValues(x.Value.ToArray()));
		}

		/// <summary>
		/// Serves single-key reloads for the cache. The IsCacheable filter means a setting that
		/// exists but is not cacheable gives no rows.
		/// </summary>
		SysSettingsValues IDataLoader<string, SysSettingsValues>.Load(string key)
		{
			Select selectQuery = BuildCacheableSettingsValuesQuery(key);

			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			using (IDataReader dataReader = selectQuery.ExecuteReader(dbExecutor))
			{
				var collection = new Dictionary<Guid, object>();
				while (dataReader.Read())
				{
					if (ValidateDataRecord(dataReader))
					{
						Guid adminUnitId = dataReader.GetColumnValue<Guid>("SysAdminUnitId");
						if (!collection.ContainsKey(adminUnitId))
						{
							object value = GetRawSettingsValueFromDataReader(dataReader);
							collection.Add(adminUnitId, value);
						}
					}
				}
				// Returns null when no valid rows remain, and a cache reload treats that as the
				// key being removed.
				return collection.Count > 0 ? new SysSettingsValues(collection.ToArray()) : null;
			}
		}

		/// <summary>
		/// Used outside the cache path. It reads any setting regardless of IsCacheable and converts
		/// every value, SecureText and DateTime included, through GetValueForLoad.
		/// </summary>
		SysSettingsValues IDbSysSettingsValuesLoader.Load(string code)
		{
			Select selectQuery = BuildSettingsValuesQuery(code);

			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			using (IDataReader dataReader = selectQuery.ExecuteReader(dbExecutor))
			{
				var collection = new Dictionary<Guid, object>();
				while (dataReader.Read())
				{
					if (ValidateDataRecord(dataReader))
					{
						Guid adminUnitId = dataReader.GetColumnValue<Guid>("SysAdminUnitId");
						if (!collection.ContainsKey(adminUnitId))
						{
							object value = GetSettingsValueFromDataReader(dataReader);
							collection.Add(adminUnitId, value);
						}
					}
				}
				return collection.Count > 0 ? new SysSettingsValues(collection.ToArray()) : null;
			}
		}
	}
}
