/*
 * Supplies column operand values for one entity record. Paths are collected through AddOperand and
 * the record is set through Configure. The first GetValue then loads all collected paths at once,
 * taking precalculated values from the config and querying only the rest. Because the result is
 * cached, every AddOperand and Configure call must come before the first GetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;
using DorraVex.Core.Formula.DataProviders.Interfaces;
using DorraVex.Core.Formula.Models.Operands;
using DorraVex.Common;

namespace DorraVex.Core.Formula.DataProviders {
	#region Class: ColumnDataProvider

	internal class ColumnDataProvider : IDataProvider<ColumnOperandFormulaItem>,
			IConfigurableDataProvider<ColumnDataProviderConfig>, IAccumulationDataProvider<ColumnOperandFormulaItem> {

		#region Fields: Private

		private readonly UserConnection _userConnection;
		/// <summary>
		/// Filled once, on first access. Lazy also caches an exception from GetValues, so after a
		/// failed load every later GetValue rethrows it.
		/// </summary>
		private readonly Lazy<Dictionary<string, object>> _data;

		#endregion

		#region Properties: Protected

		/// <summary>
		/// May list the same path twice. The set operations in GetValues drop the duplicates before
		/// the dictionary is built.
		/// </summary>
		protected virtual List<string> ColumnPaths { get; } = new List<string>();

		#endregion

		#region Constructors: Public

		public ColumnDataProvider(UserConnection userConnection) {
			_userConnection = userConnection;
			_data = new Lazy<Dictionary<string, object>>(GetValues);
		}

		#endregion

		#region Properties: Protected

		protected virtual ColumnDataProviderConfig Config {get;set;}

		#endregion

		#region Methods: Private

		private bool DoesColumnHaveTimeDataValueType(string columnPath) {
			var entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName(Config.EntitySchemaName);
			var dataValueType = entitySchema.GetSchemaColumnByPath(columnPath).DataValueType;
			var timeDataValueType = _userConnection.DataValueTypeManager.FindInstanceByName("Time");
			return dataValueType == timeDataValueType;
		}

		private object GetEntityColumnValue(Entity entity, KeyValuePair<string, string> esqColumnMapItem) {
			var value = entity.GetColumnValue(esqColumnMapItem.Value);
			// A Time column comes back as a DateTime, so only its time of day is kept: a value at
			// 14:30 becomes TimeSpan 14:30:00. This matches how ColumnDataProviderConfig stores
			// precalculated Time values.
			if (value is DateTime dateTimeValue && DoesColumnHaveTimeDataValueType(esqColumnMapItem.Key)) {
				return dateTimeValue.TimeOfDay;
			}
			return value;
		}

		private IEnumerable<KeyValuePair<string, object>> GetEsqValues(IEnumerable<string> esqColumnNames) {
			// When every path is precalculated, no query is built and the record is never read.
			if (!esqColumnNames.Any()) {
				return Enumerable.Empty<KeyValuePair<string, object>>();
			}

			var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager, Config.EntitySchemaName);
			// Maps each path to the alias the query assigned, because entity values are read by
			// alias.
			var esqColumnMap = esqColumnNames.ToDictionary(x => x, x => esq.AddColumn(x).Name);
			var entity = esq.GetEntity(_userConnection, Config.RecordId);
			// A record id that matches no row throws ItemNotFoundException.
			if (entity == null) {
				throw new ItemNotFoundException();
			}
			return esqColumnMap.Select(
				x => new KeyValuePair<string, object>(x.Key, GetEntityColumnValue(entity, x)));
		} 

		private Dictionary<string, object> GetValues() {
			ValidateUtilities.CheckArgumentNull(Config, nameof(Config));

			var preparedPrecalculatedValues = Config.PrecalculatedColumnValues;
			// Example: paths [A, B, A] with precalculated keys {B, C} query only A, take B from
			// the config and ignore C, giving {B, A}. Matching is case-sensitive.
			var columnPathsToEsq = ColumnPaths.Except(preparedPrecalculatedValues.Select(x => x.Key));

			var precalculatedColumnValues = ColumnPaths.Intersect(preparedPrecalculatedValues.Select(x => x.Key))
				.Join(preparedPrecalculatedValues, x => x, y => y.Key, (x, y) => y);

			var esqValues = GetEsqValues(columnPathsToEsq);
			var valuesByColumnName = precalculatedColumnValues.Concat(esqValues);

			return valuesByColumnName.ToDictionary(x => x.Key, x => x.Value);
		}

		#endregion

		#region Methods: Public

		public void AddOperand(ColumnOperandFormulaItem operand) {
			ColumnPaths.Add(operand.ColumnPath);
		}

		public void Configure(ColumnDataProviderConfig config) {
			Config = config;
		}

		/// <summary>
		/// A path added after the first call is missing from the cache, so its lookup throws
		/// KeyNotFoundException.
		/// </summary>
		public object GetValue(ColumnOperandFormulaItem operand) {
			return _data.Value[operand.ColumnPath];
		}

		#endregion
	}

	#endregion

}
