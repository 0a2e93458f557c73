namespace DorraVex.Common.Json
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	#region Class: Json

	/// <summary>
	/// Сериализация объектов в JSON и обратно.
	/// </summary>
	public static class Json
	{

		#region Methods: Public

		/// <summary>
		/// Сериализует объект в строку JSON.
		/// </summary>
		/// <param name="value">Объект.</param>
		/// <param name="converters">Конвертеры.</param>
		public static string Serialize(this object value, params JsonConverter[] converters) {
			return JsonConvert.SerializeObject(value, Formatting.None, converters);
		}

		/// <summary>
		/// Сериализует объект в строку JSON с заданными настройками.
		/// </summary>
		public static string SerializeObject(object value, JsonSerializerSettings settings) {
			return JsonConvert.SerializeObject(value, settings);
		}

		/// <summary>
		/// Возвращает значение в виде литерала JSON, например <c>true</c> для логического значения.
		/// </summary>
		public static string ToJson(object value) {
			return JsonConvert.SerializeObject(value, Formatting.None);
		}

		/// <summary>
		/// Десериализует строку JSON в объект заданного типа.
		/// </summary>
		/// <param name="value">Строка JSON.</param>
		/// <param name="type">Тип объекта.</param>
		/// <param name="converters">Конвертеры.</param>
		public static object Deserialize(string value, Type type, params JsonConverter[] converters) {
			return JsonConvert.DeserializeObject(value, type, converters);
		}

		/// <summary>
		/// Десериализует строку JSON в объект заданного типа.
		/// </summary>
		public static T Deserialize<T>(string value) {
			return JsonConvert.DeserializeObject<T>(value);
		}

		/// <summary>
		/// Десериализует строку JSON с заданными настройками; объекты и массивы возвращаются как
		/// <see cref="JToken"/>.
		/// </summary>
		public static object Deserialize(this string value, JsonSerializerSettings settings) {
			return JsonConvert.DeserializeObject(value, settings);
		}

		/// <summary>
		/// Десериализует строку JSON в объект заданного типа с заданными настройками.
		/// </summary>
		public static T DeserializeObject<T>(string value, JsonSerializerSettings settings) {
			return JsonConvert.DeserializeObject<T>(value, settings);
		}

		/// <summary>
		/// Переформатирует строку JSON; строки, похожие на даты, остаются строками.
		/// </summary>
		/// <param name="value">Строка JSON.</param>
		/// <param name="formatting">Форматирование.</param>
		public static string FormatJsonString(this string value, Formatting formatting) {
			if (string.IsNullOrWhiteSpace(value)) {
				return value;
			}
			using (var reader = new JsonTextReader(new System.IO.StringReader(value)) {
				DateParseHandling = DateParseHandling.None,
				FloatParseHandling = FloatParseHandling.Decimal
			}) {
				return JToken.ReadFrom(reader).ToString(formatting);
			}
		}

		#endregion

	}

	#endregion

}
