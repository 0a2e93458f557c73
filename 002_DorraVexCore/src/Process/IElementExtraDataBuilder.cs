/*
 * Builds extra data for a process element notification from a process activity.
 */
namespace DorraVex.Core.Process
{
	using Entities;

	internal interface IElementExtraDataBuilder
	{
		void Build(ProcessElementNotification notificationData, ProcessActivity element);
	}
}
