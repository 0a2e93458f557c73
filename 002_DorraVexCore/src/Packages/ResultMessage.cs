namespace DorraVex.Core.Packages
{
	using System;
	using DorraVex.Common;

	#region Class: ResultMessage

	/// <summary>
	/// Message of an operation result.
	/// </summary>
	[Serializable]
	public class ResultMessage
	{

		#region Constructors: Public

		/// <summary>
		/// Creates a message of the type <paramref name="messageType"/>.
		/// </summary>
		public ResultMessage(MessageType messageType, string message) {
			MessageType = messageType;
			Message = message;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Type of the message.
		/// </summary>
		public MessageType MessageType { get; set; }

		/// <summary>
		/// Text of the message.
		/// </summary>
		public string Message { get; set; }

		#endregion

	}

	#endregion

}
