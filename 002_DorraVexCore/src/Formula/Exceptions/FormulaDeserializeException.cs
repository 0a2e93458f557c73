namespace DorraVex.Core.Formula.Exceptions
{
	using System;

	/// <summary>
	/// Ошибка десериализации формулы.
	/// </summary>
	public class FormulaDeserializeException : ApplicationException
	{

		#region Constructors : Public

		/// <summary>
		/// Конструктор класса <see cref="FormulaDeserializeException"/>.
		/// </summary>
		/// <param name="message">Текст ошибки.</param>
		public FormulaDeserializeException(string message) : base(message) {}

		/// <summary>
		/// Конструктор класса <see cref="FormulaDeserializeException"/>.
		/// </summary>
		/// <param name="formula">Формула в виде строки.</param>
		/// <param name="exception">Ошибка.</param>
		public FormulaDeserializeException(string formula, Exception exception) : base(GetErrorText(formula, exception), exception) {}

		/// <summary>
		/// The raw formula text is appended so the failing input can be seen alongside the inner
		/// error.
		/// </summary>
		private static string GetErrorText(string formula, Exception exception) {
			return exception.Message + Environment.NewLine +
				"in formula = " + formula + Environment.NewLine;
		}

		#endregion
	}
}
