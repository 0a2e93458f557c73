using System;
using System.Collections.Generic;
using DorraVex.Common.Json;

namespace DorraVex.Core {

	#region Class: DataValueTypeProvider

	/// <summary>
	/// Gets the list of <see cref="DataValueType" /> parameters for DataValueTypeChooser
	/// </summary>
	public class DataValueTypeProvider : WebServiceDesignModeValuesProvider
	{

		/// <summary>
		/// Returns web service url, which is needed to sort and filter data.
		/// </summary>
		public override string DataService => "Services/DataService";

		/// <summary>
		/// Returns method name of data service, which allows sort and filter data.
		/// </summary>
		public override string DataGetMethod => "GetDataValueTypes";

		/// <summary>
		/// Creates serialized value and display value for value.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sourceObject">Value owner object.</param>
		/// <param name="valueType">Value type.</param>
		/// <param name="designValue">Value which must be serialized.</param>
		/// <param name="value">Serialized value.</param>
		/// <param name="displayValue">Serialized value display value.</param>
		public override void SerializeValue(UserConnection userConnection, object sourceObject, Type valueType,
			object designValue, out object value, out string displayValue)
		{
			// designValue must be a boxed Guid, or the cast throws. Guid.Empty means nothing is
			// chosen and serializes to null with an empty display value.
			if (((Guid)designValue).Equals(Guid.Empty)) {
				value = null;
				displayValue = string.Empty;
				return;
			}
			// The UId must be registered. The result is the UId as a JSON string, with the caption
			// as display text.
			var dataValueTypeItem = userConnection.DataValueTypeManager.GetItemByUId((Guid)designValue);
			value = Json.Serialize(dataValueTypeItem.UId.ToString());
			displayValue = dataValueTypeItem.Caption;
		}

		/// <summary>
		/// Deserializes value.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sourceObject">Value owner object.</param>
		/// <param name="valueType">Value type.</param>
		/// <param name="designValue">Value which must be deserialized.</param>
		public override object DeserializeValue(UserConnection userConnection, object sourceObject, Type valueType,
			string designValue) {
			// A null or empty string reads back as Guid.Empty, which matches what SerializeValue
			// writes for an empty choice.
			return string.IsNullOrEmpty(designValue) ? Guid.Empty : new Guid(designValue);
		}

		/// <summary>
		/// Creates and returns a filters dictionary collection.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="sourceObject">Owner object.</param>
		/// <param name="propertyName">Data source property name.</param>
		/// <param name="valueType">Value type.</param>
		/// <param name="value">Filter value.</param>
		public override Dictionary<string, string> GetFilters(UserConnection userConnection, object sourceObject, string propertyName,
			Type valueType, string value)
		{
			// ManagerName is always forced to "DataValueTypeManager". The shared ExtraParameters
			// dictionary is returned itself, not a copy.
			if (ExtraParameters.ContainsKey("ManagerName")) {
				ExtraParameters["ManagerName"] = "DataValueTypeManager";
			}
			else {
				ExtraParameters.Add("ManagerName", "DataValueTypeManager");
			}
			return ExtraParameters;
		}
	}

	#endregion

}
