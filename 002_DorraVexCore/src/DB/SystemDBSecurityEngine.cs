/*
 * A security engine that grants everything. Operations are always allowed, column rights are
 * always CanEdit, and schema operation, record and external service rights are always All. No
 * schema is treated as administered by records.
 */
namespace DorraVex.Core.DB {
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;

	public class SystemDBSecurityEngine : DBSecurityEngine {



		protected override QueryCondition GetRecordsByRightConditionUseDenyRecordRights(Core.DB.RecordsByRightOptions options) {
			// This is reached only through GetRecordsByRightCondition when a schema counts as
			// administered by records, which this class never reports.
			throw new NotSupportedException();
		}

		public override QueryCondition GetRecordsByRightCondition(RecordsByRightOptions options) {
			// GetIsEntitySchemaAdministratedByRecords returns false here, so this method returns
			// null. The throwing deny-rights method is therefore not reached unless a subclass
			// overrides the check.
			if (!GetIsEntitySchemaAdministratedByRecords(
				options.EntitySchemaName)) {
				return null;
			}
			return GetRecordsByRightConditionUseDenyRecordRights(options);
		}

		public override void CheckCanExecuteOperation(string code) {
			// отсутствует проверка на пермишены
		}

		/// <summary>
		/// Matches CheckCanExecuteOperation, which never throws: any operation code is allowed.
		/// </summary>
		public override bool GetCanExecuteOperation(string code) {
			return true;
		}

		/// <summary>
		/// The user is ignored, and every column gets CanEdit for every operation.
		/// </summary>
		public override EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(Guid userId, string schemaName, string columnName, SchemaOperationRightLevels operation) {
			return EntitySchemaColumnRightLevel.CanEdit;
		}

		public override EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(string schemaName, string columnName, SchemaOperationRightLevels operation) {
			return EntitySchemaColumnRightLevel.CanEdit;
		}

		public override SchemaOperationRightLevels GetEntitySchemaOperationsRightLevel(string schemaName) {
			return SchemaOperationRightLevels.All;
		}

		public override SchemaRecordRightLevels GetEntitySchemaRecordRightLevel(Guid userId, string schemaName, Guid recordId) {
			return SchemaRecordRightLevels.All;
		}

		public override SchemaRecordRightLevels GetEntitySchemaRecordRightLevel(string schemaName, Guid recordId) {
			return SchemaRecordRightLevels.All;
		}

		public override EntitySchemaColumnRightLevel GetEntitySchemaColumnRightLevel(Guid schemaUId,
			Guid columnUId, SchemaOperationRightLevels operation) {
			return EntitySchemaColumnRightLevel.CanEdit;
		}

		public override bool GetIsEntitySchemaAdministratedByRecords(Guid schemaUId) {
			return false;
		}

		public override bool GetIsEntitySchemaAdministratedByRecords(string schemaName) {
			return false;
		}

		public override SchemaOperationRightLevels GetExtServiceOperationsRightLevel(string schemaName) {
			return SchemaOperationRightLevels.All;
		}
}

}
