namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: ItemNotFoundException

	/// <summary>
	/// The exception thrown when the requested item is not found.
	/// </summary>
	[Serializable]
	public class ItemNotFoundException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected ItemNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemNotFoundException"/> class.
		/// </summary>
		public ItemNotFoundException() {
		}

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public ItemNotFoundException(string message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and inner exception.
		/// </summary>
		public ItemNotFoundException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public ItemNotFoundException(string messageFormat, params object[] args) : base(FormatMessage(messageFormat, args)) {
		}

		/// <summary>
		/// Initializes a new instance with the given message and message type.
		/// </summary>
		public ItemNotFoundException(string message, MessageType messageType) : base(message) {
			MessageType = messageType;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Type of the message. Error by default.
		/// </summary>
		public MessageType MessageType { get; } = MessageType.Error;

		#endregion

		#region Methods: Private

		private static string FormatMessage(string messageFormat, object[] args) {
			if (messageFormat == null || args == null || args.Length == 0) {
				return messageFormat;
			}
			return string.Format(messageFormat, args);
		}

		#endregion

	}

	#endregion

}
