namespace DorraVex.Core.DB
{

	#region Enum: QuerySourceExpressionType

	/// <summary>
	/// Тип источника запроса.
	/// </summary>
	public enum QuerySourceExpressionType
	{
		/// <summary>
		/// Имя схемы.
		/// </summary>
		SchemaName,

		/// <summary>
		/// Подзапрос.
		/// </summary>
		SubSelect,

		/// <summary>
		/// Текст SQL.
		/// </summary>
		SqlText,

		/// <summary>
		/// Таблица.
		/// </summary>
		Table,

		/// <summary>
		/// Временная таблица.
		/// </summary>
		TemporaryTable
	}

	#endregion

}
