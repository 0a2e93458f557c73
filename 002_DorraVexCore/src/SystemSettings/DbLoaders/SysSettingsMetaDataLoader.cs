/*
 * Loads system setting metadata from the SysSettings table into SysSettingsMetaData objects keyed
 * by code. LoadAll reads every row and Load reads the rows for one code. Both log and skip rows
 * whose value type name is empty or unknown to the connection's type manager.
 */
using DorraVex.Core.DB;
using DorraVex.Core.SystemSettings.Objects;
using System.Collections.Generic;
using System.Data;
using DorraVex.Common;
using Common.Logging;

namespace DorraVex.Core.SystemSettings.DbLoaders
{
	internal class SysSettingsMetaDataLoader : IDataLoader<string, ISysSettings>
	{
		private static readonly ILog _logger = LogManager.GetLogger("DorraVex");

		public SysSettingsMetaDataLoader(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}

		private UserConnection UserConnection { get; }

		/// <summary>
		/// No filter and no ordering are applied, so LoadAll covers every setting in the table,
		/// cacheable or not.
		/// </summary>
		private Select GetSelectQuery()
		{
			var selectQuery = new Select(UserConnection)
							.Column("Id")
							.Column("Name")
							.Column("Code")
							.Column("Description")
							.Column("ValueTypeName")
							.Column("IsPersonal")
							.Column("IsCacheable")
							.Column("IsSSPAvailable")
							.Column("ReferenceSchemaUId")
							.From("SysSettings");
			return selectQuery;
		}

		/// <summary>
		/// Adds a Code filter to the base query, passed as a query parameter.
		/// </summary>
		private Select GetSelectQuery(string code)
		{
			Select selectQuery = GetSelectQuery();
			selectQuery.Where("Code").IsEqual(new QueryParameter(code));
			return selectQuery;
		}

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
		/// Each entry is keyed by the Code of the built object. Two valid rows with the same code
		/// make Dictionary.Add throw ArgumentException.
		/// </summary>
		public Dictionary<string, ISysSettings> LoadAll()
		{
			Select selectQuery = GetSelectQuery();
			var collection = new Dictionary<string, ISysSettings>();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			using (IDataReader dataReader = selectQuery.ExecuteReader(dbExecutor))
			{
				while (dataReader.Read())
				{
					if (ValidateDataRecord(dataReader))
					{
						var sysSettingsMetaData = new SysSettingsMetaData(UserConnection, dataReader);
						collection.Add(sysSettingsMetaData.Code, sysSettingsMetaData);
					}
				}
			}
			return collection;
		}

		/// <summary>
		/// Only the first returned row is examined. If that row fails validation the result is
		/// null, even when later rows match the code.
		/// </summary>
		public ISysSettings Load(string key)
		{
			Select selectQuery = GetSelectQuery(key);
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			using (IDataReader dataReader = selectQuery.ExecuteReader(dbExecutor))
			{
				if (dataReader.Read() && ValidateDataRecord(dataReader))
				{
					return new SysSettingsMetaData(UserConnection, dataReader);
				}
			}
			// Null covers both no matching row and an invalid first row, and callers treat either
			// as the setting being absent.
			return null;
		}
	}
}
