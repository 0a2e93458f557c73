namespace DorraVex.Core.OperationLog
{

	#region Interface: IOperationLogAppender

	/// <summary>
	/// Writes the messages of the operation log.
	/// </summary>
	public interface IOperationLogAppender
	{

		#region Methods: Public

		/// <summary>
		/// Writes the message.
		/// </summary>
		/// <param name="message">Log message.</param>
		void Append(ILogMessage message);

		#endregion

	}

	#endregion

}
