namespace DorraVex.Core.Formula.Exceptions
{
	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;
	using DorraVex.Core.Formula.Models;

	/// <summary>
	/// Formula operation type conversion exception handling class.
	/// </summary>
	[Serializable]
	public class FormulaOperandConversionException : ApplicationException
	{
		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="FormulaOperandConversionException"/> class.
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> descendant.</param>
		/// <param name="context">The <see cref="StreamingContext"/> instance.</param>
		protected FormulaOperandConversionException(SerializationInfo info, StreamingContext context)
			: base(info, context) {}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="FormulaOperandConversionException"/> class with the specified error message.
		/// </summary>
		/// <param name="message">The error message.</param>
		public FormulaOperandConversionException(string message)
			: base(message) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="FormulaOperandConversionException"/> class with the specified error message and exception object.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The <see cref="Exception"/> instance.</param>
		public FormulaOperandConversionException(string message, Exception innerException)
			: base(message, innerException) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="FormulaOperandConversionException"/> class.
		/// </summary>
		/// <param name="errorKind">The <see cref="FormulaOperandConversionErrorKind"/> instance.</param>
		/// <param name="formula">Formula, during which exception has occurred.</param>
		/// <param name="expression">Expression, during which exception has occurred.</param>
		public FormulaOperandConversionException(FormulaOperandConversionErrorKind errorKind, FormulaItem formula, FormulaItem expression)
			: base(GetFullErrorMessage(errorKind, formula, expression))
		{
			// ShortMessage is assigned only in this constructor, so it stays null for instances
			// built with a plain message or restored by the serialization constructor.
			ShortMessage = GetShortErrorMessage(errorKind);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Short version of the exception message.
		/// </summary>
		public string ShortMessage { get; }

		#endregion

		#region Methods: Private, Static

		/// <summary>
		/// Returns the localized string of short error message by the <paramref name="errorKind"/> value.
		/// </summary>
		/// <param name="errorKind">The <see cref="FormulaOperandConversionErrorKind"/> instance.</param>
		/// <returns>The localized error message.</returns>
		private static string GetLocalizableStringByErrorKind(FormulaOperandConversionErrorKind errorKind)
		{
			// The resource key comes from the enum member name, so renaming a
			// FormulaOperandConversionErrorKind member changes the key and needs a matching
			// resource entry. The group is always "DorraVex.Core" and the key is
			// "FormulaOperandConversionException.<member name>".
			var localizableString =
				new LocalizableString(nameof(DorraVex) + "." + nameof(DorraVex.Core),
					$"{nameof(FormulaOperandConversionException)}.{errorKind}");
			return (string)localizableString;
		}

		/// <summary>
		/// Returns the short message by the <paramref name="errorKind"/> value.
		/// </summary>
		/// <param name="errorKind">The <see cref="FormulaOperandConversionErrorKind"/> instance.</param>
		/// <returns>The short error message.</returns>
		private static string GetShortErrorMessage(FormulaOperandConversionErrorKind errorKind)
		{
			// This is the same text as the first line of the full message.
			return GetLocalizableStringByErrorKind(errorKind);
		}

		/// <summary>
		/// Returns the full message by the <paramref name="errorKind"/> value.
		/// </summary>
		/// <param name="errorKind">The <see cref="FormulaOperandConversionErrorKind"/> instance.</param>
		/// <param name="formula">Formula, during which exception has occurred.</param>
		/// <param name="expression">Expression, during which exception has occurred.</param>
		/// <returns>The full error message.</returns>
		private static string GetFullErrorMessage(FormulaOperandConversionErrorKind errorKind, FormulaItem formula, FormulaItem expression)
		{
			// The layout is the short text, then "in formula = ..." and "in expression = ..." on
			// separate lines, using each item's ToString. A null formula or expression leaves that
			// line empty after "=".
			return GetLocalizableStringByErrorKind(errorKind) + Environment.NewLine
				+ $"in formula = {formula}{Environment.NewLine}" + $"in expression = {expression}";
		}

		#endregion
	}
}
