namespace DorraVex.Common
{

	#region Class: JsonDataDifferenceItem

	/// <summary>
	/// Изменение данных JSON по пути, например <c>MetaData.Schema.D2.["{uid}"].E16</c>: свойства
	/// разделены точкой, элемент коллекции выбирается значением его свойства UId.
	/// </summary>
	public class JsonDataDifferenceItem
	{

		#region Constructors: Public

		/// <summary>
		/// Создает изменение.
		/// </summary>
		/// <param name="operation">Операция.</param>
		/// <param name="path">Путь к свойству или элементу коллекции.</param>
		/// <param name="value">Значение в виде текста JSON; для удаления - null.</param>
		public JsonDataDifferenceItem(JsonDataDifferenceOperation operation, string path, string value) {
			Operation = operation;
			Path = path;
			Value = value;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Операция.
		/// </summary>
		public JsonDataDifferenceOperation Operation { get; }

		/// <summary>
		/// Путь к свойству или элементу коллекции.
		/// </summary>
		public string Path { get; }

		/// <summary>
		/// Значение в виде текста JSON.
		/// </summary>
		public string Value { get; }

		#endregion

	}

	#endregion

}
