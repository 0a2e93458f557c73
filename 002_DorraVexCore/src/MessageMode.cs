/*
 * Lists message delivery modes: broadcast or point-to-point.
 */
namespace DorraVex.Core
{
	public enum MessageMode
	{
		Broadcast,
		PointToPoint
	}
}
