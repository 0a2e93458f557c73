using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Interface: IProcessValidationResult

	/// <summary>
	/// Provides access to the process schema validation result.
	/// </summary>
	public interface IProcessValidationResult
	{

		#region Properties: Public

		/// <summary>
		/// Indicates whether the schema has errors.
		/// </summary>
		bool HasErrors { get; }

		/// <summary>
		/// Gets the value that indicates whether the schema is valid and can be interpreted by the executing engine.
		/// </summary>
		bool IsInterpretable { get; }

		/// <summary>
		/// Provides access to the validation message.
		/// </summary>
		string Message { get; set; }

		/// <summary>
		/// Provides access to the validation message type.
		/// </summary>
		MessageType MessageType { get; }

		/// <summary>
		/// Gets or sets the process schema execution mode.
		/// </summary>
		ExecutionMode ExecutionMode { get; set; }

		/// <summary>
		/// Gets the collection with the error messages.
		/// </summary>
		IList<string> ValidatorInfo { get; }

		/// <summary>
		/// Gets the collection with the validation error messages.
		/// </summary>
		IList<string> ErrorMessages { get; }

		/// <summary>
		/// Gets the collection of validation results.
		/// </summary>
		LinkedList<IProcessValidationResult> Results { get; set; }
		#endregion
	}

	#endregion

}
