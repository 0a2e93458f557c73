/*
 * Receiver of one message type; the in modifier makes it contravariant, so a handler of a base
 * type can stand in where a handler of a derived message type is expected.
 */
namespace DorraVex.Core.Process
{
	interface IHandler<in TMessage>
	{
		void Receive(TMessage message);
	}
}
