using System;
using System.Collections.Generic;

namespace DorraVex.Core {

	#region Class: DataValueTypeManagerInstanceValuesProvider

	/// <summary>
	/// Provides the collection of data value types.
	/// </summary>
	public class DataValueTypeManagerInstanceValuesProvider: DesignModeManagerInstanceValuesProvider
	{

		/// <summary>
		/// Names the data service method that lists every data value type.
		/// </summary>
		public override string DataGetMethod => "GetDataValueTypes";

		/// <summary>
		/// Return data value type manager.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sourceObject">Owner object.</param>
		/// <returns>Return the data value type manager.</returns>
		protected override IManager GetValuesManager(UserConnection userConnection, object sourceObject) {
			// Resolves the manager by its registered name, "DataValueTypeManager", on each call.
			return userConnection.AppManagerProvider.GetManager("DataValueTypeManager");
		}

		/// <summary>
		/// Creates and returns a filters dictionary collection.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sourceObject">Owner object.</param>
		/// <param name="propertyName">Data source property name.</param>
		/// <param name="valueType">Value type.</param>
		/// <param name="value">Filter value.</param>
		public override Dictionary<string, string> GetFilters(UserConnection userConnection, object sourceObject,
			string propertyName, Type valueType, string value) {
			Dictionary<string, string> filters = base.GetFilters(userConnection, sourceObject, propertyName, valueType, value);
			// Extra parameters override the base filters when their keys are the same.
			foreach (KeyValuePair<string, string> extraParameter in ExtraParameters) {
				filters[extraParameter.Key] = extraParameter.Value;
			}
			// The group and type-name filters are meant for a single request and are removed once
			// copied. Other extra parameters remain for later calls.
			ExtraParameters.Remove("DataValueGroupName");
			ExtraParameters.Remove("DataValueTypeName");
			return filters;
		}
	}

	#endregion

}
