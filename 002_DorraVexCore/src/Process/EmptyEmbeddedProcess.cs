/*
 * Embedded process that adds nothing to its base and is created only from a UserConnection.
 */
namespace DorraVex.Core.Process
{
	internal class EmptyEmbeddedProcess : EmbeddedProcess
	{
		public EmptyEmbeddedProcess(UserConnection userConnection)
			: base(userConnection)
		{
		}
	}
}
