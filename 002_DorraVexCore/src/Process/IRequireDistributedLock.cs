/*
 * Declares a delegate that creates a process runner, and an interface that exposes a lock key
 * string.
 */
namespace DorraVex.Core.Process
{
	using Microsoft.Extensions.Options;

	internal delegate IProcessRunner ProcessRunnerFactory(UserConnection userConnection, bool useDistributedLockAcquireTimeout);

	internal interface IRequireDistributedLock
	{
		string LockKey { get; }
	}
}
