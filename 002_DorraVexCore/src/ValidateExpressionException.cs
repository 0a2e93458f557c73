using System;
using DorraVex.Common;

namespace DorraVex.Core
{
	/// <summary>
	/// Exception of incorrect expression processing.
	/// </summary>
	public class ValidateExpressionException : ValidateException
	{
		#region Constructors: Public
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidateExpressionException"/> class.
		/// </summary>
		/// <param name="message">Custom error text.</param>
		public ValidateExpressionException(string message) : this(message, null, null) { }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidateExpressionException"/> class.
		/// </summary>
		/// <param name="message">Custom error text.</param>
		/// <param name="innerException">Exception.</param>
		public ValidateExpressionException(string message, Exception innerException) : this(message, null, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidateExpressionException"/> class.
		/// </summary>
		/// <param name="message">Custom error text.</param>
		/// <param name="expression">Chek Expression code.</param>
		public ValidateExpressionException(string message, string expression) : this(message, expression, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidateExpressionException"/> class.
		/// </summary>
		/// <param name="message">Custom error text.</param>
		/// <param name="expression">Chek Expression code.</param>
		/// <param name="innerException">Exception.</param>
		public ValidateExpressionException(string message, string expression, Exception innerException)
			: base(message, innerException) {
			// The expression may be null when a constructor without it was used.
			Expression = expression;
		}

		#endregion
		
		#region Properties: Public

		/// <summary>
		/// Appeared error Expression.
		/// </summary>
		public string Expression { get; set; }

		#endregion
	}
}
