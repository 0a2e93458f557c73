/*
 * Carries a user connection, message and title that RemindingSender saves as a reminding for the
 * connection's current user.
 */
namespace DorraVex.Core.Reminding
{
	using DorraVex.Common.Messaging;

	internal class BaseRemindingNotification : INotification
	{
		#region Properties : Public

		public UserConnection UserConnection { get; set; }

		public string Message { get; set; }

		public string Title { get; set; }

		#endregion
	}
}
