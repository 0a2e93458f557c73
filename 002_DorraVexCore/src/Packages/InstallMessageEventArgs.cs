namespace DorraVex.Core.Packages
{
	using System;
	using DorraVex.Common;

	#region Class: InstallMessageEventArgs

	/// <summary>
	/// Arguments of the event that the installation reports a message.
	/// </summary>
	public class InstallMessageEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <summary>
		/// Creates arguments for the message <paramref name="message"/>.
		/// </summary>
		public InstallMessageEventArgs(MessageType messageType, string message) {
			MessageType = messageType;
			Message = message;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Type of the message.
		/// </summary>
		public MessageType MessageType { get; }

		/// <summary>
		/// Text of the message.
		/// </summary>
		public string Message { get; }

		#endregion

	}

	#endregion

}
