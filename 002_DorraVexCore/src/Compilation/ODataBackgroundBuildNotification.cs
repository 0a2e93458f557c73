/*
 * Builds the reminding notification that reports an OData build result: the factory sets the
 * connection, message and recipient contact, and always uses the same localizable compilation
 * caption as the title.
 */
namespace DorraVex.Core.Compilation
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Reminding;

	internal class ODataBackgroundBuildNotification : BaseRemindingNotification
	{
		public Guid RecipientContactId { get; set; }

		public static ODataBackgroundBuildNotification BuildODataCompleted(UserConnection userConnection, string message,
			Guid recipientContactId) {
			return new ODataBackgroundBuildNotification {
				UserConnection = userConnection,
				Message = message,
				RecipientContactId = recipientContactId,
				Title = new LocalizableString("DorraVex.Core", "BuildOData.Caption.Compilation")
			};
		}
	}
}
