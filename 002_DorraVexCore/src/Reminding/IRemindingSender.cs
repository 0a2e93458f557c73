namespace DorraVex.Core.Reminding
{
	using System;

	#region Interface: IRemindingSender

	/// <summary>
	/// Provides access to the reminding sending.
	/// </summary>
	internal interface IRemindingSender
	{

		#region Methods: Public

		/// <summary>
		/// Sends notification to the current user.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="message">Reminding message.</param>
		/// <param name="title">Reminding title.</param>
		/// <param name="entitySchemaUId">Change entity schema ID.</param>
		void SendNotificationToCurrentUser(UserConnection userConnection, string message, string title,
										   Guid entitySchemaUId);

		/// <summary>
		/// Sends notification to the user.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="message">Reminding message.</param>
		/// <param name="title">Reminding title.</param>
		/// <param name="entitySchemaUId">Change entity schema ID.</param>
		void SendNotificationToUser(UserConnection userConnection, string message, string title, Guid contactId, Guid entitySchemaUId);

		#endregion

	}

	#endregion
}
