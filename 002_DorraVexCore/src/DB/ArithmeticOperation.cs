namespace DorraVex.Core.DB
{

	#region Enum: ArithmeticOperation

	/// <summary>
	/// Арифметическая операция.
	/// </summary>
	public enum ArithmeticOperation
	{
		/// <summary>
		/// Сложение.
		/// </summary>
		Add,

		/// <summary>
		/// Вычитание.
		/// </summary>
		Subtract,

		/// <summary>
		/// Вычитание (другое имя).
		/// </summary>
		Subtraction = Subtract,

		/// <summary>
		/// Умножение.
		/// </summary>
		Multiply,

		/// <summary>
		/// Деление.
		/// </summary>
		Divide
	}

	#endregion

}
