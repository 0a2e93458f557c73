namespace DorraVex.Common
{
	using Newtonsoft.Json;

	#region Class: ServiceStackTextHelper

	/// <summary>
	/// Краткая сериализация значений в JSON: свойства со значением null не пишутся.
	/// </summary>
	public static class ServiceStackTextHelper
	{

		#region Fields: Private

		private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings {
			NullValueHandling = NullValueHandling.Ignore,
			Formatting = Formatting.None
		};

		#endregion

		#region Methods: Public

		/// <summary>
		/// Сериализует значение в строку JSON.
		/// </summary>
		public static string Serialize<T>(T value) {
			return JsonConvert.SerializeObject(value, _settings);
		}

		/// <summary>
		/// Десериализует строку JSON в значение заданного типа.
		/// </summary>
		public static T Deserialize<T>(string value) {
			return JsonConvert.DeserializeObject<T>(value, _settings);
		}

		#endregion

	}

	#endregion

}
