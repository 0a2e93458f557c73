namespace DorraVex.Core.DB
{

	#region Enum: HintType

	/// <summary>
	/// Тип подсказки запроса.
	/// </summary>
	public enum HintType
	{
		/// <summary>
		/// Без подсказки.
		/// </summary>
		None,

		/// <summary>
		/// Чтение без блокировок.
		/// </summary>
		NoLock,

		/// <summary>
		/// Блокировка строк.
		/// </summary>
		RowLock,

		/// <summary>
		/// Использование индекса.
		/// </summary>
		Index,

		/// <summary>
		/// Принудительный поиск по индексу.
		/// </summary>
		ForceSeek
	}

	#endregion

}
