/*
 * Static helpers move values between a process activity's dynamic parameters and an entity's
 * columns, and add entity columns to a user task schema as dynamic parameters. A parameter is
 * matched to a column by UId first, then by name. When values are copied to the entity, some empty
 * values are skipped so they do not overwrite the entity's columns: lookups that are null or
 * Guid.Empty, and date or time values that are null, DateTime.MinValue or a zero TimeSpan. The
 * class exposes only static members and a protected constructor.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;

	/// <summary>
	/// Provides a set of utilities for working with process schema of user task element.
	/// </summary>
	public class BaseProcessUserTaskUtilities
	{

		#region Constants: Public

		public const string ProcessUserTaskSchemaManagerCacheItemName = "ProcessUserTaskSchemaManager";

		#endregion

		#region Constructors: Private

		protected BaseProcessUserTaskUtilities() {
		}

		#endregion

		#region Methods: Private

		private static EntitySchemaColumn FindEntityColumn(Entity entity, ProcessSchemaParameter parameter) {
			EntitySchemaColumnCollection entityColumns = entity.Schema.Columns;
			// The name is tried only when no column has the parameter's UId, so a UId match takes
			// precedence.
			EntitySchemaColumn column = entityColumns.FindByUId(parameter.UId);
			if (column == null) {
				column = entityColumns.FindByName(parameter.Name);
			}
			return column;
		}

		private static bool GetIsEmptyLookup(object value, DataValueType dataValueType) {
			if (!dataValueType.IsLookup && !dataValueType.IsMultiLookup) {
				return false;
			}
			// Only lookup and multi-lookup types reach this cast, so a non-null value is expected
			// to be a Guid.
			if (value == null || ((Guid)value).Equals(Guid.Empty)) {
				return true;
			}
			return false;
		}

		private static bool GetIsEmptyDateTime(object value, DataValueType dataValueType) {
			if (!(dataValueType is DateTimeDataValueType)) {
				return false;
			}
			if (value == null) {
				return true;
			}
			// For time types a TimeSpan value counts as empty at zero; every other date or time
			// value is compared with DateTime.MinValue.
			if (dataValueType is TimeDataValueType && value is TimeSpan) {
				var timeSpan = (TimeSpan)value;
				return (timeSpan == TimeSpan.Zero);
			}
			return ((DateTime)value == DateTime.MinValue);
		}

		private static DynamicProcessSchemaParameter CreateDynamicProcessSchemaParameter(ProcessUserTaskSchema schema,
			EntitySchemaColumn column) {
			// The parameter copies the column's UId, name, caption, type and reference schema, so
			// FindEntityColumn later matches it back to this column. Its Tag is the column's
			// schema name plus "Connection", for example "OrderConnection".
			return new DynamicProcessSchemaParameter() {
				UId = column.UId,
				Name = column.Name,
				CreatedInSchemaUId = schema.UId,
				ModifiedInSchemaUId = schema.UId,
				Caption = new LocalizableString(column.Caption),
				DataValueTypeUId = column.DataValueTypeUId,
				ReferenceSchemaUId = column.ReferenceSchemaUId,
				Tag = column.ParentSchema.Name + "Connection"
			};
		}

		#endregion

		#region Methods: Public

		public static void SetEntityColumnValues(ProcessActivity source, Entity entity) {
			foreach (ProcessSchemaParameter parameter in ((IProcessParametersMetaInfo)source.GetSchemaElement())
				.ForceGetParameters().GetDynamicParameters()) {
				object value = source.GetParameterValue(parameter);
				EntitySchemaColumn column = FindEntityColumn(entity, parameter);
				// Parameters with no matching column are ignored, and empty lookup or date values
				// leave the entity's current value in place.
				if (column != null && !GetIsEmptyLookupOrDateTimeValue(value, column.DataValueType)) {
					entity.SetColumnValue(column, value);
				}
			}
		}

		public static void SetDynamicParameterValues(ProcessActivity source, Entity entity) {
			var processParametersMetaInfo = (IProcessParametersMetaInfo)source.GetSchemaElement();
			foreach (ProcessSchemaParameter parameter in processParametersMetaInfo.ForceGetParameters().GetDynamicParameters()) {
				EntitySchemaColumn column = FindEntityColumn(entity, parameter);
				if (column != null) {
					object value = entity.GetColumnValue(column);
					// The CLR default of the parameter's value type, for example 0 for an int, is
					// passed to SetParameterValue along with the column value.
					object defaultValue = ReflectionUtilities.GetDefValue(parameter.DataValueType.ValueType);
					source.SetParameterValue(processParametersMetaInfo, parameter, value, defaultValue);
				}
			}
		}

		public static bool GetIsEmptyLookupOrDateTimeValue(object value, DataValueType dataValueType) {
			if (GetIsEmptyLookup(value, dataValueType) || GetIsEmptyDateTime(value, dataValueType)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds a missing parameter to the schema.
		/// </summary>
		/// <param name="target">Activity schema.</param>
		/// <param name="column">Column.</param>
		public static DynamicProcessSchemaParameter CreateDynamicProcessSchemaParameterIfNotExist(ProcessUserTaskSchema target,
			EntitySchemaColumn column) {
			DynamicProcessSchemaParameter parameter = null;
			ProcessSchemaParameterCollection parameters = target.Parameters;
			// Nothing is added if either the name or the UId is already present; in that case null
			// is returned, not the existing parameter.
			if (parameters.FindByName(column.Name) == null && parameters.FindByUId(column.UId) == null) {
				parameter = CreateDynamicProcessSchemaParameter(target, column);
				parameters.Add(parameter);
			}
			return parameter;
		}

		public static DateTime AddOffsetToDate(DateTime source, int offset, ProcessDurationPeriod offsetType) {
			// The offset is added in units of offsetType through ProcessDateOffset's addition
			// operator with DateTime.
			return source + new ProcessDateOffset(offset, offsetType);
		}

		#endregion

	}

}
