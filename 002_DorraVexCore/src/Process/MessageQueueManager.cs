/*
 * Creates the message queue manager named by the MsgQueueTypeName app setting, or a QueueEmulator
 * when the setting is missing or empty.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Configuration;
	using DorraVex.Common;

	public static class MessageQueueManager
	{
		public static IMessageQueueManager Create()
		{
			string configValueTypeName = ConfigurationManager.AppSettings["MsgQueueTypeName"];
			if (string.IsNullOrEmpty(configValueTypeName))
			{
				return new QueueEmulator();
			}
			Type messageQueueManagerType = Type.GetType(configValueTypeName);
			if (messageQueueManagerType != null)
			{
				// A type that does not implement IMessageQueueManager gives null here, not an
				// exception.
				return Activator.CreateInstance(messageQueueManagerType) as IMessageQueueManager;
			}
			throw new FormatException(string.Format(
				(string)new LocalizableString("DorraVex.Core", "MessageQueueManager.Exception.IncorrectMsgQueueTypeName"),
				configValueTypeName));
		}
	}
}
