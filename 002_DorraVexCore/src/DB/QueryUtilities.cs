/*
 * Builds localized columns and equality conditions for queries over entity schemas. When a column
 * is localizable and a non-default culture is requested, the value is read through IsNull from a
 * localization table. That table is left-joined on RecordId and SysCultureId, and the base schema
 * column is the fallback. The join is added once per localization table name, so repeated calls on
 * one query share it.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using DorraVex.Common;
using DorraVex.Core.Entities;

namespace DorraVex.Core.DB
{
	/// <summary>
	/// Содержит методы, расширяющие функционал sql-выражений.
	/// </summary>
	public static class QueryUtilities
	{

		#region Methods: Private

		/// <summary>
		/// Wraps the condition's left side in IsNull(localized column, base column), so a missing
		/// translation row yields the base value.
		/// </summary>
		private static QueryCondition AddConditionWithLocalization(Query query, EntitySchema schema,
			EntitySchemaColumn conditionColumn, LogicalOperation logicalOperation, Guid cultureId) {
			string schemaLczName = GetLczSchemaName(schema);
			AddLocalizationJoin(query, schema, cultureId, schemaLczName);
			return query.AddCondition(
				Func.IsNull(
					Column.SourceColumn(schemaLczName, conditionColumn.ColumnValueName),
					Column.SourceColumn(schema.Name, conditionColumn.ColumnValueName)),
				logicalOperation);
		}

		/// <summary>
		/// With the setting off, schema Contact gives SysContactLcz and schema SysAdminUnit gives
		/// SysAdminUnitLcz. With the setting on, the schema's own localization name is used.
		/// </summary>
		private static string GetLczSchemaName(EntitySchema schema) {
			if (GlobalAppSettings.UseEntitySchemaLczNaming) {
				return schema.LocalizationSchemaName;
			}
			if (!schema.Name.StartsWith("Sys")) {
				return "Sys" + schema.Name + "Lcz";
			}
			return schema.Name + "Lcz";
		}

		private static void AddLocalizationJoin(Query query, EntitySchema schema, Guid cultureId, string lczSchemaName) {
			// Skips the join when one with that name already exists, so several localized columns
			// or conditions on the same table don't add a duplicate alias.
			if (query.HasJoins && query.Joins.Exists(lczSchemaName)) {
				return;
			}
			query.LeftOuterJoin(lczSchemaName)
				.On(schema.Name, schema.PrimaryColumn.Name).IsEqual(lczSchemaName, "RecordId")
					.And(lczSchemaName, "SysCultureId").IsEqual(Column.Parameter(cultureId));
		}

		#endregion

		#region Methods: Internal

		internal static void AddColumnLocalization(this Select source, string sourceSchemaName, string columnName, 
				string columnAlias, Guid localizationCultureId) {
			Guid defCultureId = GeneralResourceStorage.DefCultureId;
			EntitySchema
				sourceSchema = source.UserConnection.EntitySchemaManager.FindInstanceByName(sourceSchemaName);
			// Localization is added only when both culture ids are non-empty and differ, and the
			// schema is found and is localizable. Otherwise the plain column is selected under the
			// alias.
			bool needAddLocalization = !(
				localizationCultureId.IsEmpty()
				|| defCultureId.IsEmpty()
				|| localizationCultureId.Equals(defCultureId))
				&& sourceSchema != null
				&& sourceSchema.IsLocalizable;
			var sourceColumn = Column.SourceColumn(sourceSchemaName, columnName);
			if (!needAddLocalization) {
				source.Column(sourceColumn).As(columnAlias);
				return;
			}
			string schemaLczName = GetLczSchemaName(sourceSchema);
			IsNullQueryFunction lczFunction =
				Func.IsNull(Column.SourceColumn(schemaLczName, columnName), sourceColumn);
			source.Column(lczFunction).As(columnAlias);
			AddLocalizationJoin(source, sourceSchema, localizationCultureId, schemaLczName);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет условие сравнения равенства с возможностью избежать компиляции отбора ssds на конкретной субд.
		/// </summary>
		public static void AddDBEngineCompatibleIsEqualCondition(Query query, EntitySchema schema,
				EntitySchemaColumn conditionColumn, object conditionValue, Guid cultureId,
				LogicalOperation logicalOperation = LogicalOperation.And) {
			QueryCondition condition = (conditionColumn.IsLocalizable && cultureId != GeneralResourceStorage.DefCultureId)
				? AddConditionWithLocalization(query, schema, conditionColumn, logicalOperation, cultureId)
				: query.AddCondition(schema.Name, conditionColumn.ColumnValueName, logicalOperation);

			var parameter = Column.Parameter(conditionValue, conditionColumn.DataValueType);
			// When the engine allows only LIKE comparison for this data type, the condition uses
			// IsLike with the same parameter instead of IsEqual.
			if (query.UserConnection.DBEngine.GetIsOnlyLikeComparison(conditionColumn.DataValueType)) {
				condition.IsLike(parameter);
			} else {
				condition.IsEqual(parameter);
			}
		}

		#endregion

	}
}
