namespace DorraVex.Common
{

	#region Enum: JsonDataDifferenceOperation

	/// <summary>
	/// Операция изменения данных JSON.
	/// </summary>
	public enum JsonDataDifferenceOperation
	{

		/// <summary>
		/// Добавление свойства или элемента коллекции.
		/// </summary>
		Add,

		/// <summary>
		/// Установка значения.
		/// </summary>
		Set,

		/// <summary>
		/// Удаление свойства или элемента коллекции.
		/// </summary>
		Remove

	}

	#endregion

}
