namespace DorraVex.Core.DB
{

	#region Enum: QueryColumnExpressionType

	/// <summary>
	/// Тип выражения колонки запроса.
	/// </summary>
	public enum QueryColumnExpressionType
	{
		/// <summary>
		/// Колонка источника.
		/// </summary>
		SourceColumnAlias,

		/// <summary>
		/// Параметр запроса.
		/// </summary>
		Parameter,

		/// <summary>
		/// Подзапрос.
		/// </summary>
		SubSelect,

		/// <summary>
		/// CASE-выражение.
		/// </summary>
		Case,

		/// <summary>
		/// Функция запроса.
		/// </summary>
		Function,

		/// <summary>
		/// Арифметическая операция.
		/// </summary>
		ArithmeticOperation,

		/// <summary>
		/// Побитовая операция.
		/// </summary>
		BitwiseOperation,

		/// <summary>
		/// Константа.
		/// </summary>
		Const,

		/// <summary>
		/// Текст SQL.
		/// </summary>
		SqlText,

		/// <summary>
		/// Все колонки (*).
		/// </summary>
		Asterisk
	}

	#endregion

}
