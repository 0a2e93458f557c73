namespace DorraVex.Core.OperationLog
{
	using System;

	#region Interface: ILogMessage

	/// <summary>
	/// Message of the operation log.
	/// </summary>
	public interface ILogMessage
	{

		#region Properties: Public

		/// <summary>
		/// User connection of the operation.
		/// </summary>
		UserConnection UserConnection { get; }

		/// <summary>
		/// Operation type.
		/// </summary>
		OperationType Type { get; set; }

		/// <summary>
		/// Date the operation occurred.
		/// </summary>
		DateTime Date { get; }

		/// <summary>
		/// Operation result.
		/// </summary>
		OperationResult Result { get; set; }

		/// <summary>
		/// Client ip.
		/// </summary>
		string ClientIP { get; }

		/// <summary>
		/// Contact id of who performed the operation.
		/// </summary>
		Guid OwnerId { get; set; }

		/// <summary>
		/// Operation info.
		/// </summary>
		string Message { get; set; }

		#endregion

	}

	#endregion

}
