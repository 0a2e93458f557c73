namespace DorraVex.Core.DB
{

	#region Enum: QueryConditionType

	/// <summary>
	/// Тип условия запроса.
	/// </summary>
	public enum QueryConditionType
	{
		/// <summary>
		/// Не задан: условие-контейнер, вложенные условия без скобок.
		/// </summary>
		None,

		/// <summary>
		/// Группа условий без скобок (то же, что None).
		/// </summary>
		Blank = None,

		/// <summary>
		/// Группа условий в скобках.
		/// </summary>
		Block,

		/// <summary>
		/// Равно.
		/// </summary>
		Equal,

		/// <summary>
		/// Не равно.
		/// </summary>
		NotEqual,

		/// <summary>
		/// Больше.
		/// </summary>
		Greater,

		/// <summary>
		/// Больше или равно.
		/// </summary>
		GreaterOrEqual,

		/// <summary>
		/// Меньше.
		/// </summary>
		Less,

		/// <summary>
		/// Меньше или равно.
		/// </summary>
		LessOrEqual,

		/// <summary>
		/// Между двумя значениями.
		/// </summary>
		Between,

		/// <summary>
		/// Входит в список.
		/// </summary>
		In,

		/// <summary>
		/// Соответствует шаблону.
		/// </summary>
		Like,

		/// <summary>
		/// Начинается с.
		/// </summary>
		StartWith,

		/// <summary>
		/// Содержит.
		/// </summary>
		Contain,

		/// <summary>
		/// Заканчивается на.
		/// </summary>
		EndWith,

		/// <summary>
		/// Пустое значение.
		/// </summary>
		IsNull,

		/// <summary>
		/// Существует запись подзапроса.
		/// </summary>
		Exist
	}

	#endregion

}
