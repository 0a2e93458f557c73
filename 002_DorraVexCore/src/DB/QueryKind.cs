namespace DorraVex.Core.DB
{

	#region Enum: QueryKind

	/// <summary>
	/// Вид запроса, по которому выбирается подключение к БД.
	/// </summary>
	public enum QueryKind
	{
		/// <summary>
		/// Вид не задан.
		/// </summary>
		None,

		/// <summary>
		/// Основное подключение.
		/// </summary>
		Default,

		/// <summary>
		/// Чтение незафиксированных данных.
		/// </summary>
		ReadUncommitted,

		/// <summary>
		/// Запрос с поиском.
		/// </summary>
		QueryWithSearch,

		/// <summary>
		/// Запрос к реплике.
		/// </summary>
		Replica
	}

	#endregion

}
