namespace DorraVex.Core.DB.SqlQuerySecurity
{

	#region Interface: IStringValidator

	/// <summary>
	/// Проверка строки по длине и запрещённым подстрокам.
	/// </summary>
	internal interface IStringValidator
	{

		/// <summary>
		/// Наибольшая длина строки; null или 0 — без ограничения.
		/// </summary>
		int? MaxLength { get; set; }

		/// <summary>
		/// Добавляет запрещённую подстроку.
		/// </summary>
		/// <param name="pattern">Подстрока.</param>
		void AddBlackListPattern(string pattern);

		/// <summary>
		/// Проверяет строку.
		/// </summary>
		/// <param name="input">Строка.</param>
		/// <returns>True, если строка допустима.</returns>
		bool IsValid(string input);

	}

	#endregion

}
