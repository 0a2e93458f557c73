/*
 * Validation exception for process parameters whose message, depending on the constructor, is
 * either given directly or built from a localized pattern naming the parameter and, optionally,
 * the schema element.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	#region Class: ProcessParameterValidateException

	public class ProcessParameterValidateException : ValidateException
	{

		#region Constructors: Public

		public ProcessParameterValidateException(string message)
			: base(message) {
		}

		/// <summary>
		/// Fills the InvalidParameterValue pattern with parameterData and then message.
		/// </summary>
		public ProcessParameterValidateException(string parameterData, string message)
			: base(string.Format(
				new LocalizableString("DorraVex.Core", "FlowSchemaGenerator.Exception.InvalidParameterValue"),
				parameterData, message)) {
		}

		/// <summary>
		/// Delegates with no inner exception, so both element-aware constructors share one format
		/// path.
		/// </summary>
		public ProcessParameterValidateException(string elementData, string parameterData, string message)
			: this(elementData, parameterData, message, null) {
		}

		/// <summary>
		/// Uses the InvalidParameterValueForSchemaElement pattern with elementData, parameterData
		/// and message as its arguments, in that order, keeping innerException as the cause.
		/// </summary>
		public ProcessParameterValidateException(string elementData, string parameterData, string message,
			Exception innerException)
			: base(string.Format(
				new LocalizableString("DorraVex.Core", "FlowSchemaGenerator.Exception.InvalidParameterValueForSchemaElement"),
				elementData, parameterData, message), innerException) {
		}

		public ProcessParameterValidateException(string message, Exception innerException) : base(message,
			innerException) {
		}

		#endregion
	}

	#endregion
}
