/*
 * Dispatches a message of any type; the sender does not name its receiver.
 */
namespace DorraVex.Core.Process
{
	interface IMediator
	{
		void Send<TMessage>(TMessage message);
	}
}
