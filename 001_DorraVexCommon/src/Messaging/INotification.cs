namespace DorraVex.Common.Messaging
{
	/// <summary>
	/// Marks a message that <see cref="IMessageHub"/> delivers to its handlers.
	/// </summary>
	public interface INotification
	{
	}
}
