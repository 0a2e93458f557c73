/*
 * Plain exception for a bad process parameter value, carrying only a message supplied by the
 * caller and an optional inner exception.
 */
namespace DorraVex.Core
{
	#region Imports

	using System;

	#endregion

	[Serializable]
	public class ProcessParameterValueException : Exception
	{
		public ProcessParameterValueException(string message)
			: base(message) {
		}

		public ProcessParameterValueException(string message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
