namespace DorraVex.Core.OperationLog
{

	#region Enum: OperationType

	/// <summary>
	/// Type of a logged operation; the name is the code of the SysOperationType record.
	/// </summary>
	public enum OperationType
	{
		UserLogin,
		UserSessionEnd,
		SettingsEdit,
		OperationAuditArchive,
		EntitySchemaOperationRightEdit,
		EntitySchemaOperationRightDelete,
		EntitySchemaRecordDefRightEdit,
		EntitySchemaRecordDefRightDelete,
		EntitySchemaColumnRightEdit,
		EntitySchemaColumnRightDelete,
		EntitySchemaRecordRightAdd,
		EntitySchemaRecordRightEdit,
		EntitySchemaRecordRightDelete,
		EntitySchemaExternalServiceRightEdit,
		EntitySchemaExternalServiceRightDelete,
		AdminOperationRightEdit,
		AdminOperationRightDelete,
		DeniedOperationAppend,
		DeniedOperationEdit,
		DeniedOperationDelete
	}

	#endregion

}
