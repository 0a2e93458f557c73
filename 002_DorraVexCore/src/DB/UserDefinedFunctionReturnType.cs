namespace DorraVex.Core.DB
{

	#region Enum: UserDefinedFunctionReturnType

	/// <summary>
	/// Тип результата пользовательской функции.
	/// </summary>
	public enum UserDefinedFunctionReturnType
	{
		/// <summary>
		/// Скалярное значение.
		/// </summary>
		Value,

		/// <summary>
		/// Таблица.
		/// </summary>
		Table
	}

	#endregion

}
