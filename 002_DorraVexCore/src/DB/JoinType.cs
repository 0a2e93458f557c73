namespace DorraVex.Core.DB
{

	#region Enum: JoinType

	/// <summary>
	/// Тип соединения.
	/// </summary>
	public enum JoinType
	{
		/// <summary>
		/// Внутреннее соединение.
		/// </summary>
		Inner,

		/// <summary>
		/// Левое внешнее соединение.
		/// </summary>
		LeftOuter,

		/// <summary>
		/// Правое внешнее соединение.
		/// </summary>
		RightOuter,

		/// <summary>
		/// Полное внешнее соединение.
		/// </summary>
		FullOuter,

		/// <summary>
		/// Перекрёстное соединение.
		/// </summary>
		Cross
	}

	#endregion

}
