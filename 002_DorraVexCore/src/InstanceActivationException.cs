/*
 * Exception raised when an instance of a type cannot be activated, with its message taken from a
 * localized resource pattern that has the type as its single format argument.
 */
namespace DorraVex.Core {
	#region Imports

	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;

	#endregion

	[Serializable]
	public class InstanceActivationException : ApplicationException {

		#region Constants: Private

		private const string ResourceItemKey = "Exception.InstanceActivation";
		private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Constructors: Protected

		protected InstanceActivationException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public InstanceActivationException() {
		}

		/// <summary>
		/// The type fills the one format argument of the pattern under ResourceItemKey, so it
		/// appears in the message as its ToString text.
		/// </summary>
		public InstanceActivationException(Type type)
			: base(string.Format(
				new LocalizableString(ResourceManagerName, ResourceItemKey), type)) {
		}

		public InstanceActivationException(Type type, Exception innerException)
			: base(string.Format(
				new LocalizableString(ResourceManagerName, ResourceItemKey), type), innerException) {
		}

		/// <summary>
		/// Uses the given message directly, with no resource lookup.
		/// </summary>
		public InstanceActivationException(string message, Exception innerException) : base(message, innerException) {
		}

		#endregion
	}
}
