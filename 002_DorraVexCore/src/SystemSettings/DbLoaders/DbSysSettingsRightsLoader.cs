/*
 * Reads system-setting access rights from the SysSettingsRights table, where each row pairs a
 * setting code with a read operation code and a read-write operation code. LoadAll builds a
 * code-keyed dictionary of every row, and Load fetches the row for one code. Both turn the two
 * operation codes into a SysSettingsRights object.
 */
namespace DorraVex.Core.SystemSettings.DbLoaders
{
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.SystemSettings.Objects;
	using System.Collections.Generic;
	using System.Data;

	#region Class: DbSysSettingsRightsLoader

	internal class DbSysSettingsRightsLoader: IDataLoader<string, ISysSettingsRights>
	{
		#region Constructors: Internal

		internal DbSysSettingsRightsLoader(UserConnection userConnection) {
			UserConnection = userConnection;
		}
		#endregion
		
		#region Properties: Private

		private UserConnection UserConnection {
			get;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Unfiltered: returns every row of the table together with its code, so LoadAll can key
		/// the result.
		/// </summary>
		private Select BuildAllSettingsRightsValuesQuery() {
			return new Select(UserConnection)
				.Column("SysSettingsCode")
				.Column("ReadOperationCode")
				.Column("ReadWriteOperationCode")
				.From("SysSettingsRights");
		}
		
		private Select BuildSettingsRightsValueQuery(string code) {
			return new Select(UserConnection)
				.Column("ReadOperationCode")
				.Column("ReadWriteOperationCode")
				.From("SysSettingsRights")
				.Where("SysSettingsRights", "SysSettingsCode").IsEqual(Column.Parameter(code))
				as Select;
		}

		#endregion

		#region Methods: Public

		public Dictionary<string, ISysSettingsRights> LoadAll() {
			var sysSettingsRightsQuery = BuildAllSettingsRightsValuesQuery();
			var result = new Dictionary<string, ISysSettingsRights>();
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using IDataReader reader = sysSettingsRightsQuery.ExecuteReader(dbExecutor);
				while (reader.Read()) {
					var code = reader.GetColumnValue<string>("SysSettingsCode");
					var readOperationCode = reader.GetColumnValue<string>("ReadOperationCode");
					var readWriteOperationCode = reader.GetColumnValue<string>("ReadWriteOperationCode");
					// Dictionary.Add throws ArgumentException if two rows share the same code.
					result.Add(code, new SysSettingsRights(readOperationCode, readWriteOperationCode));
				}
			}
			return result;
		}

		public ISysSettingsRights Load(string sysSettingsCode) {
			var sysSettingRightsQuery = BuildSettingsRightsValueQuery(sysSettingsCode);
			
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using IDataReader reader = sysSettingRightsQuery.ExecuteReader(dbExecutor);
				// Only the first matching row is read. A code with no row gives null rather than
				// an empty rights object.
				if (reader.Read()) {
					var readOperation = reader.GetColumnValue<string>("ReadOperationCode");
					var readWriteOperation = reader.GetColumnValue<string>("ReadWriteOperationCode");
					return new SysSettingsRights(readOperation, readWriteOperation);
				}
				return null;
			}
		}
		#endregion
	}

	#endregion
}
