namespace DorraVex.Core.DB
{

	#region Enum: PageableSelectDirection

	/// <summary>
	/// Направление постраничной выборки.
	/// </summary>
	public enum PageableSelectDirection
	{
		/// <summary>
		/// Первая страница.
		/// </summary>
		First,

		/// <summary>
		/// Следующая страница.
		/// </summary>
		Next,

		/// <summary>
		/// Предыдущая страница.
		/// </summary>
		Previous,

		/// <summary>
		/// Предыдущая страница (краткое имя).
		/// </summary>
		Prev = Previous,

		/// <summary>
		/// Текущая страница.
		/// </summary>
		Current,

		/// <summary>
		/// Последняя страница.
		/// </summary>
		Last
	}

	#endregion

}
