namespace DorraVex.Core
{
	using System;

	#region Class: DesignModeManagerUIdValuesProvider

	/// <summary>
	/// Поставщик значений - уникальных идентификаторов элементов менеджера.
	/// </summary>
	public abstract class DesignModeManagerUIdValuesProvider : DesignModeManagerInstanceValuesProvider
	{

		#region Methods: Public

		/// <summary>
		/// Guid.Empty means that nothing is chosen: the value is null and the text empty.
		/// </summary>
		public override void SerializeValue(UserConnection userConnection, object sourceObject, Type valueType,
				object designValue, out object value, out string displayValue) {
			if (designValue == null || Guid.Empty.Equals(designValue)) {
				value = null;
				displayValue = string.Empty;
				return;
			}
			value = DorraVex.Common.Json.Json.Serialize(designValue.ToString());
			displayValue = designValue.ToString();
		}

		/// <inheritdoc />
		public override object DeserializeValue(UserConnection userConnection, object sourceObject, Type valueType,
				string designValue) {
			return string.IsNullOrEmpty(designValue) ? Guid.Empty : new Guid(designValue.Trim('"'));
		}

		#endregion

	}

	#endregion

}
