/*
 * Holds a validation outcome that can be a single leaf or a node with child Results. A leaf
 * reports its own Message, MessageType and stored execution mode. A node ignores those for
 * IsInterpretable, ErrorMessages and ValidatorInfo and combines its children's values instead.
 */
namespace DorraVex.Core.Process {
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	#region Class: ProcessValidationResult

	public class ProcessValidationResult : IProcessValidationResult
	{

		#region Fields: Private

		private string _message;
		private ExecutionMode _executionMode = ExecutionMode.Interpretable;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets a value indicating whether there are validation errors.
		/// </summary>
		public bool HasErrors =>
			MessageType == MessageType.Error || 
			GlobalAppSettings.FeatureUseInterpretableProcessOnly && 
			Results is { Count: > 0 } && Results.Any(result => result.HasErrors);

		/// <summary>
		/// A leaf counts as interpretable unless its mode is CompileOnly; a node is interpretable
		/// only if every child is.
		/// </summary>
		public bool IsInterpretable =>
			(Results == null || Results.Count == 0)
				? ExecutionMode != ExecutionMode.CompileOnly
				: Results.All(result => result.IsInterpretable);

		public IList<string> ErrorMessages {
			get {
				var result = new List<string>();
				// A leaf contributes its Message only when its MessageType is Error; otherwise the
				// list is empty.
				if (Results == null || Results.Count == 0) {
					if (MessageType == MessageType.Error) {
						result.Add(Message);
					}
					return result;
				}
				foreach (var validationResult in Results) {
					var errorMessages = validationResult.ErrorMessages;
					// Child messages are merged in order through AddRangeIfNotExists and are
					// collected recursively, since each child may be a node itself.
					result.AddRangeIfNotExists(errorMessages);
				}
				return result;
			}
		}

		public IList<string> ValidatorInfo {
			get {
				var validators = new List<string>();
				if (Results is not { Count: > 0 }) {
					// A leaf reports its Message as validator info only for the two modes that
					// involve compilation.
					if (ExecutionMode == ExecutionMode.CompileOnly || ExecutionMode == ExecutionMode.CompileInterpretable) {
						validators.Add(Message);
					}
					return validators;
				}
				foreach (var validationResult in Results) {
					var infos = validationResult.ValidatorInfo;
					validators.AddRangeIfNotExists(infos);
				}
				return validators;
			}
		}

		public string Message {
			get => _message;
			set {
				// The value goes through CheckArgumentNullOrEmpty before being stored.
				ValidateUtilities.CheckArgumentNullOrEmpty(value, nameof(value));
				_message = value;
			}
		}

		/// <summary>
		/// The getter also writes the field: it keeps the last child's mode unless the field
		/// already holds CompileInterpretable. Example: children Interpretable then
		/// CompileInterpretable set the field to CompileInterpretable, which later reads keep,
		/// while any CompileOnly child is returned at once.
		/// </summary>
		public ExecutionMode ExecutionMode {
			get {
				if (Results is not { Count: > 0 }) {
					return _executionMode;
				}
				foreach (var validationResult in Results) {
					var resultExecutionMode = validationResult.ExecutionMode;
					if (resultExecutionMode == ExecutionMode.CompileOnly) {
						return resultExecutionMode;
					}
					if (_executionMode != ExecutionMode.CompileInterpretable) {
						_executionMode = resultExecutionMode;
					}
				}
				return _executionMode;
			}
			set => _executionMode = value;
		}

		public LinkedList<IProcessValidationResult> Results { get; set; }
		public MessageType MessageType { get; internal set; } = MessageType.Info;

		#endregion

	}

	#endregion

}
