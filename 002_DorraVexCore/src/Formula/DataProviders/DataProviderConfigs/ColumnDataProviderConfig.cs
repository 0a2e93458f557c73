/*
 * Names the entity record that ColumnDataProvider reads, along with column values supplied in
 * advance. The constructor validates its arguments and converts each precalculated value to its
 * schema column's type. The provider can then return these values exactly as if they came from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Formula.DataProviders.DataProviderConfigs {

	#region Class: ColumnDataProviderConfig

	public class ColumnDataProviderConfig : IDataProviderConfig {

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		public ColumnDataProviderConfig(UserConnection userConnection, string entitySchemaName, Guid recordId,
				IReadOnlyDictionary<string, object> precalculatedColumnValues) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			ValidateUtilities.CheckArgumentNullOrEmpty(entitySchemaName, nameof(entitySchemaName));
			ValidateUtilities.CheckArgumentEmpty(recordId, nameof(recordId));
			// _userConnection must be set before PreparePrecalculatedColumnValues runs, because
			// that method uses it to load the schema and the data value types.
			_userConnection = userConnection;
			EntitySchemaName = entitySchemaName;
			RecordId = recordId;
			PrecalculatedColumnValues = PreparePrecalculatedColumnValues(entitySchemaName, precalculatedColumnValues);
		}

		#endregion

		#region Methods: Private

		private void ThrowIfDateTimeHasInvalidKind(DateTime value) {
			if (value.Kind != DateTimeKind.Unspecified) {
				throw new ArgumentException("DateTime value must have unspecified kind");
			}
		}

		private object GetColumnValueByDataValueType(object value, DataValueType dataValueType) {
			// A null value becomes the default value of the column's type.
			if (value == null) {
				return dataValueType.DefValue;
			}
			// Date and Time values must have Unspecified kind, otherwise ArgumentException is
			// thrown. A Date keeps only its date part, so a value at 23:15 loses its time. A Time
			// keeps only its time of day, as a TimeSpan.
			if (dataValueType == _userConnection.DataValueTypeManager.FindInstanceByName("Date")) {
				var dateValue = DataTypeUtilities.ValueAsType<DateTime>(value);
				ThrowIfDateTimeHasInvalidKind(dateValue);
				return dateValue.Date;
			}
			if (dataValueType == _userConnection.DataValueTypeManager.FindInstanceByName("Time")) {
				var timeValue = DataTypeUtilities.ValueAsType<DateTime>(value);
				ThrowIfDateTimeHasInvalidKind(timeValue);
				return timeValue.TimeOfDay;
			}   
			return DataTypeUtilities.ValueAsType(value, dataValueType.ValueType);
		}

		private IReadOnlyDictionary<string, object> PreparePrecalculatedColumnValues(string entitySchemaName, 
			IReadOnlyDictionary<string, object> precalculatedColumnValues) {
			
			// A null dictionary yields an empty one, so the provider then queries every column.
			if (precalculatedColumnValues == null) {
				return new Dictionary<string, object>();
			}

			var entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName(entitySchemaName);
			return precalculatedColumnValues.Select(x => {
				var column = entitySchema.GetSchemaColumnByPath(x.Key);
				return (x.Key, value: GetColumnValueByDataValueType(x.Value, column.DataValueType));
			}).ToDictionary(x => x.Key, x => x.value);
		}

		#endregion

		#region Properties: Public

		public string EntitySchemaName { get; }
		public Guid RecordId { get; }
		public IReadOnlyDictionary<string, object> PrecalculatedColumnValues { get; }

		#endregion
	}

	#endregion

}
