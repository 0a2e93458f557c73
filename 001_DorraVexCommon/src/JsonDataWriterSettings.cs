namespace DorraVex.Common
{
	using Newtonsoft.Json;

	#region Class: JsonDataWriterSettings

	/// <summary>
	/// Настройки записи данных в формате JSON.
	/// </summary>
	public class JsonDataWriterSettings : DataWriterSettings
	{

		#region Constructors: Public

		/// <summary>
		/// Создает настройки: без форматирования, имена без кавычек, null строки пишутся как значение.
		/// </summary>
		public JsonDataWriterSettings() {
			Formatting = Formatting.None;
			WriteStringNullAsValue = true;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Форматирование текста.
		/// </summary>
		public Formatting Formatting { get; set; }

		/// <summary>
		/// Признак записи имен свойств в кавычках.
		/// </summary>
		public bool QuoteName { get; set; }

		/// <summary>
		/// Признак открытия корневого объекта при создании объекта записи.
		/// </summary>
		public bool AutoStartObject { get; set; }

		/// <summary>
		/// Признак записи строки null значением null; иначе такое свойство не пишется.
		/// </summary>
		public bool WriteStringNullAsValue { get; set; }

		#endregion

	}

	#endregion

}
