/*
 * Creates and saves Reminding entity records that notify a contact, and handles two notification
 * types by routing them to these methods. SendNotificationToCurrentUser takes the contact from the
 * connection's current user and delegates to SendNotificationToUser, which fills and saves the
 * record. Both handlers look up the UId of the BaseEntity schema, pass it as the record's entity
 * schema, and finish all work synchronously.
 */
namespace DorraVex.Core.Reminding
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Common.Messaging;
	using DorraVex.Core.Compilation;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	internal class RemindingSender : IRemindingSender,
			INotificationHandler<BaseRemindingNotification>,
			INotificationHandler<ODataBackgroundBuildNotification>
	{
		/// <summary>
		/// The same contact is written as both author and recipient, and RemindTime is the current
		/// user's current date-time.
		/// </summary>
		public virtual void SendNotificationToUser(UserConnection userConnection,
				string message,
				string title,
				Guid contactId,
				Guid entitySchemaUId)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			DateTime now = userConnection.CurrentUser.GetCurrentDateTime();
			Entity reminding = userConnection.EntitySchemaManager.FindInstanceByName("Reminding")
				.CreateEntity(userConnection);
			// Defaults are applied first, so the explicit SetColumnValue calls below override any
			// default for those columns.
			reminding.SetDefColumnValues();
			reminding.SetColumnValue("AuthorId", contactId);
			reminding.SetColumnValue("SourceId", RemindingSource.AuthorId);
			reminding.SetColumnValue("ContactId", contactId);
			reminding.SetColumnValue("RemindTime", now);
			reminding.SetColumnValue("SubjectCaption", message);
			reminding.SetColumnValue("SysEntitySchemaId", entitySchemaUId);
			reminding.SetColumnValue("NotificationTypeId", NotificationType.NotificationId);
			reminding.SetColumnValue("PopupTitle", title);
			reminding.Save(true, true);
		}
		public virtual void SendNotificationToCurrentUser(UserConnection userConnection,
				string message,
				string title,
				Guid entitySchemaUId)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			Guid contactId = userConnection.CurrentUser.ContactId;
			SendNotificationToUser(userConnection, message, title, contactId, entitySchemaUId);
		}

		public Task HandleAsync(ODataBackgroundBuildNotification notification,
			CancellationToken cancellationToken) {
			Guid entitySchemaUId = notification.UserConnection.EntitySchemaManager.GetItemByName("BaseEntity").UId;
			// An empty RecipientContactId falls back to the connection's current user as
			// recipient.
			if (notification.RecipientContactId.IsNotEmpty()) {
				SendNotificationToUser(
					notification.UserConnection,
					notification.Message,
					notification.Title,
					notification.RecipientContactId,
					entitySchemaUId);
			} else {
				SendNotificationToCurrentUser(
					notification.UserConnection,
					notification.Message,
					notification.Title,
					entitySchemaUId);
			}
			// The record is already saved at this point, so the returned task is complete when the
			// caller receives it.
			return Task.CompletedTask;
		}

		public Task HandleAsync(BaseRemindingNotification notification, CancellationToken cancellationToken) {
			Guid entitySchemaUId = notification.UserConnection.EntitySchemaManager.GetItemByName("BaseEntity").UId;
			SendNotificationToCurrentUser(notification.UserConnection, notification.Message, notification.Title,
				entitySchemaUId);
			return Task.CompletedTask;
		}
	}
}
