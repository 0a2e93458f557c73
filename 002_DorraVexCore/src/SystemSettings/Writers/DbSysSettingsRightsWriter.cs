/*
 * Stores the read and read-write operation codes of a setting in the SysSettingsRights table,
 * keyed by setting code. TrySetValue updates the rows for the code and inserts one only when the
 * update touched none, and TryRemoveValue deletes every row for the code. Audit columns are filled
 * from DateTimeProvider's UTC time and the current user's contact id.
 */
using DorraVex.Core.DB;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Writers
{
	internal class DbSysSettingsRightsWriter : ISysSettingsRightsWriter
	{
		internal DbSysSettingsRightsWriter(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}

		private UserConnection UserConnection { get; }

		#region Methods : Private

		private Delete GetDeleteValuesQuery(string settingsCode)
		{
			return new Delete(UserConnection)
				.From("SysSettingsRights")
				.Where("SysSettingsCode").IsEqual(Column.Parameter(settingsCode)) as Delete;
		}

		private bool TryDoDeleteValuesQuery(string settingsCode)
		{
			var deleteQuery = GetDeleteValuesQuery(settingsCode);
			// The affected row count is ignored, so removal reports success even when no row
			// existed for the code.
			deleteQuery.Execute();
			return true;
		}

		private Update GetUpdateValueQuery(string settingsCode, string readOperationCode, string readWriteOperationCode)
		{
			// Only the modified audit columns are set here; the created columns keep the values
			// written at insert.
			var now = DateTimeProvider.Instance.UtcNow;
			var currentContactId = UserConnection.CurrentUser.ContactId;
			var update = new Update(UserConnection, "SysSettingsRights")
				.Set("ModifiedOn", Column.Parameter(now))
				.Set("ModifiedById", Column.Parameter(currentContactId))
				.Set("ReadOperationCode", Column.Parameter(readOperationCode, "MediumText"))
				.Set("ReadWriteOperationCode", Column.Parameter(readWriteOperationCode, "MediumText"))
				.Where("SysSettingsCode").IsEqual(Column.Parameter(settingsCode))
				as Update;
			return update;
		}

		private bool TryDoUpdateValueQuery(string settingsCode, string readOperationCode, string readWriteOperationCode)
		{
			var updateQuery = GetUpdateValueQuery(settingsCode, readOperationCode, readWriteOperationCode);
			// A count of zero means no row exists for the code yet, which TrySetValue takes as the
			// cue to insert.
			return updateQuery.Execute() > 0;
		}


		private Insert GetInsertValueQuery(string settingsCode, string readOperationCode, string readWriteOperationCode)
		{
			var now = DateTimeProvider.Instance.UtcNow;
			var currentContactId = UserConnection.CurrentUser.ContactId;
			// SysSettingsCode is written as ShortText and both operation codes as MediumText, the
			// same type the update uses for the codes.
			return new Insert(UserConnection)
				.Into("SysSettingsRights")
				.Set("CreatedOn", Column.Parameter(now))
				.Set("CreatedById", Column.Parameter(currentContactId))
				.Set("ModifiedOn", Column.Parameter(now))
				.Set("ModifiedById", Column.Parameter(currentContactId))
				.Set("SysSettingsCode", Column.Parameter(settingsCode, "ShortText"))
				.Set("ReadOperationCode", Column.Parameter(readOperationCode, "MediumText"))
				.Set("ReadWriteOperationCode", Column.Parameter(readWriteOperationCode, "MediumText"));
		}

		private bool TryDoInsertValueQuery(string settingsCode, string readOperationCode, string readWriteOperationCode)
		{
			var insertQuery = GetInsertValueQuery(settingsCode, readOperationCode, readWriteOperationCode);
			return insertQuery.Execute() > 0;
		}

		#endregion

		#region IsSysSettingsValueWriter Members

		public bool TrySetValue(ISysSettings settings, ISysSettingsRights settingsRights)
		{
			var settingsCode = settings.Code;
			var readOperationCode = settingsRights.ReadOperationCode;
			var readWriteOperationCode = settingsRights.ReadWriteOperationCode;
			// Update first, insert second: a code that already has a row gets that row changed
			// rather than a second row added.
			if (TryDoUpdateValueQuery(settingsCode, readOperationCode, readWriteOperationCode))
			{
				return true;
			}
			return TryDoInsertValueQuery(settingsCode, readOperationCode, readWriteOperationCode);
		}

		public bool TryRemoveValue(ISysSettings settings)
		{
			return TryDoDeleteValuesQuery(settings.Code);
		}

		public bool TryActualizeValues(ISysSettings settings)
		{
			// There is nothing to refresh in the database, so this always reports success.
			return true;
		}

		#endregion
	}
}
