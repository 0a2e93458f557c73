/*
 * Holds fixed Guid identifiers for notification kinds; of these, RemindingSender uses only
 * NotificationId, which it writes on every reminding it saves.
 */
namespace DorraVex.Core.Reminding
{
	using System;

	internal class NotificationType
	{

		#region Properties : Public

		// Reminding notification
		public static readonly Guid RemindingId = new Guid("9EE66ABE-EC9D-4667-8995-29E8765DE2D5");
		// System notification
		public static readonly Guid NotificationId = new Guid("685E7149-C015-4A4D-B4A6-2E5625A6314C");
		// Anniversary notification
		public static readonly Guid AnniversaryId = new Guid("5D4B76F0-953C-4F91-A8A4-B85DF935074F");

		#endregion
	}
}
