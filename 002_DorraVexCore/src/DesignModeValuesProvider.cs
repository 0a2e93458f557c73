namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;

	#region Class: DesignModeValuesProvider

	/// <summary>
	/// Поставщик допустимых значений свойства в дизайнере: переводит значение свойства в значение
	/// редактора и обратно и дает фильтры запроса значений.
	/// </summary>
	public abstract class DesignModeValuesProvider : DataProvider
	{

		#region Fields: Private

		private Dictionary<string, string> _extraParameters;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Маршрут к сервису получения значений.
		/// </summary>
		public virtual string DataService => string.Empty;

		/// <summary>
		/// Имя метода сервиса, возвращающего значения.
		/// </summary>
		public virtual string DataGetMethod => string.Empty;

		/// <summary>
		/// Дополнительные параметры запроса значений.
		/// </summary>
		public Dictionary<string, string> ExtraParameters =>
			_extraParameters ?? (_extraParameters = new Dictionary<string, string>());

		#endregion

		#region Methods: Public

		/// <summary>
		/// Переводит значение свойства в значение редактора (JSON) и отображаемый текст.
		/// </summary>
		public virtual void SerializeValue(UserConnection userConnection, object sourceObject, Type valueType,
				object designValue, out object value, out string displayValue) {
			value = designValue == null ? null : DorraVex.Common.Json.Json.Serialize(designValue);
			displayValue = designValue?.ToString() ?? string.Empty;
		}

		/// <summary>
		/// Переводит значение редактора (JSON) в значение свойства.
		/// </summary>
		public virtual object DeserializeValue(UserConnection userConnection, object sourceObject, Type valueType,
				string designValue) {
			return string.IsNullOrEmpty(designValue) ? null : DorraVex.Common.Json.Json.Deserialize(designValue, valueType);
		}

		/// <summary>
		/// Возвращает фильтры запроса значений: копию дополнительных параметров.
		/// </summary>
		public virtual Dictionary<string, string> GetFilters(UserConnection userConnection, object sourceObject,
				string propertyName, Type valueType, string value) {
			return new Dictionary<string, string>(ExtraParameters);
		}

		#endregion

	}

	#endregion

}
