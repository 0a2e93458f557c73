/*
 * Writes setting values into the SysSettingsValue table, keyed by setting id and admin unit id,
 * with the value placed in a column chosen from the setting's value type. TrySetValue sends the
 * default root unit to the general root group id and any other unit to its own id. In both cases
 * it updates matching rows first and inserts only when none matched. Rows inserted for ordinary
 * units are positioned through a stored procedure, while the default row is given the largest int
 * position directly. TryRemoveValues deletes every row of the setting.
 */
using System;
using System.IO;
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Writers
{
	internal class DbSysSettingsValueWriter : ISysSettingsValueWriter
	{
		internal DbSysSettingsValueWriter(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}

		private UserConnection UserConnection { get; }

		#region Methods : Private

		private (string columnName, DataValueType valueTypeInstance, object convertedValue) GetValueSaveData(string valueTypeName, object value)
		{
			// The column name comes from the base database type, so a value type whose base DB
			// type is named X is stored in the column XValue.
			var valueTypeInstance = UserConnection.DataValueTypeManager.GetInstanceByName(valueTypeName);
			var settingsValueColumnName = ((DBDataValueType)valueTypeInstance).GetBaseDBType().Name + "Value";
			// Binary values arrive as a Stream and are read fully into bytes; a value that is not
			// a Stream becomes null.
			if (valueTypeName == "Binary")
			{
				value = (value as Stream)?.GetAllBytes();
			}
			// On this path the value must be a DateTime, or the cast throws. The column name is
			// still the one derived from the Time type.
			if ((UserConnection.DBEngine.DBEngineType == DBEngineType.Oracle) &&
				(valueTypeName == "Time"))
			{
				// Сервер может вернуть значения в UTC (Asp.net core 3.0, UserWebConnection), заменяем тип на DateTime
				var dateTimeWithUtc = DateTime.SpecifyKind((DateTime) value, DateTimeKind.Utc);
				return (settingsValueColumnName, UserConnection.DataValueTypeManager.GetInstanceByName("DateTime"), dateTimeWithUtc);
			}
			return (settingsValueColumnName, valueTypeInstance, value);
		}

		private Insert GetInsertValueQuery(Guid settingsValueId, Guid settingsId, Guid adminUnitId, string valueTypeName, object value)
		{
			// Every insert stamps both the created and modified audit columns with the same UTC
			// time and the current contact id.
			var (columnName, columnDateValueType, convertedValue) = GetValueSaveData(valueTypeName, value);
			var now = DateTimeProvider.Instance.UtcNow;
			var currentContactId = UserConnection.CurrentUser.ContactId;
			var insert = new Insert(UserConnection)
				.Into("SysSettingsValue")
				.Set("Id", Column.Parameter(settingsValueId))
				.Set("CreatedOn", Column.Parameter(now))
				.Set("CreatedById", Column.Parameter(currentContactId))
				.Set("ModifiedOn", Column.Parameter(now))
				.Set("ModifiedById", Column.Parameter(currentContactId))
				.Set("SysSettingsId", Column.Parameter(settingsId))
				.Set("SysAdminUnitId", Column.Parameter(adminUnitId))
				.Set(columnName, Column.Parameter(convertedValue, columnDateValueType));
			return insert;
		}

		private Insert GetInsertValueWithPositionQuery(Guid settingsValueId, Guid settingsId, Guid adminUnitId, string valueTypeName, object value, int position)
		{
			// Used only for the default row; it adds an explicit Position column to the ordinary
			// insert.
			var insert = GetInsertValueQuery(settingsValueId, settingsId, adminUnitId, valueTypeName, value)
				.Set("Position", Column.Parameter(position));
			return insert;
		}

		private Update GetUpdateValueQuery(Guid settingsId, Guid adminUnitId, string valueTypeName, object value)
		{
			var (columnName, columnDateValueType, convertedValue) = GetValueSaveData(valueTypeName, value);
			var now = DateTimeProvider.Instance.UtcNow;
			var currentContactId = UserConnection.CurrentUser.ContactId;
			return new Update(UserConnection, "SysSettingsValue")
				.Set("ModifiedOn", Column.Parameter(now))
				.Set("ModifiedById", Column.Parameter(currentContactId))
				.Set(columnName, Column.Parameter(convertedValue, columnDateValueType))
				.Where("SysSettingsId").IsEqual(Column.Parameter(settingsId))
				.And("SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
				as Update;
		}

		private Delete GetDeleteValuesQuery(Guid settingsId)
		{
			return new Delete(UserConnection)
				.From("SysSettingsValue")
				.Where("SysSettingsId").IsEqual(Column.Parameter(settingsId))
				as Delete;
		}

		private void SetPosition(Guid settingsValueId)
		{
			// Asks the procedure in the database engine's system package to set the new row's
			// position to 0 among the rows that share its SysSettingsId.
			var updatePositionQuery = (StoredProcedure)new StoredProcedure(UserConnection, "tsp_SetRecordPosition")
				.WithParameter("TableName", "SysSettingsValue")
				.WithParameter("PrimaryColumnName", "Id")
				.WithParameter("PrimaryColumnValue", settingsValueId)
				.WithParameter("GrouppingColumnNames", "SysSettingsId")
				.WithParameter("Position", 0);
			updatePositionQuery.PackageName = UserConnection.DBEngine.SystemPackageName;
			updatePositionQuery.Execute();
		}

		private bool TryDoInsertValueQuery(Guid settingsId, Guid adminUnitId, string valueTypeName, object value)
		{
			var settingsValueId = Guid.NewGuid();
			var insertQuery = GetInsertValueQuery(settingsValueId, settingsId, adminUnitId, valueTypeName, value);
			// SetPosition runs only when the insert affected a row, so a failed insert makes no
			// position call.
			if (insertQuery.Execute() > 0)
			{
				SetPosition(settingsValueId);
				return true;
			}
			return false;
		}

		private bool TryDoInsertDefaultValueQuery(Guid settingsId, string valueTypeName, object value)
		{
			var settingsValueId = Guid.NewGuid();
			Guid adminUnitId = SysAdminUnit.GeneralRootAdminUnitGroupId;
			// int.MaxValue puts the default row at the end of the setting's rows in Position
			// order, and the stored procedure is not called for it.
			var insertQuery = GetInsertValueWithPositionQuery(settingsValueId, settingsId, adminUnitId, valueTypeName, value, int.MaxValue);
			return insertQuery.Execute() > 0;
		}

		private bool TryDoUpdateValueQuery(Guid settingsId, Guid adminUnitId, string valueTypeName, object value)
		{
			var updateQuery = GetUpdateValueQuery(settingsId, adminUnitId, valueTypeName, value);
			return updateQuery.Execute() > 0;
		}

		private bool TryDoUpdateDefaultValueQuery(Guid settingsId, string valueTypeName, object value)
		{
			// Uses the fixed root group id rather than any unit's own id, so every default write
			// targets the same key.
			Guid adminUnitId = SysAdminUnit.GeneralRootAdminUnitGroupId;
			var updateQuery = GetUpdateValueQuery(settingsId, adminUnitId, valueTypeName, value);
			return updateQuery.Execute() > 0;
		}

		private bool TryDoDeleteValuesQuery(Guid settingsId)
		{
			var deleteQuery = GetDeleteValuesQuery(settingsId);
			// The row count is ignored, so deleting a setting that has no values still reports
			// success.
			deleteQuery.Execute();
			return true;
		}

		private bool TrySetDefaultValue(ISysSettings settings, object value)
		{
			// Update first, and insert only when no row matched; ordinary units follow the same
			// pattern below.
			if (TryDoUpdateDefaultValueQuery(settings.Id, settings.ValueTypeName, value))
			{
				return true;
			}			
			return TryDoInsertDefaultValueQuery(settings.Id, settings.ValueTypeName, value);
		}

		private bool TrySetValue(ISysSettings settings, Guid adminUnitId, object value)
		{
			if (TryDoUpdateValueQuery(settings.Id, adminUnitId, settings.ValueTypeName, value))
			{
				return true;
			}
			return TryDoInsertValueQuery(settings.Id, adminUnitId, settings.ValueTypeName, value);
		}

		#endregion

		#region IsSysSettingsValueWriter Members

		public bool TrySetValue(ISysSettings settings, SysAdminUnit adminUnit, object value)
		{
			// IsDefaultRoot selects the default path, which keys the row by
			// GeneralRootAdminUnitGroupId instead of adminUnit.Id.
			return adminUnit.IsDefaultRoot
				? TrySetDefaultValue(settings, value)
				: TrySetValue(settings, adminUnit.Id, value);
		}

		public bool TryRemoveValues(ISysSettings settings)
		{
			return TryDoDeleteValuesQuery(settings.Id);
		}

		public bool TryActualizeValues(ISysSettings settings)
		{
			// The database needs no refresh, so this always reports success.
			return true;
		}

		#endregion
	}
}
